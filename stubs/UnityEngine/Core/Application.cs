// Stand-in for UnityEngine.Application, Screen and SystemInfo: paths and screen size come from
// settings (environment variables) with defaults; there is no device.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        LinuxPlayer,
        Android,
        IPhonePlayer
    }

    /// <summary>
    /// The running application. Settings: UNITY_PERSISTENT_DATA_PATH, UNITY_STREAMING_ASSETS_PATH.
    /// </summary>
    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;

        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static RuntimePlatform platform
        {
            // Always LinuxPlayer in this stub, whereas Unity reports the platform that is actually
            // running.
            get { return RuntimePlatform.LinuxPlayer; }
        }

        public static string version
        {
            // Fixed in this stub; Unity returns the version set in the project's Player Settings.
            get { return "1.0"; }
        }

        public static string identifier
        {
            get { return "com.example.citytower"; }
        }

        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "citytower");
                }

                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string streamingAssetsPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_STREAMING_ASSETS_PATH");
                return string.IsNullOrEmpty(path) ? Path.Combine(AppContext.BaseDirectory, "StreamingAssets") : path;
            }
        }

        /// <summary>
        /// No browser or mail program here: the address is logged.
        /// </summary>
        public static void OpenURL(string url)
        {
            LastOpenedUrl = url;
            Debug.Log("OpenURL: " + url);
        }

        /// <summary>The last address OpenURL was given.</summary>
        public static string LastOpenedUrl { get; private set; }
    }

    public struct Resolution
    {
        public int width;
        public int height;
        public int refreshRate;
    }

    /// <summary>
    /// The screen size from UNITY_SCREEN_WIDTH and UNITY_SCREEN_HEIGHT (default 1080x1920).
    /// </summary>
    public static class Screen
    {
        public static int width
        {
            get { return Setting("UNITY_SCREEN_WIDTH", 1080); }
        }

        public static int height
        {
            get { return Setting("UNITY_SCREEN_HEIGHT", 1920); }
        }

        public static Resolution currentResolution
        {
            // The refresh rate is fixed at 60 here, while Unity reports the display's own rate.
            get { return new Resolution {width = width, height = height, refreshRate = 60}; }
        }

        private static int Setting(string name, int fallback)
        {
            int value;
            return int.TryParse(Environment.GetEnvironmentVariable(name), out value) && value > 0 ? value : fallback;
        }
    }

    public static class SystemInfo
    {
        public static string deviceModel
        {
            get { return "Stand-in device"; }
        }

        public static string operatingSystem
        {
            get { return Environment.OSVersion.ToString(); }
        }

        public static string deviceUniqueIdentifier
        {
            // The host's machine name here, whereas Unity returns a generated per-device
            // identifier.
            get { return Environment.MachineName; }
        }
    }
}
