// Stand-in for Unity's player loop (not the engine): fixed 0.02 s frames, Awake/Start/Update/
// FixedUpdate messages found by name, Invoke and coroutine timers in game time, end-of-frame
// Destroy and scene loads through builders that the example or a test registers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameTime = 0.02f;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Timer> timers = new List<Timer>();
        static readonly List<Object> doomed = new List<Object>();
        static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static int pendingScene = -1, activeScene = -1;
        static bool building;
        static long sequence;
        static float fixedAccumulator;

        internal sealed class Timer
        {
            public Component owner;
            public double due;
            public float repeat;
            public string name;
            public Action act;
            public long seq;
        }

        /// <summary>Registers the code that builds the scene of a build index (scene files are not written).</summary>
        public static void RegisterScene(int buildIndex, Action builder) => scenes[buildIndex] = builder;

        /// <summary>Takes a built hierarchy out of the scene, as a prefab asset: no messages, no physics, not found.</summary>
        public static GameObject Prefab(GameObject root)
        {
            root.asset = true;
            objects.RemoveAll(o => o.transform.Root() == root.transform);
            return root;
        }

        public static GameObject[] SceneObjects => objects.Where(o => o.InScene).ToArray();

        public static void Frame()
        {
            if (pendingScene >= 0) Load();
            Time.now += Time.deltaTime;
            foreach (var c in Live())
                if (!c.started && c.enabled)
                {
                    c.started = true;
                    Send(c, "Start");
                }
            fixedAccumulator += Time.deltaTime;
            while (fixedAccumulator >= FrameTime - 1e-5f)
            {
                fixedAccumulator -= FrameTime;
                Time.inFixed = true;
                Broadcast("FixedUpdate");
                Physics.Step();
                Time.inFixed = false;
            }
            Broadcast("Update");
            RunTimers();
            foreach (var o in doomed.ToList()) DestroyNow(o);
            doomed.Clear();
            Input.EndFrame();
        }

        /// <summary>Runs seconds / 0.02 frames, fewer if the game quits.</summary>
        public static void Run(float seconds)
        {
            for (int i = 0; i < Math.Round(seconds / FrameTime) && !Application.quitRequested; i++) Frame();
        }

        public static bool RunUntil(Func<bool> done, float maxSeconds)
        {
            for (int i = 0; i < maxSeconds / FrameTime && !Application.quitRequested; i++)
            {
                if (done()) return true;
                Frame();
            }
            return done();
        }

        /// <summary>Ends every object, kept ones too, and puts time, input and the plug-ins back to their start.</summary>
        public static void Reset()
        {
            foreach (var go in objects.ToList()) Kill(go);
            objects.Clear();
            timers.Clear();
            doomed.Clear();
            scenes.Clear();
            pendingScene = activeScene = -1;
            fixedAccumulator = 0;
            Time.now = 0;
            Time.timeScale = 1;
            Physics.gravity = new Vector3(0, -9.81f, 0);
            Random.InitState(0);
            Input.Reset();
            CnControls.CnInputManager.axes.Clear();
            EasyGoogleMobileAds.manager = new EasyGoogleMobileAds.InterstitialManager();
            Application.quitRequested = false;
        }

        static IEnumerable<MonoBehaviour> Live()
            => objects.ToList().Where(o => o.InScene && o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>().ToList());

        static void Broadcast(string message)
        {
            foreach (var c in Live())
                if (c.started && c.enabled && !c.destroyed) Send(c, message);
        }

        internal static void Wake(Transform root)
        {
            if (building) return;
            var go = root.gameObject;
            if (!go.InScene || !go.activeInHierarchy) return;
            foreach (var c in go.components.ToList())
                if (!c.awoken)
                {
                    c.awoken = true;
                    Send(c, "Awake");
                }
            foreach (var child in root.children.ToList()) Wake(child);
        }

        internal static object Send(Component target, string message, params object[] args)
        {
            var key = (target.GetType(), message);
            if (!methods.TryGetValue(key, out var method))
            {
                for (var t = target.GetType(); t != null && method == null; t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length <= 1);
                methods[key] = method;
            }
            if (method == null) return null;
            try
            {
                return method.Invoke(target, method.GetParameters().Length == args.Length ? args : new object[0]);
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException);
                return null;
            }
        }

        internal static void SendMessage(GameObject go, string message, params object[] args)
        {
            foreach (var c in go.components.OfType<MonoBehaviour>().ToList())
                if (!c.destroyed) Send(c, message, args);
        }

        static void Report(Exception e) => Console.Error.WriteLine(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);

        internal static void Schedule(Component owner, float delay, float repeat, string name, Action act)
            => timers.Add(new Timer { owner = owner, due = Time.now + delay, repeat = repeat, name = name, act = act, seq = sequence++ });

        internal static void Step(Component owner, IEnumerator routine)
        {
            try
            {
                if (!routine.MoveNext()) return;
            }
            catch (Exception e)
            {
                Report(e);
                return;
            }
            // Every yield other than WaitForSeconds resumes after 0.0001 s of game time, which
            // means at the next frame's timer pass. Unity gives yields such as WaitForEndOfFrame
            // and WaitForFixedUpdate their own resume points.
            float wait = routine.Current is WaitForSeconds w ? w.seconds : 1e-4f;
            Schedule(owner, wait, 0, null, () => Step(owner, routine));
        }

        static void RunTimers()
        {
            while (true)
            {
                Timer next = null;
                foreach (var t in timers)
                    if (t.due <= Time.now + 1e-6 && (next == null || t.due < next.due || (t.due == next.due && t.seq < next.seq)))
                        next = t;
                if (next == null) return;
                timers.Remove(next);
                // A timer is dropped only when its owner is destroyed. A coroutine or Invoke on a
                // deactivated object therefore keeps running here, while Unity stops coroutines
                // when their object is deactivated.
                if (!ReferenceEquals(next.owner, null) && !next.owner) continue;
                if (next.repeat > 0)
                {
                    next.due += next.repeat;
                    timers.Add(next);
                }
                next.act();
            }
        }

        internal static void DestroyAtFrameEnd(Object o)
        {
            if (o) doomed.Add(o);
        }

        static void DestroyNow(Object o)
        {
            if (!o) return;
            if (o is Component c && !(o is Transform))
            {
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                return;
            }
            var go = (o as GameObject) ?? ((Component)o).gameObject;
            go.transform.parent?.children.Remove(go.transform);
            Kill(go);
        }

        static void Kill(GameObject go)
        {
            go.destroyed = true;
            foreach (var c in go.components) c.destroyed = true;
            objects.Remove(go);
            foreach (var child in go.transform.children.ToList()) Kill(child.gameObject);
        }

        static void Load()
        {
            int index = pendingScene;
            pendingScene = -1;
            foreach (var go in objects.ToList())
                if (!go.transform.Root().gameObject.kept) Kill(go);
            activeScene = index;
            building = true;
            try
            {
                scenes[index]();
            }
            finally
            {
                building = false;
            }
            foreach (var go in objects.ToList()) Wake(go.transform);
        }
    }

    public static class Time
    {
        internal static double now;
        internal static bool inFixed;
        public static float timeScale = 1;
        public static float time => (float)now;
        /// <summary>
        /// Read-only and fixed at 0.02 s in this stub, whereas Unity lets fixedDeltaTime be set.
        /// </summary>
        public static float fixedDeltaTime => Engine.FrameTime;
        public static float deltaTime => inFixed ? fixedDeltaTime : Engine.FrameTime * timeScale;
        /// <summary>
        /// Equal to deltaTime here, not smoothed over recent frames as in Unity.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }
}
