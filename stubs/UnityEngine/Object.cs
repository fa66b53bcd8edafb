// Part of the stand-in for the Unity engine: the base of engine objects, with destruction, instantiation and lookup.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static int s_nextInstanceId;

        [NonSerialized] internal int m_instanceId = NextId();

        internal static int NextId() => ++s_nextInstanceId;
        [NonSerialized] internal bool m_destroyed;
        [NonSerialized] internal string m_name = "";

        // A component shares the name of its GameObject, as in Unity.
        public string name
        {
            get => this is Component c && c.m_gameObject != null ? c.m_gameObject.m_name : m_name;
            set
            {
                if (this is Component c && c.m_gameObject != null) c.m_gameObject.m_name = value ?? "";
                else m_name = value ?? "";
            }
        }

        // A destroyed object reads as null, as Unity's objects do.
        internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other)
        {
            if (other is Object o) return this == o;
            return other == null && m_destroyed;
        }

        public override int GetHashCode() => m_instanceId;
        public override string ToString() => m_destroyed ? "null" : name + " (" + GetType().FullName + ")";

        // Takes effect at the end of the current frame (or after t seconds).
        public static void Destroy(Object obj, float t = 0f) => Engine.Destroy(obj, t);
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false) => Engine.DestroyNow(obj);

        public static Object Instantiate(Object original) =>
            Engine.Instantiate(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) =>
            Engine.Instantiate(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) =>
            Engine.Instantiate(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) =>
            Engine.Instantiate(original, null, true, position, rotation);

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Instantiate((Object)original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Instantiate((Object)original, position, rotation);

        // Scene objects only, on active GameObjects, first created first.
        public static Object FindObjectOfType(Type type) => Engine.FindObjectOfType(type);
        public static T FindObjectOfType<T>() where T : Object => (T)Engine.FindObjectOfType(typeof(T));
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.FindObjectsOfType(typeof(T)).Cast<T>().ToArray();

        // Used by Instantiate for objects that are not GameObjects, components, materials or ScriptableObjects.
        internal virtual Object CloneObject()
        {
            var copy = (Object)MemberwiseClone();
            Engine.ResetIdentity(copy);
            return copy;
        }
    }
}
