// Stand-in for the engine's player loop and scene management (API of this stand-in only, used by the host
// and the tests): scene builders, one frame per Step (fixed steps with physics, Start, Update, coroutines,
// end of frame, destroys, scene load), prefabs, and the dispatch of messages to scripts.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>
        /// Catch-up stops after this many fixed steps in a frame, and a full step's leftover is
        /// dropped after the loop. The engine bounds catch-up by Time.maximumDeltaTime rather than
        /// by a step count.
        /// </summary>
        const int MaxFixedStepsPerFrame = 10;

        static readonly Dictionary<int, Action> s_Scenes = new Dictionary<int, Action>();
        static readonly List<KeyValuePair<Object, float>> s_PendingDestroys = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();
        static int s_PendingScene = -1;
        static float s_FixedAccumulator;
        static bool s_InStep, s_EndOfFrameStarted;
        static int s_DeferDepth;

        // Every live GameObject (scene and assets) and MonoBehaviour, in creation order.
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();

        public static void RegisterScene(int buildIndex, Action build)
        {
            s_Scenes[buildIndex] = build;
        }

        public static IEnumerable<GameObject> RootObjects
        {
            get
            {
                var roots = new List<GameObject>();
                foreach (GameObject go in objects)
                    if (!go.destroyed && !go.isAsset && go.transform.parentT == null)
                        roots.Add(go);
                return roots;
            }
        }

        // Marks go and everything below it as an asset: out of the scene, kept over scene loads.
        public static void Prefab(GameObject go)
        {
            bool was = go.activeInHierarchy;
            foreach (GameObject g in Subtree(go))
                g.isAsset = true;
            if (was)
                HierarchyActivityChanged(go, false);
        }

        public static void Step(float deltaTime)
        {
            s_InStep = true;
            s_EndOfFrameStarted = false;
            try
            {
                Time.BeginFrame(deltaTime);
                RunStarts();
                s_FixedAccumulator += Time.deltaTime;
                int steps = 0;
                while (Time.timeScale > 0f && s_FixedAccumulator >= Time.fixedDeltaTime - 1e-6f && steps < MaxFixedStepsPerFrame)
                {
                    s_FixedAccumulator -= Time.fixedDeltaTime;
                    steps++;
                    Time.AdvanceFixed();
                    Time.inFixedStep = true;
                    try
                    {
                        foreach (MonoBehaviour mb in behaviours.ToArray())
                            if (mb.started && Runs(mb))
                                Call(mb, "FixedUpdate");
                        Physics2D.Simulate(Time.fixedDeltaTime);
                    }
                    finally
                    {
                        Time.inFixedStep = false;
                    }
                }
                if (s_FixedAccumulator >= Time.fixedDeltaTime)
                    s_FixedAccumulator = 0f;
                RunStarts();
                foreach (MonoBehaviour mb in behaviours.ToArray())
                    if (mb.started && Runs(mb))
                        Call(mb, "Update");
                // After this pass the engine sends LateUpdate to every running script. This loop
                // never sends LateUpdate.
                Coroutines.Tick(false);
                s_EndOfFrameStarted = true;
                Coroutines.Tick(true);
                // Destroys happen only after the end-of-frame coroutines, so those coroutines
                // still see objects destroyed this frame. The engine finishes a Destroy after the
                // Update loop and before rendering, ahead of WaitForEndOfFrame.
                ProcessDestroys();
                if (s_PendingScene >= 0)
                {
                    LoadPendingScene();
                    ProcessDestroys();
                }
            }
            finally
            {
                s_InStep = false;
            }
        }

        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed && go.transform.parentT == null)
                    DestroyNow(go);
            objects.Clear();
            behaviours.Clear();
            Coroutines.Clear();
            Physics2D.Clear();
            s_PendingDestroys.Clear();
            s_PendingScene = -1;
            s_FixedAccumulator = 0f;
            s_DeferDepth = 0;
            Time.Reset();
        }

        internal static void LoadScene(int buildIndex)
        {
            s_PendingScene = buildIndex;
        }

        static void LoadPendingScene()
        {
            int index = s_PendingScene;
            s_PendingScene = -1;
            foreach (GameObject root in RootObjects)
                if (!root.keepOnLoad)
                    DestroyNow(root);
            objects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            // The current scene's roots are already destroyed when the index turns out to be
            // unregistered, so an unknown index leaves only the objects kept on load. The engine
            // rejects such a load with an error and keeps the current scene.
            if (!s_Scenes.TryGetValue(index, out Action build))
            {
                Debug.LogError("Scene with build index " + index + " is not registered.");
                return;
            }
            s_DeferDepth++;
            try
            {
                build();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                s_DeferDepth--;
            }
            Activate(RootObjects);
        }

        // While a scene builder runs (or Instantiate copies), Awake/OnEnable wait for it to finish.
        internal static void BeginDefer() => s_DeferDepth++;

        internal static void EndDefer(GameObject root)
        {
            s_DeferDepth--;
            Activate(new[] { root });
        }

        internal static void Register(GameObject go) => objects.Add(go);

        // Root objects and everything below them, in hierarchy order (parents first, siblings in order).
        internal static IEnumerable<GameObject> SceneObjects()
        {
            foreach (GameObject root in RootObjects)
                foreach (GameObject go in Subtree(root))
                    yield return go;
        }

        internal static List<GameObject> Subtree(GameObject root)
        {
            var list = new List<GameObject>();
            AddSubtree(root, list);
            return list;
        }

        static void AddSubtree(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform child in go.transform.children.ToArray())
                AddSubtree(child.gameObject, list);
        }

        static List<MonoBehaviour> BehavioursIn(GameObject root)
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in Subtree(root))
                foreach (Component c in go.components)
                    if (c is MonoBehaviour mb)
                        list.Add(mb);
            return list;
        }

        // True while a script may receive frame messages: alive, not being destroyed, active and enabled.
        static bool Runs(MonoBehaviour mb) =>
            !mb.destroyed && !mb.pendingDestroy && !mb.go.pendingDestroy && mb.onEnableCalled && mb.go.activeInHierarchy;

        static bool Live(MonoBehaviour mb) =>
            !mb.destroyed && !mb.pendingDestroy && !mb.go.pendingDestroy && mb.go.activeInHierarchy;

        internal static void Activate(IEnumerable<GameObject> roots)
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject root in roots)
                list.AddRange(BehavioursIn(root));
            Activate(list);
        }

        // Brings scripts up to date with their object's state: Awake for all first, then OnEnable.
        internal static void Activate(List<MonoBehaviour> list)
        {
            if (s_DeferDepth > 0)
                return;
            // Every Awake in the list runs before any OnEnable. The engine runs each script's
            // OnEnable right after its own Awake, so there one script's OnEnable can come before
            // another script's Awake.
            foreach (MonoBehaviour mb in list)
                if (!mb.awoken && Live(mb))
                {
                    mb.awoken = true;
                    Call(mb, "Awake");
                }
            foreach (MonoBehaviour mb in list)
                if (mb.awoken && !mb.onEnableCalled && mb.enabled && Live(mb))
                {
                    mb.onEnableCalled = true;
                    Call(mb, "OnEnable");
                }
        }

        static void Deactivate(List<MonoBehaviour> list)
        {
            foreach (MonoBehaviour mb in list)
                if (mb.onEnableCalled)
                {
                    mb.onEnableCalled = false;
                    Call(mb, "OnDisable");
                }
        }

        internal static void HierarchyActivityChanged(GameObject go, bool nowActive)
        {
            List<MonoBehaviour> list = BehavioursIn(go);
            if (nowActive)
            {
                Activate(list);
                return;
            }
            foreach (MonoBehaviour mb in list)
                Coroutines.StopAll(mb);
            Deactivate(list);
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (mb.enabled)
                Activate(new List<MonoBehaviour> { mb });
            else
                Deactivate(new List<MonoBehaviour> { mb });
        }

        static void RunStarts()
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (!mb.started && Runs(mb))
                {
                    mb.started = true;
                    Call(mb, "Start");
                }
        }

        // The frame whose end a WaitForEndOfFrame yielded now waits for.
        internal static int EndOfFrameTarget() => s_InStep && !s_EndOfFrameStarted ? Time.frameCount : Time.frameCount + 1;

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (t <= 0f)
            {
                if (obj is GameObject go)
                    foreach (GameObject g in Subtree(go))
                        g.pendingDestroy = true;
                else if (obj is Component c && !(c is Transform))
                    c.pendingDestroy = true;
            }
            s_PendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        static void ProcessDestroys()
        {
            while (true)
            {
                var due = s_PendingDestroys.FindAll(p => p.Value <= Time.time);
                if (due.Count == 0)
                    break;
                s_PendingDestroys.RemoveAll(p => p.Value <= Time.time);
                foreach (var p in due)
                    DestroyNow(p.Key);
            }
            objects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
                return;
            if (obj is GameObject go)
            {
                List<MonoBehaviour> list = BehavioursIn(go);
                foreach (MonoBehaviour mb in list)
                    Coroutines.StopAll(mb);
                Deactivate(list);
                foreach (MonoBehaviour mb in list)
                    if (mb.awoken && !mb.destroyed)
                        Call(mb, "OnDestroy");
                foreach (GameObject g in Subtree(go))
                {
                    g.destroyed = true;
                    foreach (Component c in g.components)
                        c.destroyed = true;
                }
                go.transform.parentT?.children.Remove(go.transform);
            }
            else if (obj is Component c)
            {
                if (c is Transform)
                {
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    return;
                }
                if (c is MonoBehaviour mb)
                {
                    Coroutines.StopAll(mb);
                    Deactivate(new List<MonoBehaviour> { mb });
                    if (mb.awoken)
                        Call(mb, "OnDestroy");
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        // The most derived method of this name (any access) with paramCount parameters, on the script's
        // class or a base class below MonoBehaviour.
        internal static MethodInfo FindMethod(Type type, string name, int paramCount)
        {
            var key = (type, name, paramCount);
            if (s_Methods.TryGetValue(key, out MethodInfo found))
                return found;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(flags))
                    if (m.Name == name && m.GetParameters().Length == paramCount && !m.IsAbstract && !m.ContainsGenericParameters)
                    {
                        found = m;
                        break;
                    }
            s_Methods[key] = found;
            return found;
        }

        // Sends a message; an exception in it is logged and the frame goes on.
        internal static void Call(MonoBehaviour mb, string message, object arg = null)
        {
            MethodInfo m = FindMethod(mb.GetType(), message, 0);
            object[] args = null;
            if (arg != null)
            {
                MethodInfo withArg = FindMethod(mb.GetType(), message, 1);
                if (withArg != null)
                {
                    m = withArg;
                    args = new[] { arg };
                }
            }
            if (m == null)
                return;
            try
            {
                // A Start or other message that returns IEnumerator only builds its iterator here
                // and runs none of its body. The engine runs an IEnumerator Start as a coroutine.
                m.Invoke(mb, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
