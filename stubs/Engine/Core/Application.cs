// Stand-in for Unity's Application (UnityEngine): scene info, URLs and quit reported to EngineHost.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public static string absoluteURL { get { return ""; } }
        /// <summary>
        /// Always false in this stub, while Unity returns true when running inside the Editor.
        /// </summary>
        public static bool isEditor { get { return false; } }
        public static int loadedLevel { get { return EngineHost.sceneNames.IndexOf(EngineHost.sceneName); } }
        public static string loadedLevelName { get { return EngineHost.sceneName; } }
        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }
        public static int targetFrameRate { get; set; } = -1;

        public static bool CanStreamedLevelBeLoaded(string levelName) { return EngineHost.sceneNames.Contains(levelName); }
        public static float GetStreamProgressForLevel(string levelName) { return EngineHost.sceneNames.Contains(levelName) ? 1f : 0f; }

        public static void OpenURL(string url)
        {
            EngineHost.openedUrls.Add(url);
            EngineHost.write("OpenURL: " + url);
        }

        public static void Quit()
        {
            EngineHost.quitRequested = true;
            EngineHost.write("Quit");
        }
    }
}
