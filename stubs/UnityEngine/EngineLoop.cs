// The engine stand-in's driver (not Unity API): one main thread, a SynchronizationContext that posts to the loop,
// frames run by Step (Time, Start, Update, LateUpdate, OnFrame hooks, posted actions, deferred Destroy), application
// focus/pause/quit, and input/screen helpers (Click, Press, Drag, Type, DumpScreen) for hosts and tests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private sealed class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                EngineLoop.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim(false))
                {
                    Exception error = null;
                    EngineLoop.Post(() =>
                    {
                        try
                        {
                            d(state);
                        }
                        catch (Exception e)
                        {
                            error = e;
                        }
                        finally
                        {
                            done.Set();
                        }
                    });
                    done.Wait();
                    if (error != null)
                    {
                        throw error;
                    }
                }
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }

        private static readonly LoopContext s_Context = new LoopContext();
        private static readonly object s_PostLock = new object();
        private static List<Action> s_Posted = new List<Action>();
        private static int s_MainThreadId = -1;
        private static readonly List<GameObject> s_Roots = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly List<KeyValuePair<Object, float>> s_PendingDestroy = new List<KeyValuePair<Object, float>>();

        public static SynchronizationContext Context
        {
            get { return s_Context; }
        }

        public static bool IsMainThread
        {
            get { return Thread.CurrentThread.ManagedThreadId == s_MainThreadId; }
        }

        // True once a quit passed the wantsToQuit votes (EngineLoop.Quit or Application.Quit); the host then stops.
        public static bool HasQuit { get; private set; }

        // Per-frame hook for UniTask and DOTween; runs after Update and before the posted actions.
        public static event Action OnFrame;

        public static void Init()
        {
            s_MainThreadId = Thread.CurrentThread.ManagedThreadId;
            HasQuit = false;
            SynchronizationContext.SetSynchronizationContext(s_Context);
            foreach (var root in s_Roots.ToArray())
            {
                MarkDestroyed(root);
            }
            s_Roots.Clear();
            s_Behaviours.Clear();
            s_PendingDestroy.Clear();
            lock (s_PostLock)
            {
                s_Posted = new List<Action>();
            }
            Time.Reset();
            Resources.Reset();
            PlayerPrefs.Reset();
            Application.Reset();
            Purchasing.StandInStore.Reset();
            SceneManagement.SceneManager.Reset();
        }

        private static void MarkDestroyed(GameObject go)
        {
            foreach (var c in go.m_Components)
            {
                c.m_Destroyed = true;
            }
            foreach (var child in go.transform.m_Children)
            {
                MarkDestroyed(child.gameObject);
            }
            go.m_Destroyed = true;
        }

        public static void Post(Action action)
        {
            if (action == null)
            {
                return;
            }
            lock (s_PostLock)
            {
                s_Posted.Add(action);
            }
        }

        public static void Step(float deltaTime = 1f / 60f)
        {
            if (s_MainThreadId < 0)
            {
                Init();
            }
            Time.Advance(deltaTime);
            // After the quit no frame runs any more (time still passes, so RunFor ends).
            if (HasQuit)
            {
                return;
            }
            var behaviours = s_Behaviours.ToArray();
            foreach (var b in behaviours)
            {
                if (b.m_EnableCalled && !b.m_Started && !b.m_Destroyed)
                {
                    b.m_Started = true;
                    b.Call(MonoBehaviour.Callbacks.Of(b.GetType()).Start);
                }
            }
            foreach (var b in behaviours)
            {
                if (b.m_EnableCalled && b.m_Started && !b.m_Destroyed)
                {
                    b.Call(MonoBehaviour.Callbacks.Of(b.GetType()).Update);
                }
            }
            foreach (var b in behaviours)
            {
                if (b.m_EnableCalled && b.m_Started && !b.m_Destroyed)
                {
                    b.Call(MonoBehaviour.Callbacks.Of(b.GetType()).LateUpdate);
                }
            }
            var onFrame = OnFrame;
            if (onFrame != null)
            {
                foreach (Action handler in onFrame.GetInvocationList())
                {
                    Run(handler);
                }
            }
            List<Action> posted;
            lock (s_PostLock)
            {
                posted = s_Posted;
                s_Posted = new List<Action>();
            }
            foreach (var action in posted)
            {
                Run(action);
            }
            RunPendingDestroy();
        }

        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public static void RunFor(float seconds, float deltaTime = 1f / 60f)
        {
            float end = Time.time + seconds;
            while (Time.time < end - deltaTime * 0.01f)
            {
                Step(deltaTime);
            }
        }

        public static bool RunUntil(Func<bool> done, float maxSeconds, float deltaTime = 1f / 60f)
        {
            float end = Time.time + maxSeconds;
            while (!done())
            {
                if (Time.time >= end)
                {
                    return false;
                }
                Step(deltaTime);
            }
            return true;
        }

        // ---- application events ----

        public static void SetFocus(bool focus)
        {
            foreach (var b in s_Behaviours.ToArray())
            {
                if (b.m_Awoken && !b.m_Destroyed)
                {
                    b.Call(MonoBehaviour.Callbacks.Of(b.GetType()).OnApplicationFocus, focus);
                }
            }
        }

        public static void SetPause(bool pause)
        {
            if (pause)
            {
                PlayerPrefs.Save();
            }
            foreach (var b in s_Behaviours.ToArray())
            {
                if (b.m_Awoken && !b.m_Destroyed)
                {
                    b.Call(MonoBehaviour.Callbacks.Of(b.GetType()).OnApplicationPause, pause);
                }
            }
        }

        public static void Quit()
        {
            if (HasQuit || !Application.VoteQuit())
            {
                return;
            }
            HasQuit = true;
            foreach (var b in s_Behaviours.ToArray())
            {
                if (b.m_Awoken && !b.m_Destroyed)
                {
                    b.Call(MonoBehaviour.Callbacks.Of(b.GetType()).OnApplicationQuit);
                }
            }
            PlayerPrefs.Save();
        }

        // ---- objects ----

        internal static void AddRoot(GameObject go)
        {
            if (!s_Roots.Contains(go))
            {
                s_Roots.Add(go);
            }
        }

        internal static void RemoveRoot(GameObject go)
        {
            s_Roots.Remove(go);
        }

        internal static int RootIndex(GameObject go)
        {
            return s_Roots.IndexOf(go);
        }

        internal static void SetRootIndex(GameObject go, int index)
        {
            if (s_Roots.Remove(go))
            {
                s_Roots.Insert(Math.Max(0, Math.Min(index, s_Roots.Count)), go);
            }
        }

        internal static GameObject[] Roots()
        {
            return s_Roots.ToArray();
        }

        internal static void Register(MonoBehaviour b)
        {
            s_Behaviours.Add(b);
        }

        internal static void Unregister(MonoBehaviour b)
        {
            s_Behaviours.Remove(b);
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            s_PendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + Math.Max(0f, delay)));
        }

        private static void RunPendingDestroy()
        {
            if (s_PendingDestroy.Count == 0)
            {
                return;
            }
            var due = new List<Object>();
            for (int i = 0; i < s_PendingDestroy.Count; i++)
            {
                if (s_PendingDestroy[i].Value <= Time.time)
                {
                    due.Add(s_PendingDestroy[i].Key);
                    s_PendingDestroy.RemoveAt(i--);
                }
            }
            foreach (var obj in due)
            {
                Object.DestroyNow(obj);
            }
        }

        // ---- input and screen ----

        // Paths name objects as the screen prints them: the first of same-named active siblings by its name, the
        // others as "Name#2", "Name#3"... A plain name also matches any of its same-named siblings.
        private static string PrintedName(Transform t, List<Transform> siblings)
        {
            int nth = 0;
            foreach (var s in siblings)
            {
                if (s.name == t.name && s.gameObject.activeInHierarchy)
                {
                    nth++;
                }
                if (s == t)
                {
                    break;
                }
            }
            return nth <= 1 ? t.name : t.name + "#" + nth;
        }

        private static bool NameMatches(Transform t, List<Transform> siblings, string part)
        {
            return t.name == part || (part.StartsWith(t.name + "#") && PrintedName(t, siblings) == part);
        }

        private static List<Transform> RootTransforms()
        {
            var roots = new List<Transform>();
            foreach (var root in s_Roots.ToArray())
            {
                roots.Add(root.transform);
            }
            return roots;
        }

        private static GameObject FindActive(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            var parts = path.Trim().Trim('/').Split('/');
            var roots = RootTransforms();
            foreach (var root in roots)
            {
                if (!root.gameObject.activeInHierarchy || !NameMatches(root, roots, parts[0]))
                {
                    continue;
                }
                var found = FindActiveChild(root, parts, 1);
                if (found != null)
                {
                    return found;
                }
            }
            // Else the path is the end of an object's path ("SafeArea/PlayBtn"): the last such active object in
            // hierarchy order, the one drawn on top, is taken.
            GameObject last = null;
            foreach (var root in roots)
            {
                if (root.gameObject.activeInHierarchy)
                {
                    FindActiveEnd(root, roots, parts, ref last);
                }
            }
            return last;
        }

        private static void FindActiveEnd(Transform t, List<Transform> roots, string[] parts, ref GameObject last)
        {
            var at = t;
            int i = parts.Length - 1;
            while (i >= 0 && at != null && NameMatches(at, at.parent != null ? at.parent.m_Children : roots, parts[i]))
            {
                at = at.parent;
                i--;
            }
            if (i < 0)
            {
                last = t.gameObject;
            }
            foreach (var child in t.m_Children.ToArray())
            {
                if (child.gameObject.activeInHierarchy)
                {
                    FindActiveEnd(child, roots, parts, ref last);
                }
            }
        }

        private static GameObject FindActiveChild(Transform t, string[] parts, int index)
        {
            if (index == parts.Length)
            {
                return t.gameObject;
            }
            foreach (var child in t.m_Children.ToArray())
            {
                if (child.gameObject.activeInHierarchy && NameMatches(child, t.m_Children, parts[index]))
                {
                    var found = FindActiveChild(child, parts, index + 1);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        private static Vector2 ScreenPos(GameObject go)
        {
            var p = go.transform.position;
            return new Vector2(p.x, p.y);
        }

        private static RaycastResult Hit(GameObject go, Vector2 screen)
        {
            return new RaycastResult { gameObject = go, worldPosition = go.transform.position, screenPosition = screen };
        }

        // Pointer down, up and click on the object (each going to the nearest object upwards with a handler, as in
        // Unity). False if no active object has that path or nothing handled the click.
        public static bool Click(string path)
        {
            return Click(FindActive(path));
        }

        // The same on a given object (one of several with the same path); false if it is null or inactive.
        public static bool Click(GameObject go)
        {
            return Pointer(go, null, true);
        }

        // A press held in place: pointer down, then hold (which runs frames on the caller's clock, long enough for
        // long-press handlers), then pointer up; a held press is no tap, so no click follows.
        public static bool Press(string path, Action hold)
        {
            return Press(FindActive(path), hold);
        }

        public static bool Press(GameObject go, Action hold)
        {
            // Unity still clicks after a press held without moving; this never does.
            return Pointer(go, hold, false);
        }

        private static bool Pointer(GameObject go, Action hold, bool click)
        {
            if (go == null || !go.activeInHierarchy)
            {
                return false;
            }
            var pos = ScreenPos(go);
            var data = new PointerEventData(EventSystem.current)
            {
                position = pos,
                pressPosition = pos,
                pointerEnter = go,
                pointerCurrentRaycast = Hit(go, pos),
            };
            var down = ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler);
            data.pointerPress = down;
            hold?.Invoke();
            // Pointer up goes up the hierarchy from the pressed object here; Unity sends it to the
            // pressed object alone, without walking up.
            var up = ExecuteEvents.ExecuteHierarchy(down ?? go, data, ExecuteEvents.pointerUpHandler);
            // The click goes up the hierarchy from the object whether or not the press landed on
            // the same handler. Unity clicks only when the click handler under the release is the
            // pressed object.
            var clicked = click ? ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerClickHandler) : null;
            data.pointerPress = null;
            return down != null || up != null || clicked != null;
        }

        // Pointer down on the first object, begin drag, five drag steps to the second object's position, pointer up,
        // drop on the second object, end drag. Positions are world positions (= screen points here).
        public static bool Drag(string fromPath, string toPath)
        {
            return Drag(FindActive(fromPath), FindActive(toPath));
        }

        // The same between given objects; false if either is null or inactive.
        public static bool Drag(GameObject from, GameObject to)
        {
            return to != null && to.activeInHierarchy && Drag(from, ScreenPos(to), to);
        }

        // The same onto a point (a world position, as the screen prints them), such as an empty tile: no drop.
        public static bool Drag(string fromPath, Vector2 end)
        {
            return Drag(FindActive(fromPath), end, null);
        }

        private static bool Drag(GameObject from, Vector2 end, GameObject to)
        {
            if (from == null || !from.activeInHierarchy)
            {
                return false;
            }
            Vector2 start = ScreenPos(from);
            var data = new PointerEventData(EventSystem.current)
            {
                position = start,
                pressPosition = start,
                pointerEnter = from,
                pointerCurrentRaycast = Hit(from, start),
            };
            data.pointerPress = ExecuteEvents.ExecuteHierarchy(from, data, ExecuteEvents.pointerDownHandler);
            data.dragging = true;
            // Here the drag target is whatever handled begin drag, and the drag starts at once.
            // Unity picks the drag handler's object at the press and begins only after the pointer
            // passes the drag threshold.
            data.pointerDrag = ExecuteEvents.ExecuteHierarchy(from, data, ExecuteEvents.beginDragHandler);
            const int steps = 5;
            for (int i = 1; i <= steps; i++)
            {
                var p = Vector2.Lerp(start, end, i / (float)steps);
                data.delta = p - data.position;
                data.position = p;
                var under = i == steps ? to : from;
                data.pointerEnter = under;
                data.pointerCurrentRaycast = under == to && to != null ? Hit(to, p) : new RaycastResult { gameObject = under, worldPosition = p, screenPosition = p };
                var handled = ExecuteEvents.ExecuteHierarchy(data.pointerDrag ?? from, data, ExecuteEvents.dragHandler);
                if (data.pointerDrag == null)
                {
                    data.pointerDrag = handled;
                }
            }
            ExecuteEvents.ExecuteHierarchy(data.pointerPress ?? from, data, ExecuteEvents.pointerUpHandler);
            // The drop reaches the target even when nothing began a drag. Unity drops only while a
            // drag is running.
            var dropped = to != null ? ExecuteEvents.ExecuteHierarchy(to, data, ExecuteEvents.dropHandler) : null;
            data.dragging = false;
            var dragged = data.pointerDrag;
            if (dragged != null)
            {
                ExecuteEvents.ExecuteHierarchy(dragged, data, ExecuteEvents.endDragHandler);
            }
            data.pointerPress = null;
            data.pointerDrag = null;
            return dragged != null || dropped != null;
        }

        // The player types into the active, interactable input field at the path and leaves it: the text is set
        // (onValueChanged), then the edit ends (onEndEdit). False if there is no such field.
        public static bool Type(string path, string text)
        {
            var go = FindActive(path);
            var field = go != null ? go.GetComponentNoAdd(typeof(UI.InputField)) as UI.InputField : null;
            if (field == null || !field.enabled || !field.IsInteractable())
            {
                return false;
            }
            field.text = text;
            field.onEndEdit.Invoke(field.text);
            return true;
        }

        // The active scene hierarchy, one path a line (same-named siblings told apart as paths name them), with
        // "text" where a component shows text, then [sprite] for each drawn sprite and where the object stands.
        public static string DumpScreen()
        {
            var sb = new StringBuilder();
            var roots = RootTransforms();
            foreach (var root in roots)
            {
                Dump(root, PrintedName(root, roots), sb);
            }
            return sb.ToString();
        }

        private static void Dump(Transform t, string path, StringBuilder sb)
        {
            var go = t.gameObject;
            if (!go.activeInHierarchy)
            {
                return;
            }
            sb.Append(path);
            foreach (var c in go.m_Components)
            {
                string text = null;
                if (c is UI.Text tx && tx.enabled)
                {
                    text = tx.text;
                }
                else if (c is UI.InputField f && f.enabled)
                {
                    text = f.text;
                }
                if (!string.IsNullOrEmpty(text))
                {
                    sb.Append(" \"").Append(text.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n")).Append('"');
                }
            }
            bool drawn = false;
            foreach (var c in go.m_Components)
            {
                var sprite = c is SpriteRenderer r && r.enabled ? r.sprite : c is UI.Image i && i.enabled ? i.sprite : null;
                if (sprite != null)
                {
                    sb.Append(drawn ? ", " : " [").Append(sprite.name);
                    drawn = true;
                }
            }
            if (drawn)
            {
                var p = ScreenPos(go);
                sb.Append("] at ").Append(p.x.ToString("0.##", CultureInfo.InvariantCulture)).Append(' ')
                    .Append(p.y.ToString("0.##", CultureInfo.InvariantCulture));
            }
            sb.Append('\n');
            foreach (var child in t.m_Children.ToArray())
            {
                Dump(child, path + "/" + PrintedName(child, t.m_Children), sb);
            }
        }
    }
}
