// Keeps the player's country (the machine's region) under CountryCode, shows its flag on
// the lobby's player panel, and hands out flag sprites by country code (blank placeholders named by code).
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace Zalritor {
    public class CountryDetection : MonoBehaviour {
        Dictionary<string, Sprite> flags = new Dictionary<string, Sprite>();

        //before any login sends it (phpLogin.savePlayerCountryCode)
        void Awake() {
            if (!PlayerPrefs.HasKey("CountryCode"))
                PlayerPrefs.SetString("CountryCode", RegionInfo.CurrentRegion.TwoLetterISORegionName);
        }

        void Start() {
            if (SplashUI.s)
                SplashUI.s.countryFlagDisplay.GetComponent<Image>().sprite = LoadFlagSprite(PlayerPrefs.GetString("CountryCode"));
        }

        // null when the code is no two-letter country code
        public Sprite LoadFlagSprite(string countryCode) {
            if (string.IsNullOrEmpty(countryCode)) return null;
            string code = countryCode.Trim().ToUpper();
            if (code.Length != 2) return null;
            Sprite spr;
            if (!flags.TryGetValue(code, out spr)) {
                Texture2D tex = new Texture2D(2, 2);
                spr = Sprite.Create(tex, new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f));
                spr.name = code;
                flags[code] = spr;
            }
            return spr;
        }
    }
}
