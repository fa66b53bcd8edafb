/*
 * Gives each subclass T one static instance, set either by the first Awake or by a scene search on
 * the first Instance read. Both paths run Init through Initialise, whose per-object flag stops a
 * second call. OnDestroy clears the static so a later object can register.
 */
using UnityEngine;

namespace Core.Utils
{
    /// <summary>
    /// One scene instance of T, reached through Instance. Init runs once, on Awake or on the first
    /// Instance call, whichever comes first.
    /// </summary>
    public abstract class MonoSingleton<T> : BaseBehaviour where T : MonoSingleton<T>
    {
        /// <summary>
        /// Each closed generic type has its own copy of this field, so every subclass gets a
        /// separate singleton.
        /// </summary>
        private static T s_instance;
        private bool m_initialised;

        public static T Instance
        {
            get
            {
                if (s_instance == null)
                {
                    // If no T is in the scene, Instance returns null and the search repeats on the
                    // next read.
                    s_instance = FindObjectOfType<T>();
                    if (s_instance != null)
                        s_instance.Initialise();
                }
                return s_instance;
            }
        }

        public static U GetTypedInstance<U>() where U : T
        {
            // Null when the instance is not a U.
            return Instance as U;
        }

        protected abstract void Init();

        private void Initialise()
        {
            if (!m_initialised)
            {
                m_initialised = true;
                Init();
            }
        }

        protected override void Awake()
        {
            base.Awake();
            if (s_instance == null)
                s_instance = (T)this;
            // A second T that wakes while another is registered is never initialised.
            if (s_instance == this)
                Initialise();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Only the registered object clears the static, so destroying a duplicate leaves the
            // singleton in place.
            if (s_instance == this)
                s_instance = null;
        }
    }
}
