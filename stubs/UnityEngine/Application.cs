// Stand-in for the Unity engine API (not Unity itself): Application and RuntimePlatform. The
// values come from UnityEngine.StandIn.EngineLoop; OpenURL only records the address there.
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor,
        OSXPlayer,
        WindowsPlayer,
        WindowsEditor,
        IPhonePlayer,
        Android,
        LinuxPlayer,
        WebGLPlayer,
        WSAPlayerX64,
        tvOS,
        Switch
    }

    public static class Application
    {
        public static RuntimePlatform platform => EngineLoop.Platform;

        /// <summary>The host's data folder; it is created when missing, as the engine's always exists.</summary>
        public static string persistentDataPath
        {
            get
            {
                var path = EngineLoop.PersistentDataPath;
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static void OpenURL(string url)
        {
            EngineLoop.AddOpenedUrl(url);
        }
    }
}
