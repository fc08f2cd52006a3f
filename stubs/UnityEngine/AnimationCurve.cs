// Stand-in for the Unity engine: AnimationCurve, keys evaluated by cubic Hermite interpolation with their tangents.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// Evaluate wraps out-of-range times by the pre- or post-wrap mode, then Hermite-interpolates
    /// the pair of keys around the time.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.Fields)]
    public class AnimationCurve
    {
        [JsonProperty("keys")] private List<Keyframe> m_Keys = new List<Keyframe>();
        [JsonProperty("preWrapMode")] private WrapMode m_PreWrapMode = WrapMode.Clamp;
        [JsonProperty("postWrapMode")] private WrapMode m_PostWrapMode = WrapMode.Clamp;

        public AnimationCurve()
        {
        }

        /// <summary>A straight line from (timeStart, valueStart) to (timeEnd, valueEnd), held beyond its ends.</summary>
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            // When timeStart equals timeEnd this still makes two keys, with a tangent taken from a
            // division by zero, unlike Unity, which returns a curve with a single key.
            float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            AnimationCurve curve = new AnimationCurve();
            curve.m_Keys.Add(new Keyframe { time = timeStart, value = valueStart, inTangent = tangent, outTangent = tangent });
            curve.m_Keys.Add(new Keyframe { time = timeEnd, value = valueEnd, inTangent = tangent, outTangent = tangent });
            return curve;
        }

        public float Evaluate(float time)
        {
            int count = m_Keys.Count;
            if (count == 0) return 0f;
            if (count == 1) return m_Keys[0].value;
            float start = m_Keys[0].time, end = m_Keys[count - 1].time;
            float span = end - start;
            if (time < start) time = Wrap(time, start, span, m_PreWrapMode);
            else if (time > end) time = Wrap(time, start, span, m_PostWrapMode);
            if (time <= start) return m_Keys[0].value;
            if (time >= end) return m_Keys[count - 1].value;
            int i = 1;
            while (m_Keys[i].time < time) i++;
            return Hermite(m_Keys[i - 1], m_Keys[i], time);
        }

        private static float Wrap(float time, float start, float span, WrapMode mode)
        {
            if (span <= 0f) return start;
            switch (mode)
            {
                case WrapMode.Loop: return start + Mathf.Repeat(time - start, span);
                case WrapMode.PingPong: return start + Mathf.PingPong(time - start, span);
                default: return Mathf.Clamp(time, start, start + span);
            }
        }

        private static float Hermite(Keyframe k0, Keyframe k1, float time)
        {
            float dt = k1.time - k0.time;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
            float s = (time - k0.time) / dt;
            float s2 = s * s, s3 = s2 * s;
            float h00 = 2f * s3 - 3f * s2 + 1f;
            float h10 = s3 - 2f * s2 + s;
            float h01 = -2f * s3 + 3f * s2;
            float h11 = s3 - s2;
            return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
        }
    }
}
