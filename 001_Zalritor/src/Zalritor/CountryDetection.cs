// The game's CountryDetection: hands out flag sprites by country code (blank placeholders named by code).
using System.Collections.Generic;
using UnityEngine;

namespace Zalritor {
    public class CountryDetection : MonoBehaviour {
        Dictionary<string, Sprite> flags = new Dictionary<string, Sprite>();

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
