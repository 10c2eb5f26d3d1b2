// Stand-in of the Unity Ads service (not the service itself), written for this project's scripts.
// No ad is fetched or shown: Initialize marks the service ready; Show makes isShowing true for
// 2 seconds of unscaled frame time (advanced by EngineHost.Step), then false.
namespace UnityEngine.Advertisements
{
    public static class Advertisement
    {
        internal const float ShowSeconds = 2f;
        static float showLeft;

        public static bool isSupported => true;
        public static bool isInitialized { get; private set; }
        public static bool isShowing => showLeft > 0f;

        public static void Initialize(string gameId, bool testMode) => isInitialized = true;
        /// <summary>True once initialised.</summary>
        public static bool IsReady() => isInitialized;
        public static void Show()
        {
            if (!isInitialized) { Debug.LogError("Advertisement.Show: not initialized"); return; }
            showLeft = ShowSeconds;
        }

        internal static void Advance(float unscaledSeconds) { if (showLeft > 0f) showLeft -= unscaledSeconds; }
        internal static void ResetAll() { isInitialized = false; showLeft = 0f; }
    }
}
