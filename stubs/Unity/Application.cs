// Stand-in of the Unity engine (not the engine itself), written for this project's scripts:
// Debug, Application, Screen and SceneManager.
using System;

namespace UnityEngine
{
    /// <summary>Log lines (one each, prefixed by the level) go to standard error, never to standard output.</summary>
    public static class Debug
    {
        static void Write(string level, object message) => Console.Error.WriteLine(level + message);
        public static void Log(object message) => Write("", message);
        public static void LogError(object message) => Write("Error: ", message);
        internal static void LogException(Exception e)
        {
            if (e is System.Reflection.TargetInvocationException tie && tie.InnerException != null) e = tie.InnerException;
            EngineHost.Exceptions.Add(e);
            Write("Exception: ", e);
        }
    }

    public static class Application
    {
        /// <summary>A holder; the host decides the frame length.</summary>
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>The folder set by the host in EngineHost.PersistentDataPath (created on first read).</summary>
        public static string persistentDataPath
        {
            get { var p = EngineHost.PersistentDataPath; System.IO.Directory.CreateDirectory(p); return p; }
        }
    }

    /// <summary>Screen size in pixels; the host may set it (default 1080 x 1920, portrait).</summary>
    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>During a frame the load happens at the end of the frame; from the host (outside a frame) at once.
        /// Every object not kept by DontDestroyOnLoad is destroyed (OnDisable, OnDestroy), then the builder registered with
        /// EngineHost.RegisterScene for this index builds the scene again. Static fields live on.</summary>
        public static void LoadScene(int sceneBuildIndex) => Engine.RequestLoad(sceneBuildIndex);
    }
}
