// Part of the stand-in for the Unity engine: Component, Behaviour, MonoBehaviour, ScriptableObject, coroutines and the script attributes.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject m_gameObject;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject?.m_transform;

        public string tag
        {
            get => m_gameObject.tag;
            set => m_gameObject.tag = value;
        }


        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentInChildren<T>(includeInactive);
        /// <summary>
        /// This stub has no includeInactive overload, unlike Unity's, so inactive children can
        /// never be returned through this call.
        /// </summary>
        public T[] GetComponentsInChildren<T>() => m_gameObject.GetComponentsInChildren<T>();
        public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>();
    }

    // A component that can be enabled; the engine keeps track of the messages it has been sent.
    public class Behaviour : Component
    {
        internal bool m_enabled = true;
        [NonSerialized] internal bool m_awoken;
        [NonSerialized] internal bool m_enabledSent;
        [NonSerialized] internal bool m_started;

        public bool enabled
        {
            get => m_enabled;
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (value) Engine.Activate(this);
                else Engine.Deactivate(this);
            }
        }

        public bool isActiveAndEnabled => m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy;

        // What the engine does at each step of a component's life; scripts receive them as messages.
        internal virtual void EngineAwake() { }
        internal virtual void EngineEnable() { }
        internal virtual void EngineDisable() { }
        internal virtual void EngineDestroy() { }
        internal virtual void EngineTick(float deltaTime) { }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal readonly List<Coroutine> m_coroutines = new List<Coroutine>();

        internal override void EngineAwake() => Engine.SendMessage(this, "Awake");
        internal override void EngineEnable() => Engine.SendMessage(this, "OnEnable");
        internal override void EngineDisable() => Engine.SendMessage(this, "OnDisable");
        internal override void EngineDestroy() => Engine.SendMessage(this, "OnDestroy");

        // Runs the routine at once up to its first yield; refused on an object that is inactive or not in the scene.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: routine is null");
                return null;
            }
            if (m_destroyed || !Engine.IsLive(m_gameObject))
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            Engine.StartCoroutine(coroutine);
            return coroutine;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in m_coroutines.ToArray())
                if (ReferenceEquals(c.m_routine, routine)) Engine.StopCoroutine(c);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.m_owner == this) Engine.StopCoroutine(routine);
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in m_coroutines.ToArray()) Engine.StopCoroutine(c);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            instance.name = "";
            Engine.InitSerializedDefaults(instance);
            Engine.SendMessage(instance, "Awake");
            Engine.SendMessage(instance, "OnEnable");
            return instance;
        }
    }

    public class YieldInstruction { }

    // The handle of a running coroutine; a coroutine that yields one waits until it ends.
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_routine;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done;
        internal WaitKind m_wait;
        internal int m_yieldFrame;
        internal double m_resumeAt;
        internal Coroutine m_waitFor;

        internal enum WaitKind { NextFrame, Seconds, EndOfFrame, Coroutine }

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_routine = routine;
            m_stack.Push(routine);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class SpaceAttribute : Attribute
    {
        public readonly float height;
        public SpaceAttribute() { height = 8f; }
        public SpaceAttribute(float height) { this.height = height; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        /// <summary>
        /// Only menuName is kept in this stub; Unity's attribute also has fileName and order.
        /// </summary>
        public string menuName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }
}
