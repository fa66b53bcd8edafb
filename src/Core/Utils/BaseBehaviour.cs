using UnityEngine;

namespace Core.Utils
{
    /// <summary>
    /// Common base of the game's behaviours: the Unity messages as overridable methods, so a
    /// subclass extends them and calls the base.
    /// </summary>
    public class BaseBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }

        protected virtual void OnEnable() { }

        protected virtual void Start() { }

        protected virtual void Update() { }

        protected virtual void OnDisable() { }

        protected virtual void OnDestroy() { }
    }
}
