using System;
using System.Reflection;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// A button or input field of the scene bound to a method of a component, as the Unity scene
    /// binds its onClick and onValueChanged: the command `click Type.Method [arg]` presses it. A
    /// button whose animator shows its "Disabled" state cannot be pressed.
    /// </summary>
    public class Binding : MonoBehaviour
    {
        public MonoBehaviour target;
        public string method;
        [NonSerialized] public Button button;
        public UIAnimator look;

        private string m_arg;
        private bool m_pressable = true;
        private string m_state;

        private void Awake()
        {
            button = GetComponent<Button>();
            button.onClick.AddListener(Invoke);
        }

        public string Name
        {
            get { return target.GetType().Name + "." + method; }
        }

        private bool Pressable
        {
            get { return look == null || look.GetCurrentAnim() != "Disabled"; }
        }

        private void Update()
        {
            if (Pressable != m_pressable)
                Game.Print("button", gameObject.name + (Pressable ? " enabled" : " disabled"));
            m_pressable = Pressable;
            Animator animator = GetComponent<Binding>() == this ? GetComponentInParent<Animator>() : null;
            string state = animator == null ? null : EngineHost.GetAnimatorState(animator);
            if (state != m_state && state != null)
                Game.Print("button", animator.name + ": " + state);
            m_state = state;
        }

        public bool Press(string arg)
        {
            if (!Pressable)
                return false;
            m_arg = arg;
            return EngineHost.Click(button);
        }

        public bool TakesArgument
        {
            get { return Method.GetParameters().Length > 0; }
        }

        private MethodInfo Method
        {
            get { return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic); }
        }

        private void Invoke()
        {
            ParameterInfo[] parameters = Method.GetParameters();
            Method.Invoke(target, parameters.Length == 0 ? new object[0] : new[] { Convert.ChangeType(m_arg, parameters[0].ParameterType) });
        }
    }

    /// <summary>
    /// Tells what the player sees when its object shows: a screen, a popup or a message.
    /// </summary>
    public class Shown : MonoBehaviour
    {
        public string kind;

        private void OnEnable()
        {
            Text text = GetComponent<Text>();
            Image image = GetComponent<Image>();
            string shows = text != null ? text.text : image != null && image.sprite != null ? image.sprite.name : "";
            Game.Print(kind, gameObject.name.Replace("(Clone)", "") + (shows != "" ? ": " + shows : ""));
        }
    }
}
