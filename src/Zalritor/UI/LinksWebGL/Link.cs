/*
 * Opens the url field with Application.OpenURL after printing it, for use as a button's click
 * handler.
 */
using UnityEngine;
using System.Runtime.InteropServices;

namespace Zalritor.UI.LinksWebGL
{
    public class Link : MonoBehaviour
    {
        public string url;

        [DllImport("__Internal")]
        private static extern void openWindow(string url);

        public void OpenLinkJSPlugin()
        {
            print("OpenLinkJSPlugin: " + url);
            Application.OpenURL(url);
        }
    }

}
