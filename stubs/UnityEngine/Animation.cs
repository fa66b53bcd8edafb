// Part of the stand-in for the Unity engine: Animator (states with host-given lengths), AnimationCurve and Keyframe.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal string m_name;

        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
    }

    // No controller is evaluated: Play switches to a named state whose time runs with the frames. A state lasts
    // the length the host gave it (EngineHost.SetAnimationLength), or else ends on the next frame.
    public sealed class Animator : Behaviour
    {
        internal static readonly Dictionary<string, float> s_lengths = new Dictionary<string, float>();

        [NonSerialized] internal string m_state;
        [NonSerialized] float m_normalizedTime;
        [NonSerialized] int m_playFrame;

        public float speed { get; set; } = 1f;

        static float LengthOf(string state) => state != null && s_lengths.TryGetValue(state, out float l) ? l : 0f;

        // A negative normalizedTime (the default) keeps the current time when the state is already playing.
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            if (normalizedTime >= 0f) m_normalizedTime = normalizedTime;
            else if (m_state != stateName) m_normalizedTime = 0f;
            m_state = stateName;
            m_playFrame = Time.frameCount;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo
        {
            m_name = m_state,
            normalizedTime = m_normalizedTime,
            length = LengthOf(m_state),
        };

        internal override void EngineTick(float deltaTime)
        {
            // A state played during this frame starts to run on the next.
            if (m_state == null || speed == 0f || deltaTime <= 0f || Time.frameCount <= m_playFrame) return;
            float length = LengthOf(m_state);
            m_normalizedTime = length > 0f ? m_normalizedTime + deltaTime * speed / length : Math.Max(1f, m_normalizedTime + deltaTime * speed);
        }
    }

    public struct Keyframe
    {
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }

        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }
    }

    // Evaluated with Hermite segments between keys, clamped before the first key and after the last.
    [Serializable]
    public class AnimationCurve
    {
        Keyframe[] m_keys;

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public AnimationCurve() : this(new Keyframe[0]) { }

        public Keyframe[] keys
        {
            get => (Keyframe[])m_keys.Clone();
            set
            {
                m_keys = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                Array.Sort(m_keys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public int length => m_keys.Length;
        public float Evaluate(float time)
        {
            if (m_keys.Length == 0) return 0f;
            if (time <= m_keys[0].time) return m_keys[0].value;
            Keyframe last = m_keys[m_keys.Length - 1];
            if (time >= last.time) return last.value;
            int i = 1;
            while (m_keys[i].time < time) i++;
            Keyframe a = m_keys[i - 1], b = m_keys[i];
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * a.outTangent * dt
                 + (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * b.inTangent * dt;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float tangent = timeEnd == timeStart ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
    }
}
