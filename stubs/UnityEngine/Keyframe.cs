// Stand-in for the Unity engine: Keyframe, one key of an AnimationCurve (time, value and Hermite tangents).
using System;
using Newtonsoft.Json;

namespace UnityEngine
{
    [Serializable]
    [JsonObject(MemberSerialization.Fields)]
    public struct Keyframe
    {
        [JsonProperty("time")] private float m_Time;
        [JsonProperty("value")] private float m_Value;
        [JsonProperty("inTangent")] private float m_InTangent;
        [JsonProperty("outTangent")] private float m_OutTangent;

        public float time { get => m_Time; set => m_Time = value; }
        public float value { get => m_Value; set => m_Value = value; }
        public float inTangent { get => m_InTangent; set => m_InTangent = value; }
        public float outTangent { get => m_OutTangent; set => m_OutTangent = value; }
    }
}
