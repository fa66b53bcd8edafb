// Part of the stand-in for the Unity engine: GameObject, its components, activation and tags.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true;
        // Set on the root of a prefab that is not in the scene (EngineHost.CreatePrefab).
        internal bool m_isAsset;
        string m_tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }

        internal GameObject(string name, bool rectTransform)
        {
            m_name = name ?? "";
            m_transform = rectTransform ? new RectTransform() : new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            Engine.Register(this);
        }

        public Transform transform => m_transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is stored here, while Unity accepts only layers 0 to 31.
        /// </summary>
        public int layer { get; set; }

        public string tag
        {
            get => m_tag;
            // Any string is accepted here, and null or empty becomes Untagged, while Unity rejects
            // a tag that is not defined in the project's tag list.
            set => m_tag = string.IsNullOrEmpty(value) ? "Untagged" : value;
        }

        /// <summary>
        /// This is a plain string comparison, so an undefined tag just gives false, where Unity
        /// also logs an error.
        /// </summary>
        public bool CompareTag(string tag) => m_tag == tag;

        public bool activeSelf => m_activeSelf;

        // Active when it and all its parents are active.
        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_transform; t != null; t = t.m_parent)
                    if (!t.m_gameObject.m_activeSelf) return false;
                return true;
            }
        }

        // False for the objects of a prefab that is not in the scene.
        internal bool inScene => !m_transform.root.m_gameObject.m_isAsset;

        public void SetActive(bool value)
        {
            // A destroyed object is silently ignored here, where Unity throws a
            // MissingReferenceException.
            if (m_activeSelf == value || m_destroyed) return;
            m_activeSelf = value;
            Engine.Refresh(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
                throw new ArgumentException("AddComponent: " + componentType + " is not a component type that can be added.");
            if (componentType == typeof(RectTransform) || componentType == typeof(Transform))
                return componentType == typeof(RectTransform) ? Engine.MakeRectTransform(this) : m_transform;
            var component = Engine.CreateComponent(componentType, this);
            Engine.InitSerializedDefaults(component);
            if (component is Behaviour behaviour) Engine.Activate(behaviour);
            return component;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components)
                if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);

        // Depth first, this object first; only active objects unless includeInactive.
        internal Component GetComponentInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return null;
            Component own = GetComponent(type);
            if (own != null) return own;
            foreach (Transform child in m_transform.m_children)
            {
                Component found = child.m_gameObject.GetComponentInChildren(type, includeInactive);
                if (found != null) return found;
            }
            return null;
        }

        // On active objects only.
        public T[] GetComponentsInChildren<T>()
        {
            var result = new List<T>();
            CollectInChildren(this, typeof(T), result);
            return result.ToArray();
        }

        public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T), false);

        internal Component GetComponentInParent(Type type, bool includeInactive)
        {
            for (Transform t = m_transform; t != null; t = t.m_parent)
            {
                GameObject go = t.m_gameObject;
                if (!includeInactive && !go.activeInHierarchy) continue;
                Component found = go.GetComponent(type);
                if (found != null) return found;
            }
            return null;
        }

        static void CollectInChildren<T>(GameObject go, Type type, List<T> into)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.m_components)
                if (!c.m_destroyed && type.IsInstanceOfType(c)) into.Add((T)(object)c);
            foreach (Transform child in go.m_transform.m_children)
                CollectInChildren(child.m_gameObject, type, into);
        }
    }
}
