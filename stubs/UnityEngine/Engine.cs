// Stand-in for the Unity player loop, and the stand-in's own driving API (not Unity's): the runner
// and the tests register scenes, step frames, press, hover and type into objects, and dump the
// loaded scenes as text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Engine
    {
        internal sealed class SceneData
        {
            public string name;
            public int index;
            public bool loaded;
            public readonly List<GameObject> roots = new List<GameObject>();
        }

        sealed class Load
        {
            public AsyncOperation op;
            public SceneData scene;
            public LoadSceneMode mode;
            public int frame;
        }

        static readonly Dictionary<int, (string name, Action build)> buildList = new Dictionary<int, (string, Action)>();
        internal static readonly List<SceneData> scenes = new List<SceneData>();
        static readonly SceneData dontDestroy = new SceneData { name = "DontDestroyOnLoad", index = -1, loaded = true };
        internal static SceneData active, building;
        static bool cloning;
        internal static bool Quiet { get { return building != null || cloning; } }

        static readonly List<Component> registry = new List<Component>();
        static readonly List<MonoBehaviour> startQueue = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<Load> loads = new List<Load>();
        static readonly List<(SceneData scene, AsyncOperation op)> unloads = new List<(SceneData, AsyncOperation)>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static readonly HashSet<(Collider, Collider)> overlaps = new HashSet<(Collider, Collider)>();
        static Vector3? pendingPress;

        public static int Frame { get; private set; }
        public static bool QuitRequested { get; internal set; }
        /// <summary>Exceptions the scripts threw; Unity logs them and goes on, and so does this.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();
        /// <summary>Extra text for an object's line in Dump.</summary>
        public static Func<GameObject, string> Describe;

        public static void AddScene(int index, string name, Action build) { buildList[index] = (name, build); }

        internal static int SceneIndex(string name) { return buildList.First(b => b.Value.name == name).Key; }

        /// <summary>A prefab: an object outside every scene, which gets no messages until instantiated.</summary>
        public static GameObject Prefab(string name)
        {
            var prefab = new GameObject(name);
            RemoveRoot(prefab);
            return prefab;
        }

        /// <summary>Runs one frame of the given length in seconds.</summary>
        public static void Step(float deltaTime)
        {
            Frame++;
            Time.deltaTime = deltaTime;
            Time.elapsed += deltaTime;
            foreach (var unload in unloads.ToArray())
            {
                unloads.Remove(unload);
                UnloadNow(unload.scene);
                unload.op.Done();
            }
            // A load requested during one Step, or before the first, is built whole at the start
            // of the very next Step. Unity's asynchronous loading can span several frames.
            foreach (Load load in loads.Where(l => l.frame < Frame).ToArray())
            {
                loads.Remove(load);
                if (scenes.Contains(load.scene)) Build(load);
            }
            Input.mouseDown = pendingPress.HasValue;
            if (pendingPress.HasValue) Input.mousePosition = pendingPress.Value;
            pendingPress = null;
            RunStarts();
            Triggers();
            // FixedUpdate runs exactly once per Step, after the trigger checks and with the
            // frame's Time.deltaTime. Unity runs FixedUpdate on its own fixed timestep, zero or
            // several times per frame, with fixedDeltaTime in Time.deltaTime, and sends trigger
            // messages after FixedUpdate.
            Call("FixedUpdate");
            Call("Update");
            Resume(false);
            Resume(true);
            ProcessDestroys();
            Input.mouseDown = false;
        }

        /// <summary>Destroys every object and scene, for a new run in the same process.</summary>
        public static void Reset()
        {
            foreach (SceneData scene in scenes.ToArray()) UnloadNow(scene);
            foreach (GameObject root in dontDestroy.roots.ToArray()) DestroyNow(root);
            registry.Clear();
            startQueue.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            loads.Clear();
            unloads.Clear();
            overlaps.Clear();
            active = null;
            pendingPress = null;
            Frame = 0;
            Time.elapsed = 0;
            QuitRequested = false;
            Exceptions.Clear();
        }

        // ---- Driving: pointer, keyboard and the text dump ----

        /// <summary>A UI press: down, up and click handlers, then Button.onClick or a Toggle flip.</summary>
        public static void Press(GameObject target)
        {
            // Press reaches the target directly, whether or not it is interactable or covered by
            // another object. In Unity a press goes only to the topmost raycast target, and a
            // non-interactable Button or Toggle ignores it.
            var data = new PointerEventData();
            foreach (IPointerDownHandler h in target.GetComponents<IPointerDownHandler>()) h.OnPointerDown(data);
            foreach (IPointerUpHandler h in target.GetComponents<IPointerUpHandler>()) h.OnPointerUp(data);
            foreach (IPointerClickHandler h in target.GetComponents<IPointerClickHandler>()) h.OnPointerClick(data);
            Button button = target.GetComponent<Button>();
            if (button != null) button.onClick.Invoke();
            Toggle toggle = target.GetComponent<Toggle>();
            if (toggle != null) toggle.isOn = !toggle.isOn;
        }

        /// <summary>A mouse press at a world object's position, seen during the next frame.</summary>
        public static void PressWorld(GameObject target) { pendingPress = target.transform.position; }

        public static void Hover(GameObject target)
        {
            foreach (IPointerEnterHandler h in target.GetComponents<IPointerEnterHandler>()) h.OnPointerEnter(new PointerEventData());
        }

        public static void Leave(GameObject target)
        {
            foreach (IPointerExitHandler h in target.GetComponents<IPointerExitHandler>()) h.OnPointerExit(new PointerEventData());
        }

        public static void Type(GameObject target, string text)
        {
            TMP_InputField input = target.GetComponent<TMP_InputField>();
            input.text = text;
            input.onEndEdit.Invoke(text);
        }

        public static void Slide(GameObject target, float value)
        {
            Slider slider = target.GetComponent<Slider>();
            slider.value = value;
            slider.onValueChanged.Invoke(slider.value);
        }

        /// <summary>The first active object, in Dump's order, with this name or whose path ends with it; NAME#N is the Nth.</summary>
        public static GameObject Find(string nameOrPath)
        {
            int mark = nameOrPath.LastIndexOf('#'), nth;
            if (mark > 0 && int.TryParse(nameOrPath.Substring(mark + 1), out nth) && nth > 0) nameOrPath = nameOrPath.Substring(0, mark);
            else nth = 1;
            return Listed().SelectMany(s => s.roots.ToArray()).SelectMany(r => r.transform.GetComponentsInChildren<Transform>())
                .Where(t => ("/" + Path(t)).EndsWith("/" + nameOrPath)).Skip(nth - 1).FirstOrDefault()?.gameObject;
        }

        /// <summary>The scenes Dump lists, in its order.</summary>
        static IEnumerable<SceneData> Listed() { return scenes.Where(s => s.loaded).Append(dontDestroy); }

        static string Path(Transform t) { return t.parent == null ? t.name : Path(t.parent) + "/" + t.name; }

        /// <summary>Each loaded scene's active objects, with their texts, inputs, buttons and toggles.</summary>
        public static string Dump()
        {
            var text = new StringBuilder();
            foreach (SceneData scene in Listed())
            {
                text.Append("== ").Append(scene.name).Append(scene == active ? " (active)" : "").AppendLine();
                foreach (GameObject root in scene.roots.ToArray()) Dump(root.transform, 1, text);
            }
            return text.ToString();
        }

        static void Dump(Transform t, int depth, StringBuilder text)
        {
            GameObject go = t.gameObject;
            if (!go.activeInHierarchy) return;
            text.Append(' ', depth * 2).Append(go.name);
            TextMeshProUGUI label = go.GetComponent<TextMeshProUGUI>();
            if (label != null && label.enabled) text.Append(" \"").Append(label.text).Append('"');
            TMP_InputField input = go.GetComponent<TMP_InputField>();
            if (input != null) text.Append(" [input \"").Append(input.text).Append("\"]");
            if (go.GetComponent<Button>() != null) text.Append(" [button]");
            Toggle toggle = go.GetComponent<Toggle>();
            if (toggle != null) text.Append(toggle.isOn ? " [toggle on]" : " [toggle off]");
            Slider slider = go.GetComponent<Slider>();
            if (slider != null) text.Append(" [slider ").Append(slider.value).Append(']');
            Image image = go.GetComponent<Image>();
            if (image != null && image.fillAmount < 1) text.Append(" [fill ").Append(image.fillAmount.ToString("0.00")).Append(']');
            string extra = Describe?.Invoke(go);
            if (!string.IsNullOrEmpty(extra)) text.Append(' ').Append(extra);
            text.AppendLine();
            foreach (Transform child in t.children.ToArray()) Dump(child, depth + 1, text);
        }

        // ---- Objects and scenes ----

        internal static IEnumerable<Component> Components() { return registry; }

        internal static void Register(Component c) { registry.Add(c); }

        internal static SceneData SceneForNewObject()
        {
            if (building != null) return building;
            if (active == null)
            {
                active = new SceneData { name = "Untitled", index = -1, loaded = true };
                scenes.Add(active);
            }
            return active;
        }

        internal static void AddRoot(GameObject go, SceneData scene)
        {
            go.scene = scene;
            scene.roots.Add(go);
        }

        internal static void RemoveRoot(GameObject go)
        {
            go.scene?.roots.Remove(go);
            go.scene = null;
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component c ? c.gameObject : (GameObject)target;
            RemoveRoot(go);
            AddRoot(go, dontDestroy);
        }

        internal static GameObject Clone(GameObject original, Transform parent, Vector3? position, bool world)
        {
            var map = new Dictionary<object, object>();
            var pairs = new List<(Component, Component)>();
            cloning = true;
            GameObject copy;
            try
            {
                copy = CloneTree(original, map, pairs);
                copy.name = original.name + "(Clone)";
                foreach (var (source, target) in pairs) Serialization.Copy(source, target, map);
                if (parent != null) copy.transform.SetParent(parent, false);
                if (world) copy.transform.position = position.Value;
            }
            finally
            {
                cloning = false;
            }
            if (copy.activeInHierarchy) Activate(copy);
            return copy;
        }

        static GameObject CloneTree(GameObject source, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var copy = new GameObject(source.name) { tag = source.tag, active = source.active };
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.components)
            {
                if (c is Transform) continue;
                var clone = (Component)Activator.CreateInstance(c.GetType(), true);
                clone.gameObject = copy;
                copy.components.Add(clone);
                Register(clone);
                map[c] = clone;
                pairs.Add((c, clone));
            }
            foreach (Transform child in source.transform.children)
            {
                CloneTree(child.gameObject, map, pairs).transform.SetParent(copy.transform, false);
            }
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.rotation = source.transform.rotation;
            return copy;
        }

        static void Build(Load load)
        {
            SceneData scene = load.scene;
            if (load.mode == LoadSceneMode.Single)
            {
                foreach (SceneData other in scenes.Where(s => s != scene).ToArray()) UnloadNow(other);
            }
            building = scene;
            try
            {
                buildList[scene.index].build();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                building = null;
            }
            scene.loaded = true;
            if (active == null || load.mode == LoadSceneMode.Single) active = scene;
            foreach (GameObject root in scene.roots.ToArray()) Activate(root);
            load.op.Done();
            SceneManager.RaiseLoaded(new Scene(scene), load.mode);
        }

        internal static AsyncOperation LoadScene(int index, LoadSceneMode mode)
        {
            var scene = new SceneData { name = buildList[index].name, index = index };
            scenes.Add(scene);
            var load = new Load { op = new AsyncOperation(), scene = scene, mode = mode, frame = Frame };
            loads.Add(load);
            return load.op;
        }

        internal static AsyncOperation UnloadScene(SceneData scene)
        {
            var op = new AsyncOperation();
            if (scene == null || !scenes.Contains(scene)) return null;
            if (!scene.loaded)
            {
                // Still waiting to be built: the load is called off.
                scenes.Remove(scene);
                op.Done();
            }
            else if (!unloads.Any(u => u.scene == scene))
            {
                unloads.Add((scene, op));
            }
            return op;
        }

        static void UnloadNow(SceneData scene)
        {
            foreach (GameObject root in scene.roots.ToArray()) DestroyNow(root);
            scenes.Remove(scene);
            scene.loaded = false;
            if (active == scene) active = scenes.FirstOrDefault(s => s.loaded);
        }

        // ---- Messages ----

        static MethodInfo Message(Type type, string name, int parameters)
        {
            if (messages.TryGetValue((type, name), out MethodInfo method)) return method;
            for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameters);
            }
            return messages[(type, name)] = method;
        }

        static void Send(MonoBehaviour target, string name, object argument = null)
        {
            MethodInfo method = Message(target.GetType(), name, argument == null ? 0 : 1);
            if (method == null) return;
            try
            {
                method.Invoke(target, argument == null ? null : new[] { argument });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray()) Activate(c);
            foreach (Transform child in go.transform.children.ToArray()) Activate(child.gameObject);
        }

        internal static void Activate(Component component)
        {
            if (!(component is MonoBehaviour m) || m.destroyed || !m.gameObject.activeInHierarchy) return;
            if (!m.awoken)
            {
                m.awoken = true;
                Send(m, "Awake");
            }
            if (m.enabled && !m.live && !m.destroyed && m.gameObject.activeInHierarchy)
            {
                m.live = true;
                Send(m, "OnEnable");
                if (!m.started && !m.startQueued)
                {
                    m.startQueued = true;
                    startQueue.Add(m);
                }
            }
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour m) Disable(m);
            }
            foreach (Transform child in go.transform.children.ToArray()) Deactivate(child.gameObject);
        }

        internal static void Disable(MonoBehaviour m)
        {
            if (!m.live) return;
            m.live = false;
            Send(m, "OnDisable");
        }

        static void RunStarts()
        {
            while (startQueue.Count > 0)
            {
                MonoBehaviour[] batch = startQueue.ToArray();
                startQueue.Clear();
                foreach (MonoBehaviour m in batch)
                {
                    m.startQueued = false;
                    if (m.live && !m.destroyed && !m.started)
                    {
                        m.started = true;
                        Send(m, "Start");
                    }
                }
            }
        }

        static void Call(string message)
        {
            foreach (Component c in registry.ToArray())
            {
                if (c is MonoBehaviour m && m.started && m.live && !m.destroyed) Send(m, message);
            }
        }

        // A trigger collider that another collider starts to overlap gets OnTriggerEnter(other).
        static void Triggers()
        {
            // Trigger messages in this stub need no Rigidbody, go only to the trigger's own
            // scripts, and come only as OnTriggerEnter. Unity needs a Rigidbody on one of the
            // pair, sends OnTriggerEnter to both objects, and also sends OnTriggerStay and
            // OnTriggerExit.
            Collider[] colliders = registry.OfType<Collider>().Where(c => c.enabled && c.gameObject.activeInHierarchy).ToArray();
            var now = new HashSet<(Collider, Collider)>();
            foreach (Collider trigger in colliders.Where(c => c.isTrigger))
            {
                foreach (Collider other in colliders)
                {
                    if (other == trigger || !trigger.Overlaps(other)) continue;
                    now.Add((trigger, other));
                    if (overlaps.Contains((trigger, other))) continue;
                    foreach (Component c in trigger.gameObject.components.ToArray())
                    {
                        if (c is MonoBehaviour m && m.live) Send(m, "OnTriggerEnter", other);
                    }
                }
            }
            overlaps.Clear();
            overlaps.UnionWith(now);
        }

        // ---- Destruction ----

        internal static void Destroy(Object obj)
        {
            if (obj && !destroyQueue.Contains(obj)) destroyQueue.Add(obj);
        }

        static void ProcessDestroys()
        {
            while (destroyQueue.Count > 0)
            {
                Object[] batch = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object obj in batch)
                {
                    if (obj is GameObject go) DestroyNow(go);
                    else if (obj is Component c) DestroyNow(c);
                }
            }
        }

        static void DestroyNow(GameObject go)
        {
            if (go.destroyed) return;
            Deactivate(go);
            var all = go.GetComponentsInAll();
            foreach (Component c in all)
            {
                if (c is MonoBehaviour m && m.awoken && !m.destroyed) Send(m, "OnDestroy");
            }
            foreach (Component c in go.GetComponentsInAll())
            {
                c.destroyed = true;
                c.gameObject.destroyed = true;
                registry.Remove(c);
            }
            if (go.transform.parent != null && !go.transform.parent.destroyed) go.transform.parent.children.Remove(go.transform);
            else RemoveRoot(go);
        }

        static void DestroyNow(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour m)
            {
                Disable(m);
                if (m.awoken) Send(m, "OnDestroy");
            }
            c.destroyed = true;
            c.gameObject.components.Remove(c);
            registry.Remove(c);
        }

        static List<Component> GetComponentsInAll(this GameObject go)
        {
            var all = new List<Component>(go.components);
            foreach (Transform child in go.transform.children.ToArray()) all.AddRange(child.gameObject.GetComponentsInAll());
            return all;
        }

        // ---- Coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, System.Collections.IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = owner };
            coroutine.stack.Push(routine);
            Advance(coroutine);
            if (!coroutine.done) coroutines.Add(coroutine);
            return coroutine;
        }

        static void Advance(Coroutine c)
        {
            while (true)
            {
                System.Collections.IEnumerator top = c.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.done = true;
                    return;
                }
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count > 0) continue;
                    c.done = true;
                    return;
                }
                if (top.Current is System.Collections.IEnumerator nested)
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.wait = top.Current;
                c.yieldFrame = Frame;
                if (c.wait is WaitForSeconds seconds) c.resumeAt = Time.elapsed + seconds.seconds;
                return;
            }
        }

        static void Resume(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done) continue;
                if (!c.owner || !c.owner.gameObject.activeInHierarchy)
                {
                    c.done = true;
                    continue;
                }
                bool ready;
                if (c.wait is WaitForEndOfFrame) ready = endOfFrame;
                else if (endOfFrame) ready = false;
                else if (c.wait is Coroutine other) ready = other.done;
                else if (c.wait is WaitForSeconds) ready = Time.elapsed >= c.resumeAt - 1e-6;
                else ready = c.yieldFrame < Frame;
                if (ready) Advance(c);
            }
            coroutines.RemoveAll(c => c.done);
        }
    }
}
