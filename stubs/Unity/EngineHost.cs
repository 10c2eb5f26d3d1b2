// Stand-in of the Unity engine (not the engine itself), written for this project's scripts:
// Time, the player loop, and EngineHost: the API a host program (or a test) uses to build scenes and drive frames.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>Frame and fixed-step clocks. Inside FixedUpdate (and the physics step), deltaTime is fixedDeltaTime and
    /// time is fixedTime, as in the engine.</summary>
    public static class Time
    {
        internal static double timeD, unscaledTimeD, fixedTimeD;
        internal static float dt, udt;
        internal static bool inFixed;
        static float scale = 1f;
        const float fixedDt = 0.02f;

        public static float deltaTime => inFixed ? fixedDt : dt;
        public static float unscaledDeltaTime => inFixed ? fixedUnscaledDeltaTime : udt;
        public static float time => (float)(inFixed ? fixedTimeD : timeD);
        internal static float fixedDeltaTime => fixedDt;
        /// <summary>Unscaled length of a fixed step: fixedDeltaTime / timeScale (fixedDeltaTime when timeScale is 0).</summary>
        public static float fixedUnscaledDeltaTime => scale > 0f ? fixedDt / scale : fixedDt;
        public static float timeScale { get => scale; set => scale = Math.Max(0f, value); }
        internal static int frameCount { get; set; }

        internal static void Reset()
        {
            timeD = unscaledTimeD = fixedTimeD = 0;
            dt = udt = 0f; inFixed = false; scale = 1f; frameCount = 0;
        }
    }

    /// <summary>One frame, in the engine's order.</summary>
    internal static class PlayerLoop
    {
        internal static void Step(float seconds)
        {
            if (Engine.inFrame) throw new InvalidOperationException("EngineHost.Step called from inside a frame");
            if (seconds < 0f) seconds = 0f;
            Engine.inFrame = true;
            try
            {
                Time.frameCount++;
                Time.udt = seconds;
                Time.dt = seconds * Time.timeScale;
                Time.timeD += Time.dt;
                Time.unscaledTimeD += seconds;
                Input.BeginFrame();

                Engine.RunStarts();
                while (Time.fixedTimeD + Time.fixedDeltaTime <= Time.timeD + 1e-7)
                {
                    Time.fixedTimeD += Time.fixedDeltaTime;
                    Time.inFixed = true;
                    try
                    {
                        Engine.RunStarts();
                        ForEach(m => m.FixedUpdate);
                        Physics.Simulate(Time.fixedDeltaTime);
                    }
                    finally { Time.inFixed = false; }
                }

                Engine.RunStarts();
                ForEach(m => m.Update);
                Coroutines.Resume();
                ParticleSystem.Simulate(Time.deltaTime);
                ForEach(m => m.LateUpdate);
                Cinemachine.CinemachineVirtualCamera.PlaceMainCamera();

                Engine.ProcessDestroyQueue();
                Advertisements.Advertisement.Advance(seconds);
                if (Engine.pendingScene.HasValue)
                {
                    int s = Engine.pendingScene.Value;
                    Engine.pendingScene = null;
                    Engine.inFrame = false;
                    Engine.LoadNow(s);
                }
                Engine.Compact();
            }
            finally
            {
                Engine.inFrame = false;
                Input.EndFrame();
            }
        }

        static void ForEach(Func<Messages, Action<MonoBehaviour>> pick)
        {
            var list = Engine.behaviours;
            int n = list.Count;
            for (int i = 0; i < n && i < list.Count; i++)
            {
                var mb = list[i];
                if (!mb.isOn || !mb.started || mb.destroyed) continue;
                var a = pick(mb.messages);
                if (a != null) Engine.Call(mb, a);
            }
        }
    }

    /// <summary>What a host program (or a test) uses to drive the engine stand-in.</summary>
    public static class EngineHost
    {
        /// <summary>Registers the code that builds a scene's objects. Objects it creates get Awake/OnEnable after it returns
        /// (in creation order), and Start before the first Update.</summary>
        public static void RegisterScene(int buildIndex, Action build) => Engine.scenes[buildIndex] = build;

        /// <summary>Same as SceneManager.LoadScene from outside a frame: done at once.</summary>
        public static void LoadScene(int buildIndex) => Engine.RequestLoad(buildIndex);

        /// <summary>One frame: Time advances (deltaTime = seconds * timeScale); pending Starts; as many fixed steps as fit
        /// (each: Starts, FixedUpdate on all, Rigidbody integration, trigger events); pending
        /// Starts; Update; coroutines resumed; particles emitted, moved and aged; LateUpdate; the main camera placed at
        /// the live virtual camera; deferred and due delayed destroys;
        /// ad timer; a pending scene load; then the input down/up edges are cleared.</summary>
        public static void Step(float seconds) => PlayerLoop.Step(seconds);

        /// <summary>The pending Starts, now. The engine's EventSystem hands out pointer events inside a frame, after its
        /// Starts; a host that plays the EventSystem between frames calls this first.</summary>
        public static void RunStarts() => Engine.RunStarts();

        /// <summary>OnApplicationQuit on every live script whose object has been active (had Awake), in creation order.</summary>
        public static void Quit()
        {
            foreach (var mb in Engine.behaviours.ToArray())
                if (!mb.destroyed && mb.awoken) Engine.Call(mb, mb.messages.OnApplicationQuit);
        }

        /// <summary>For tests: destroys all objects (DontDestroyOnLoad ones and prefabs too) without callbacks, forgets the
        /// scenes, and resets Time, timeScale, Input, Screen, ads, Random (seed 0), the target frame rate and the exception list.</summary>
        public static void Reset()
        {
            Engine.ResetAll();
            Time.Reset();
            Input.ResetAll();
            Screen.width = 1080; Screen.height = 1920;
            Advertisements.Advertisement.ResetAll();
            Random.InitState(0);
            Application.targetFrameRate = -1;
            Exceptions.Clear();
        }

        /// <summary>Backs Application.persistentDataPath.</summary>
        public static string PersistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "unity-standin-data");

        /// <summary>Every live GameObject (active or not), in creation order; prefab templates excluded.</summary>
        public static IEnumerable<GameObject> AllObjects() => new List<GameObject>(Engine.LiveObjects());

        /// <summary>Exceptions thrown by scripts inside engine callbacks and coroutines. The engine logs them and goes on,
        /// as Unity does; tests can assert this stays empty.</summary>
        public static List<Exception> Exceptions { get; } = new List<Exception>();

        /// <summary>Makes a GameObject hierarchy a prefab template (an asset, not a scene object): it never gets lifecycle
        /// calls, is not found by tag nor listed by AllObjects, survives scene loads, and its clones are ordinary active
        /// scene objects. Call it before the object becomes active outside a scene build (inside a builder, any time).</summary>
        public static GameObject MakePrefab(GameObject root)
        {
            if (root.transform.parent != null) root.transform.SetParent(null, false);
            root.prefabRoot = true;
            return root;
        }

        // Input setters, forwarded to Input (see there).
        public static void SetButton(string name, bool held) => Input.SetButton(name, held);
        public static void SetKey(KeyCode key, bool held) => Input.SetKey(key, held);
        public static void SetAxis(string name, float value) => Input.SetAxis(name, value);
        public static void SetTouches(params Touch[] touches) => Input.SetTouches(touches);
    }
}
