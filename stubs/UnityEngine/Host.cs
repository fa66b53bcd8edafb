// Part of the stand-in for the Unity engine: the player loop, the messages, destruction, instantiation, and the host's API.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    // What the program hosting the game uses to drive the engine; Unity has no such class.
    public static class EngineHost
    {
        // Runs one frame of the player loop: Start, Update, coroutines, animators and audio, LateUpdate,
        // trigger checks, end-of-frame coroutines, then the deferred destroys.
        public static void RunFrame(float deltaTime) => Engine.RunFrame(deltaTime);

        public static void SendApplicationPause(bool paused) => Engine.Broadcast("OnApplicationPause", paused);
        public static void SendApplicationQuit() => Engine.Broadcast("OnApplicationQuit");

        // A prefab root that is not in the scene: nothing under it gets messages; Instantiate gives a scene copy.
        // Parent a child under it before adding components to the child.
        public static GameObject CreatePrefab(string name) => new GameObject(name) { m_isAsset = true };

        // A new GameObject created directly under parent (a prefab's or a scene object).
        public static GameObject CreateChild(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.Link(parent.transform);
            Engine.Refresh(go);
            return go;
        }

        // What Resources.Load returns for this path.
        public static void RegisterResource(string path, Object asset) => Resources.s_registered[path] = asset;

        // The length of an animator state; a state with no length ends on the next frame.
        public static void SetAnimationLength(string state, float seconds) => Animator.s_lengths[state] = seconds;

        // The state an animator last played (null before any Play).
        public static string GetAnimatorState(Animator animator) => animator.m_state;

        // Sets a field by name, private and base-class fields included (how the host fills [SerializeField] values).
        // As in the Unity editor, a GameObject given for a component field gives its component of that type (and a
        // component given for a GameObject field its object); numbers are converted to the field's type; a sequence
        // fills an array or List<T> field, element by element.
        public static void SetField(object target, string fieldName, object value)
        {
            FieldInfo field = FindField(target.GetType(), fieldName)
                ?? throw new ArgumentException("No field '" + fieldName + "' on " + target.GetType().FullName);
            field.SetValue(target, Convert(value, field.FieldType));
        }

        public static object GetField(object target, string fieldName)
        {
            FieldInfo field = FindField(target.GetType(), fieldName)
                ?? throw new ArgumentException("No field '" + fieldName + "' on " + target.GetType().FullName);
            return field.GetValue(target);
        }

        static FieldInfo FindField(Type type, string fieldName)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(fieldName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) return f;
            }
            return null;
        }

        static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value)) return value;
            if (value is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            if (value is Component component && type == typeof(GameObject)) return component.gameObject;
            Type element = type.IsArray ? type.GetElementType()
                : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
            if (element != null && value is IEnumerable items && !(value is string))
            {
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                foreach (object item in items) list.Add(Convert(item, element));
                if (!type.IsArray) return list;
                Array array = Array.CreateInstance(element, list.Count);
                list.CopyTo(array, 0);
                return array;
            }
            if (type.IsEnum) return Enum.ToObject(type, value);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                return System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
            return value;
        }

        // Where PlayerPrefs keeps its file (in memory only until set).
        public static string DataFolder
        {
            get => PlayerPrefs.s_folder;
            set => PlayerPrefs.SetFolder(value);
        }

        public static NetworkReachability InternetReachability
        {
            get => Application.s_reachability;
            set => Application.s_reachability = value;
        }

        public static string DeviceUniqueIdentifier
        {
            get => SystemInfo.s_deviceId;
            set => SystemInfo.s_deviceId = value;
        }

        // Whether Debug output is written to standard output (Debug.Logged is raised either way).
        public static bool PrintLog { get; set; } = true;

        // Sends OnPointerDown / OnPointerUp to the handlers on go, if it is active in the scene.
        public static bool PointerDown(GameObject go) =>
            Pointer<IPointerDownHandler>(go, (h, e) => h.OnPointerDown(e));
        public static bool PointerUp(GameObject go) =>
            Pointer<IPointerUpHandler>(go, (h, e) => h.OnPointerUp(e));

        static bool Pointer<T>(GameObject go, Action<T, PointerEventData> send)
        {
            if (!Engine.IsLive(go)) return false;
            bool any = false;
            var data = new PointerEventData(EventSystem.current);
            foreach (Component c in go.m_components.ToArray())
            {
                if (c is T handler && !(c is Behaviour b && !b.isActiveAndEnabled))
                {
                    any = true;
                    Engine.Guard(c, () => send(handler, data));
                }
            }
            return any;
        }

        // Clicks a button as a player would: only when it is interactable, enabled and active in the scene.
        public static bool Click(Button button)
        {
            if (Object.IsNull(button) || !button.IsInteractable() || !button.isActiveAndEnabled || !Engine.IsLive(button.gameObject))
                return false;
            Engine.Guard(button, () => button.onClick.Invoke());
            return true;
        }

        // Destroys every scene object at once and clears what is pending (destroys, trigger contacts, time, network sockets).
        public static void ResetScene() => Engine.ResetScene();

        // This device's loopback address, which the UNet stand-in's sockets bind, and the discovery range:
        // broadcasts go to 127.0.0.1 .. 127.0.0.BroadcastAddressCount (and this address).
        public static string NetworkAddress { get; set; } = "127.0.0.1";
        public static int BroadcastAddressCount { get; set; } = 8;
    }

    internal static class Engine
    {
        static readonly List<GameObject> s_gameObjects = new List<GameObject>();
        static readonly List<Behaviour> s_behaviours = new List<Behaviour>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, double>> s_pendingDestroy = new List<KeyValuePair<Object, double>>();
        static readonly Dictionary<(Type, string, int), MethodInfo> s_messages = new Dictionary<(Type, string, int), MethodInfo>();
        static readonly object[] s_noArgs = new object[0];

        internal static void Register(GameObject go) => s_gameObjects.Add(go);

        internal static bool IsLive(GameObject go) =>
            !Object.IsNull(go) && go.activeInHierarchy && go.inScene;

        internal static IEnumerable<GameObject> SceneObjects() =>
            s_gameObjects.Where(go => !go.m_destroyed && go.inScene);

        // ---- Messages ----

        // The method Unity would call: the first declaration of that name found from the most derived class down.
        static MethodInfo FindMessage(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            if (s_messages.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == argCount);
                if (found != null) break;
            }
            s_messages[key] = found;
            return found;
        }

        internal static bool HasMessage(Object target, string name, int argCount = 0) =>
            FindMessage(target.GetType(), name, argCount) != null;

        // Calls the message if the script has it; an exception is logged and does not stop the caller.
        internal static void SendMessage(Object target, string name, params object[] args)
        {
            MethodInfo method = FindMessage(target.GetType(), name, args.Length);
            if (method == null) return;
            try
            {
                object result = method.Invoke(target, args.Length == 0 ? s_noArgs : args);
                if (result is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target);
            }
        }

        internal static void Guard(Object context, Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogException(e, context); }
        }

        internal static void Broadcast(string message, params object[] args)
        {
            foreach (Behaviour b in s_behaviours.ToArray())
                if (b is MonoBehaviour && b.m_enabledSent && !b.m_destroyed) SendMessage(b, message, args);
        }

        // ---- Life cycle ----

        internal static Component CreateComponent(Type type, GameObject go)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.m_gameObject = go;
            go.m_components.Add(component);
            if (component is Behaviour behaviour) s_behaviours.Add(behaviour);
            return component;
        }

        internal static RectTransform MakeRectTransform(GameObject go)
        {
            if (go.m_transform is RectTransform existing) return existing;
            Transform old = go.m_transform;
            var rect = new RectTransform { m_gameObject = go, m_localPosition = old.m_localPosition, m_localRotation = old.m_localRotation, m_localScale = old.m_localScale };
            rect.m_parent = old.m_parent;
            if (old.m_parent != null) old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = rect;
            foreach (Transform child in old.m_children)
            {
                child.m_parent = rect;
                rect.m_children.Add(child);
            }
            go.m_components[go.m_components.IndexOf(old)] = rect;
            go.m_transform = rect;
            old.m_destroyed = true;
            return rect;
        }

        // Awake (once, when the object is first active in the scene), then OnEnable if enabled.
        internal static void Activate(Behaviour b)
        {
            if (b.m_destroyed || !IsLive(b.m_gameObject)) return;
            if (!b.m_awoken)
            {
                b.m_awoken = true;
                b.EngineAwake();
                if (b.m_destroyed || !IsLive(b.m_gameObject)) return;
            }
            if (b.m_enabled && !b.m_enabledSent)
            {
                b.m_enabledSent = true;
                b.EngineEnable();
            }
        }

        internal static void Deactivate(Behaviour b)
        {
            if (!b.m_enabledSent) return;
            b.m_enabledSent = false;
            b.EngineDisable();
        }

        static List<GameObject> Subtree(GameObject root)
        {
            var list = new List<GameObject>();
            void Walk(Transform t)
            {
                list.Add(t.m_gameObject);
                foreach (Transform child in t.m_children.ToArray()) Walk(child);
            }
            Walk(root.m_transform);
            return list;
        }

        // After an activation or parent change under root: OnDisable (and coroutines stopped) where objects
        // are no longer live, then Awake/OnEnable where they now are.
        internal static void Refresh(GameObject root)
        {
            List<GameObject> nodes = Subtree(root);
            foreach (GameObject go in nodes)
            {
                if (IsLive(go)) continue;
                foreach (Component c in go.m_components.ToArray())
                {
                    if (!(c is Behaviour b)) continue;
                    Deactivate(b);
                    if (b is MonoBehaviour mb) StopAllCoroutines(mb);
                }
            }
            foreach (GameObject go in nodes)
            {
                if (!IsLive(go)) continue;
                foreach (Component c in go.m_components.ToArray())
                    if (c is Behaviour b) Activate(b);
            }
        }

        internal static void Destroy(Object obj, float t)
        {
            if (Object.IsNull(obj)) return;
            s_pendingDestroy.Add(new KeyValuePair<Object, double>(obj, Time.s_time + Math.Max(0f, t)));
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            switch (obj)
            {
                case GameObject go:
                    List<GameObject> nodes = Subtree(go);
                    var behaviours = nodes.SelectMany(n => n.m_components).OfType<Behaviour>().ToList();
                    foreach (Behaviour b in behaviours)
                    {
                        Deactivate(b);
                        if (b is MonoBehaviour mb) StopAllCoroutines(mb);
                    }
                    foreach (Behaviour b in behaviours)
                        if (b.m_awoken && !b.m_destroyed) b.EngineDestroy();
                    if (go.m_destroyed) return;
                    go.m_transform.Link(null);
                    foreach (GameObject n in nodes)
                    {
                        foreach (Component c in n.m_components) MarkDestroyed(c);
                        n.m_destroyed = true;
                    }
                    break;
                case Transform _:
                    Debug.LogError("Destroying the Transform component is not permitted; destroy the GameObject instead.");
                    break;
                case Component component:
                    if (component is Behaviour behaviour)
                    {
                        Deactivate(behaviour);
                        if (behaviour is MonoBehaviour mb) StopAllCoroutines(mb);
                        if (behaviour.m_awoken) behaviour.EngineDestroy();
                    }
                    component.m_gameObject?.m_components.Remove(component);
                    MarkDestroyed(component);
                    break;
                case ScriptableObject so:
                    SendMessage(so, "OnDisable");
                    SendMessage(so, "OnDestroy");
                    so.m_destroyed = true;
                    break;
                default:
                    obj.m_destroyed = true;
                    break;
            }
        }

        static void MarkDestroyed(Component c)
        {
            c.m_destroyed = true;
            if (c is MonoBehaviour mb) StopAllCoroutines(mb);
        }

        static void ProcessDestroys()
        {
            for (int pass = 0; pass < 100; pass++)
            {
                var due = new List<Object>();
                var keep = new List<KeyValuePair<Object, double>>();
                foreach (var p in s_pendingDestroy)
                    if (p.Value <= Time.s_time + 1e-9) due.Add(p.Key); else keep.Add(p);
                if (due.Count == 0) return;
                s_pendingDestroy.Clear();
                s_pendingDestroy.AddRange(keep);
                foreach (Object o in due) DestroyNow(o);
            }
        }

        // ---- Lookup ----

        internal static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();

        internal static IEnumerable<Object> FindObjectsOfType(Type type)
        {
            foreach (GameObject go in s_gameObjects.ToArray())
            {
                if (go.m_destroyed || !IsLive(go)) continue;
                foreach (Component c in go.m_components.ToArray())
                    if (!c.m_destroyed && type.IsInstanceOfType(c)) yield return c;
                if (type.IsInstanceOfType(go)) yield return go;
            }
        }

        // ---- The player loop ----

        internal static void RunFrame(float deltaTime)
        {
            Time.Advance(deltaTime);
            Networking.NetworkLoop.Update();

            // Start, for each enabled behaviour before its first Update (also those added by another Start).
            for (int pass = 0; pass < 10; pass++)
            {
                var pending = s_behaviours.Where(b => b is MonoBehaviour && !b.m_started && b.m_enabledSent && !b.m_destroyed).ToList();
                if (pending.Count == 0) break;
                foreach (Behaviour b in pending)
                {
                    if (b.m_started || !b.m_enabledSent || b.m_destroyed) continue;
                    b.m_started = true;
                    SendMessage(b, "Start");
                }
            }

            // Only Update and LateUpdate are sent each frame. There is no fixed-timestep step, so
            // FixedUpdate is never called, unlike in Unity.
            CallOnStarted("Update");
            ResumeCoroutines(false);
            foreach (Behaviour b in s_behaviours.ToArray())
                if (!(b is MonoBehaviour) && b.m_enabledSent && !b.m_destroyed) Guard(b, () => b.EngineTick(Time.deltaTime));
            CallOnStarted("LateUpdate");
            // Trigger checks run after LateUpdate here, while Unity runs its physics step and
            // sends trigger messages before Update.
            Physics.CheckTriggers();
            ResumeCoroutines(true);
            // Deferred destroys are carried out after the end-of-frame coroutines here. Unity
            // finishes them after the update loop, so they are done before WaitForEndOfFrame
            // coroutines resume.
            ProcessDestroys();

            s_behaviours.RemoveAll(b => b.m_destroyed);
            s_gameObjects.RemoveAll(go => go.m_destroyed);
        }

        static void CallOnStarted(string message)
        {
            foreach (Behaviour b in s_behaviours.ToArray())
                if (b is MonoBehaviour && b.m_started && b.m_enabledSent && !b.m_destroyed && HasMessage(b, message))
                    SendMessage(b, message);
        }

        // ---- Coroutines ----

        internal static void StartCoroutine(Coroutine c)
        {
            c.m_owner.m_coroutines.Add(c);
            s_coroutines.Add(c);
            Step(c);
        }

        internal static void StopCoroutine(Coroutine c)
        {
            if (c.m_done) return;
            c.m_done = true;
            c.m_owner.m_coroutines.Remove(c);
            s_coroutines.Remove(c);
        }

        static void StopAllCoroutines(MonoBehaviour mb)
        {
            foreach (Coroutine c in mb.m_coroutines.ToArray()) StopCoroutine(c);
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in s_coroutines.ToArray())
            {
                if (c.m_done) continue;
                bool ready;
                switch (c.m_wait)
                {
                    case Coroutine.WaitKind.EndOfFrame: ready = endOfFrame; break;
                    case Coroutine.WaitKind.NextFrame: ready = !endOfFrame && Time.frameCount > c.m_yieldFrame; break;
                    case Coroutine.WaitKind.Seconds: ready = !endOfFrame && Time.frameCount > c.m_yieldFrame && Time.s_time >= c.m_resumeAt - 1e-6; break;
                    default: ready = !endOfFrame && c.m_waitFor.m_done; break;
                }
                if (ready) Step(c);
            }
        }

        // Runs the coroutine to its next yield and records what it waits for.
        static void Step(Coroutine c)
        {
            while (!c.m_done)
            {
                IEnumerator top = c.m_stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e, c.m_owner);
                    StopCoroutine(c);
                    return;
                }
                if (c.m_done) return;
                if (!moved)
                {
                    c.m_stack.Pop();
                    if (c.m_stack.Count == 0) { StopCoroutine(c); return; }
                    continue;
                }
                object yielded = top.Current;
                c.m_yieldFrame = Time.frameCount;
                switch (yielded)
                {
                    case WaitForSeconds w:
                        c.m_wait = Coroutine.WaitKind.Seconds;
                        c.m_resumeAt = Time.s_time + w.m_Seconds;
                        return;
                    case WaitForEndOfFrame _:
                        c.m_wait = Coroutine.WaitKind.EndOfFrame;
                        return;
                    case Coroutine other:
                        if (other.m_done) continue;
                        c.m_wait = Coroutine.WaitKind.Coroutine;
                        c.m_waitFor = other;
                        return;
                    case IEnumerator nested:
                        c.m_stack.Push(nested);
                        continue;
                    default:
                        c.m_wait = Coroutine.WaitKind.NextFrame;
                        return;
                }
            }
        }

        // ---- Instantiate ----

        internal static void ResetIdentity(Object o)
        {
            o.m_instanceId = Object.NextId();
            o.m_destroyed = false;
        }

        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.m_gameObject;
            if (source != null) return InstantiateHierarchy(original, source, parent, worldPositionStays, position, rotation);

            Object copy;
            switch (original)
            {
                case Material material:
                    copy = new Material(material);
                    break;
                case ScriptableObject so:
                    var instance = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                    CopyFields(so, instance, so.GetType(), new Dictionary<Object, Object>(), 0);
                    InitSerializedDefaults(instance);
                    SendMessage(instance, "Awake");
                    SendMessage(instance, "OnEnable");
                    copy = instance;
                    break;
                default:
                    copy = original.CloneObject();
                    break;
            }
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static Object InstantiateHierarchy(Object original, GameObject source, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            var map = new Dictionary<Object, Object>();
            GameObject clone = CloneTree(source, map, null);
            foreach (var pair in map.ToArray())
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, c.GetType(), map, 0);
            foreach (Object made in map.Values)
                if (made is Component c && !(c is Transform)) InitSerializedDefaults(c);

            clone.m_name = source.m_name + "(Clone)";
            Transform t = clone.m_transform, s = source.m_transform;
            if (position.HasValue)
            {
                t.Reparent(parent, false);
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            else if (parent == null || worldPositionStays)
            {
                // The copy starts where the original is in the world.
                t.m_localPosition = s.position;
                t.m_localRotation = s.rotation;
                if (parent != null) t.m_localScale = s.lossyScale;
                t.Reparent(parent, true);
            }
            else t.Reparent(parent, false);

            Refresh(clone);
            return map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map, Transform parent)
        {
            var go = new GameObject(source.m_name, source.m_transform is RectTransform)
            {
                m_activeSelf = source.m_activeSelf,
                tag = source.tag,
                layer = source.layer,
            };
            Transform s = source.m_transform, t = go.m_transform;
            t.m_localPosition = s.m_localPosition;
            t.m_localRotation = s.m_localRotation;
            t.m_localScale = s.m_localScale;
            if (s is RectTransform sr && t is RectTransform tr)
            {
                tr.sizeDelta = sr.sizeDelta;
            }
            t.Link(parent);
            map[source] = go;
            map[s] = t;
            foreach (Component c in source.m_components)
                if (!(c is Transform) && !c.m_destroyed) map[c] = CreateComponent(c.GetType(), go);
            foreach (Transform child in s.m_children.ToArray())
                CloneTree(child.m_gameObject, map, t);
            return go;
        }

        // ---- Serialized fields, copied as Unity's serializer would ----

        const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        /// <summary>
        /// Nested serialized values stop being copied or defaulted at depth 7 here, while Unity's
        /// serializer stops at depth 10.
        /// </summary>
        const int MaxDepth = 7;

        static bool IsEngineType(Type t) => t.Assembly == typeof(Object).Assembly;

        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(InstanceFields))
                    if (IsSerialized(f)) yield return f;
        }

        // The engine's own types keep all their state except [NonSerialized] fields; a script keeps public fields
        // and [SerializeField] ones, of types Unity can serialize.
        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsNotSerialized || f.IsInitOnly || f.IsLiteral) return false;
            if (IsEngineType(f.DeclaringType)) return true;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) return false;
            return IsSerializableType(f.FieldType, true);
        }

        static bool IsSerializableType(Type t, bool allowCollection)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return allowCollection && t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), false);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return allowCollection && IsSerializableType(t.GetGenericArguments()[0], false);
            if (t.IsAbstract || t.IsInterface || t.IsGenericTypeDefinition || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.Namespace != null && (t.Namespace == "System" || t.Namespace.StartsWith("System.", StringComparison.Ordinal))) return false;
            return t.IsSerializable || (IsEngineType(t) && t.IsValueType);
        }

        static void CopyFields(object source, object target, Type type, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in SerializedFields(type))
                f.SetValue(target, CopyValue(f.GetValue(source), map, depth));
        }

        // References inside the copied hierarchy point at the copy; other engine objects are kept; collections
        // and [Serializable] values are copied deeply.
        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string) return value;
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value) copy.Add(CopyValue(item, map, depth + 1));
                return copy;
            }
            if (depth >= MaxDepth || !IsSerializableType(t, false)) return value;
            if (t.IsValueType && IsEngineType(t)) return value;
            object result = t.IsValueType ? RuntimeHelpers.GetObjectValue(value) : New(t);
            CopyFields(value, result, t, map, depth + 1);
            return result;
        }

        static object New(Type t) =>
            t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : FormatterServices.GetUninitializedObject(t);

        // Unity's serializer leaves no serialized script field null: strings become "", arrays and lists empty,
        // [Serializable] classes a new instance (when they have a parameterless constructor).
        internal static void InitSerializedDefaults(object target, int depth = 0)
        {
            if (depth >= MaxDepth) return;
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                if (IsEngineType(f.DeclaringType)) continue;
                Type type = f.FieldType;
                object value = f.GetValue(target);
                if (value == null)
                {
                    if (type == typeof(string)) value = "";
                    else if (type.IsArray) value = Array.CreateInstance(type.GetElementType(), 0);
                    else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(type);
                    else if (!type.IsValueType && !typeof(Object).IsAssignableFrom(type)
                             && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                        value = Activator.CreateInstance(type, true);
                    else continue;
                    f.SetValue(target, value);
                }
                if (!type.IsValueType && !type.IsArray && !(value is string) && !(value is Object) && !(value is IList) && !IsEngineType(type))
                    InitSerializedDefaults(value, depth + 1);
            }
        }

        // ---- Reset ----

        internal static void ResetScene()
        {
            foreach (GameObject go in s_gameObjects.ToArray())
                if (!go.m_destroyed && go.inScene && go.m_transform.m_parent == null) DestroyNow(go);
            s_pendingDestroy.Clear();
            foreach (Coroutine c in s_coroutines.ToArray())
                if (Object.IsNull(c.m_owner) || c.m_owner.m_gameObject.inScene) StopCoroutine(c);
            s_behaviours.RemoveAll(b => b.m_destroyed);
            s_gameObjects.RemoveAll(go => go.m_destroyed);
            Physics.s_contacts.Clear();
            Time.Reset();
            AudioListener.volume = 1f;
            Networking.NetworkLoop.Reset();
        }
    }
}
