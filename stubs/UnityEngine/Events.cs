// Part of the stand-in for the Unity engine: UnityAction and UnityEvent (UnityEngine.Events).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // Listeners added at run time; like Unity's, they are not copied when the object is instantiated.
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] internal readonly List<Delegate> m_listeners = new List<Delegate>();

        internal void Add(Delegate call) { if (call != null) m_listeners.Add(call); }
        internal void Remove(Delegate call) => m_listeners.Remove(call);
        internal Delegate[] Listeners => m_listeners.ToArray();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);

        public void Invoke()
        {
            foreach (Delegate d in Listeners) ((UnityAction)d)();
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in Listeners) ((UnityAction<T0>)d)(arg0);
        }
    }
}
