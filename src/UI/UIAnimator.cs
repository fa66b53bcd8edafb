using System;
using System.Collections;
using Core.Utils;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Plays the states of the Animator on the same object by name, and tells when a state has
    /// played. Without an Animator it still keeps the name and calls back.
    /// </summary>
    public class UIAnimator : BaseBehaviour
    {
        private string m_currentAnim;

        /// <summary>
        /// onComplete runs once the state has played its length, at the earliest on the next frame.
        /// </summary>
        public void PlayAnimation(string animName, Action onComplete = null)
        {
            m_currentAnim = animName;

            Animator animator = GetComponent<Animator>();
            if (animator != null)
                animator.Play(animName);

            if (onComplete != null)
                StartCoroutine(CallWhenPlayed(onComplete));
        }

        public void SetAnimatorSpeed(float speed)
        {
            Animator animator = GetComponent<Animator>();
            if (animator != null)
                animator.speed = speed;
        }

        public string GetCurrentAnim()
        {
            return m_currentAnim;
        }

        private IEnumerator CallWhenPlayed(Action onComplete)
        {
            // The Animator enters the state on the next frame.
            yield return null;

            Animator animator = GetComponent<Animator>();
            if (animator != null)
                yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);

            onComplete();
        }
    }
}
