// Stand-in for the Unity engine: a state machine driver. It holds its parameters (bool, int, float,
// triggers) and a current state whose normalized time runs with Time.deltaTime (or Update) and speed;
// with no controller graph here, states don't change on their own and nothing is posed.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        private readonly Dictionary<int, int> ints = new Dictionary<int, int>();
        private readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        private readonly HashSet<int> triggers = new HashSet<int>();
        private float speedValue = 1f;
        private int stateHash;
        private float normalizedTime;
        private float markTime = Time.time;

        public bool keepAnimatorStateOnDisable;

        /// <summary>Seconds one pass of the current state takes.</summary>
        public float stateLength = 1f;

        public float speed
        {
            get { return speedValue; }
            set
            {
                Sync();
                speedValue = value;
            }
        }

        public static int StringToHash(string name)
        {
            unchecked
            {
                int hash = (int)2166136261;
                foreach (char c in name)
                {
                    hash = (hash ^ c) * 16777619;
                }
                return hash;
            }
        }

        public void SetBool(string name, bool value)
        {
            bools[StringToHash(name)] = value;
        }

        public void SetInteger(string name, int value)
        {
            ints[StringToHash(name)] = value;
        }

        public void SetFloat(string name, float value)
        {
            floats[StringToHash(name)] = value;
        }

        public void SetTrigger(string name)
        {
            triggers.Add(StringToHash(name));
        }

        /// <summary>Jumps to a state (by hash) at a normalized time; a negative time keeps the current one.</summary>
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            Sync();
            stateHash = stateNameHash;
            if (normalizedTime >= 0f && !float.IsNegativeInfinity(normalizedTime))
            {
                this.normalizedTime = normalizedTime;
            }
        }

        /// <summary>Advances the current state by deltaTime seconds times speed.</summary>
        public void Update(float deltaTime)
        {
            Sync();
            Advance(deltaTime);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Sync();
            return new AnimatorStateInfo { normalizedTime = normalizedTime, length = stateLength, speed = speedValue, fullPathHash = stateHash };
        }

        internal override void OnEnabledChanged(bool value)
        {
            base.OnEnabledChanged(value);
            Sync();
            if (!value && !keepAnimatorStateOnDisable)
            {
                normalizedTime = 0f;
                triggers.Clear();
            }
        }

        // Catches up with the game time that passed while enabled and active.
        private void Sync()
        {
            float now = Time.time;
            if (isActiveAndEnabled)
            {
                Advance(now - markTime);
            }
            markTime = now;
        }

        private void Advance(float seconds)
        {
            if (seconds > 0f && stateLength > 0f)
            {
                normalizedTime += seconds * speedValue / stateLength;
            }
        }
    }
}
