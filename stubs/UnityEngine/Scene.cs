// Stand-in for the Unity engine's player loop: the objects in the scene, messages by reflection, coroutines, destroys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// Finds and calls the engine's messages (Awake, Update, OnClick...) by name, as Unity does.
    public static class Messages
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static MethodInfo Find(Type type, string name, int args)
        {
            var key = (type, name, args);
            if (cache.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(Flags).FirstOrDefault(m => m.Name == name && !m.IsGenericMethodDefinition
                    && (m.GetParameters().Length == args || (args == 1 && m.GetParameters().Length == 0)));
            cache[key] = found;
            return found;
        }

        /// Calls a parameterless message if the behaviour has it; an exception is logged, as Unity does.
        public static object Call(Behaviour target, string name)
        {
            MethodInfo m = Find(target.GetType(), name, 0);
            if (m == null || !(target is MonoBehaviour)) return null;
            object result = Invoke(target, m, null);
            // Unity runs only Start as a coroutine when it returns IEnumerator, and does not
            // accept Awake or OnEnable as coroutines. This stub starts a returned routine for all
            // three.
            if (result is IEnumerator routine && (name == "Start" || name == "Awake" || name == "OnEnable"))
                ((MonoBehaviour)target).StartCoroutine(routine);
            return result;
        }

        /// Sends a message with an optional argument; true when the target has a receiver.
        public static bool Send(MonoBehaviour target, string name, object value)
        {
            MethodInfo m = Find(target.GetType(), name, 1);
            if (m == null) return false;
            object result = Invoke(target, m, m.GetParameters().Length == 1 ? new[] { value } : null);
            if (result is IEnumerator routine && target.gameObject.activeInHierarchy) target.StartCoroutine(routine);
            return true;
        }

        internal static object Invoke(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }
    }

    /// The loaded scene: every object in it, and the frame loop that the host drives with RunFrame.
    public static class Scene
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal static readonly List<Behaviour> pendingStart = new List<Behaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(Object obj, float at)> destroyQueue = new List<(Object, float)>();
        internal static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
        internal static int buildingAssets;
        internal static bool loading;

        internal class PendingInvoke { public MonoBehaviour target; public string method; public float at; public float repeat; }

        /// Exceptions thrown by the game's messages and coroutines, logged and kept, as the Unity console keeps them.
        public static readonly List<Exception> Errors = new List<Exception>();

        internal static void Register(GameObject go)
        {
            foreach (GameObject g in go.Tree(true))
                if (!all.Contains(g)) { g.isAsset = false; all.Add(g); }
        }

        /// Builds objects as in a scene file: Awake and OnEnable run once all of them exist.
        public static void Load(Action build)
        {
            int first = all.Count;
            bool was = loading;
            loading = true;
            try { build(); }
            finally { loading = was; }
            if (!loading)
                foreach (GameObject g in all.Skip(first).Where(g => g.transform.parent == null).ToArray())
                    g.RefreshActivation();
        }

        /// Builds objects that are assets (prefabs): they stay out of the scene and get no messages.
        public static T BuildAsset<T>(Func<T> build)
        {
            buildingAssets++;
            try { return build(); }
            finally { buildingAssets--; }
        }

        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            foreach (GameObject g in all.ToArray())
            {
                if (g.destroyed || (!includeInactive && !g.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(g)) yield return g;
                foreach (Component c in g.components.ToArray())
                    if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        /// Starts or resets the whole engine state (for a fresh game in the tests).
        public static void Reset()
        {
            foreach (GameObject g in all.ToArray())
            {
                g.destroyed = true;
                foreach (Component c in g.components) c.destroyed = true;
            }
            all.Clear(); pendingStart.Clear(); coroutines.Clear(); destroyQueue.Clear(); invokes.Clear(); Errors.Clear();
            Time.Reset();
            Input.Reset();
            AssetBundle.UnloadAllAssetBundles(true);
            SceneManagement.SceneManager.Reset();
        }

        /// Advances one frame by deltaTime: Start, Update, coroutines, LateUpdate, end of frame, destroys.
        public static void RunFrame(float deltaTime)
        {
            Time.Advance(deltaTime);
            SceneManagement.SceneManager.LoadPending();
            RunStarts();
            // As in the engine, a behaviour disabled or deactivated earlier in the pass is skipped.
            foreach (MonoBehaviour mb in Live()) if (mb.isActiveAndEnabled && !mb.destroyed) Messages.Call(mb, "Update");
            RunInvokes();
            AnimationDriver.Tick(Time.deltaTime);
            StepCoroutines(false);
            RunStarts();
            foreach (MonoBehaviour mb in Live()) if (mb.isActiveAndEnabled && !mb.destroyed) Messages.Call(mb, "LateUpdate");
            StepCoroutines(true);
            RunDestroys();
            Input.EndFrame();
        }

        static void RunStarts()
        {
            while (pendingStart.Count > 0)
            {
                Behaviour[] now = pendingStart.ToArray();
                pendingStart.Clear();
                foreach (Behaviour b in now)
                {
                    if (b.started || b.destroyed) continue;
                    if (!b.isActiveAndEnabled) { continue; }
                    b.started = true;
                    Messages.Call(b, "Start");
                }
            }
        }

        static List<MonoBehaviour> Live()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject g in all.ToArray())
                if (!g.destroyed && g.activeInHierarchy)
                    foreach (Component c in g.components)
                        if (c is MonoBehaviour mb && mb.enabledCalled && mb.started && !mb.destroyed) list.Add(mb);
            return list;
        }

        static void RunInvokes()
        {
            foreach (PendingInvoke i in invokes.ToArray())
            {
                if (i.at > Time.time) continue;
                if (i.target == null) { invokes.Remove(i); continue; }
                if (i.repeat >= 0) i.at += Mathf.Max(i.repeat, 0.0001f); else invokes.Remove(i);
                MethodInfo m = Messages.Find(i.target.GetType(), i.method, 0);
                if (m != null) Messages.Invoke(i.target, m, null);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var c = new Coroutine(owner, routine) { methodName = methodName };
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in coroutines.ToArray())
                if (c.owner == (object)owner && (which == null || which(c))) { c.done = true; coroutines.Remove(c); }
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            object w = c.waitingOn;
            if (w is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (w is WaitForSeconds) return Time.time >= c.waitUntil;
            if (w is Coroutine other) return other.done;
            if (w is CustomYieldInstruction custom) return !custom.keepWaiting;
            if (w is AsyncOperation op) return op.isDone;
            return Time.frameCount > c.waitFrame;
        }

        static void StepCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done) { coroutines.Remove(c); continue; }
                if (c.owner == null || !c.owner.gameObject.activeInHierarchy) { c.done = true; coroutines.Remove(c); continue; }
                if (Ready(c, endOfFrame)) Step(c);
            }
        }

        static void Step(Coroutine c)
        {
            while (!c.done)
            {
                if (c.stack.Count == 0) { Finish(c); return; }
                IEnumerator top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(c); return; }
                if (!more) { c.stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { c.stack.Push(nested); continue; }
                c.waitingOn = y;
                c.waitFrame = Time.frameCount;
                if (y is WaitForSeconds w) c.waitUntil = Time.time + w.seconds;
                return;
            }
        }

        static void Finish(Coroutine c)
        {
            c.done = true;
            coroutines.Remove(c);
        }

        internal static void QueueDestroy(Object obj, float at) { destroyQueue.Add((obj, at)); }

        static void RunDestroys()
        {
            foreach (var d in destroyQueue.ToArray())
            {
                if (d.at > Time.time) continue;
                destroyQueue.Remove(d);
                DestroyNow(d.obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            if (obj is Transform tr) obj = tr.gameObject;
            if (obj is GameObject go)
            {
                foreach (GameObject g in go.Tree(true).Reverse().ToArray())
                {
                    foreach (Component c in g.components.ToArray()) DestroyComponent(c);
                    g.destroyed = true;
                    all.Remove(g);
                }
                go.transform.SetParent(null, false);
            }
            else if (obj is Component comp)
            {
                DestroyComponent(comp);
                comp.gameObject.components.Remove(comp);
            }
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is Behaviour b && b.enabledCalled)
            {
                b.enabledCalled = false;
                Messages.Call(b, "OnDisable");
            }
            if (c is MonoBehaviour mb)
            {
                StopCoroutines(mb, null);
                if (mb.awoken) Messages.Call(mb, "OnDestroy");
            }
            c.destroyed = true;
        }

        /// Called by SceneManager when a new scene replaces this one.
        internal static void UnloadScene()
        {
            foreach (GameObject g in all.Where(g => g.transform.parent == null && !g.dontDestroyOnLoad).ToArray())
                DestroyNow(g);
        }
    }
}
