// Stand-in for the Unity engine: a state machine driver. It holds its parameters (bool, int, float,
// triggers) and a current state playing its clip, whose normalized time runs from activation with
// Time.deltaTime (or Update) and speed; each frame, in the engine's animation step, the clip's curves
// set the fields they animate. With no controller graph here, states don't change on their own.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        private readonly Dictionary<int, int> ints = new Dictionary<int, int>();
        private readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        private readonly HashSet<int> triggers = new HashSet<int>();
        private float speedValue = 1f;
        [System.NonSerialized]
        private float normalizedTime;
        [System.NonSerialized]
        private float markTime = Time.time;

        public bool keepAnimatorStateOnDisable;

        /// <summary>The clip of the controller's state (the scene's controller asset); without one a pass takes a second.</summary>
        public AnimationClip clip;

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

        /// <summary>Jumps to a normalized time of the state (there is one state here); a negative time keeps the current one.</summary>
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            Sync();
            if (normalizedTime >= 0f && !float.IsNegativeInfinity(normalizedTime))
            {
                this.normalizedTime = normalizedTime;
            }
        }

        /// <summary>Advances the current state by deltaTime seconds times speed and applies the clip's curves there.</summary>
        public void Update(float deltaTime)
        {
            Sync();
            Advance(deltaTime);
            ApplyCurves();
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Sync();
            return new AnimatorStateInfo { normalizedTime = normalizedTime };
        }

        internal override void EngineActivate()
        {
            base.EngineActivate();
            if (enabled)
            {
                Run(true);
            }
        }

        internal override void EngineDeactivate(bool destroying)
        {
            base.EngineDeactivate(destroying);
            if (enabled)
            {
                Run(false);
            }
        }

        internal override void OnEnabledChanged(bool value)
        {
            base.OnEnabledChanged(value);
            Run(value);
        }

        private float Length
        {
            get { return clip != null ? clip.length : 1f; }
        }

        // Starts the state's time from now, or stops it (rewound unless the state is kept).
        private void Run(bool running)
        {
            EngineLoop.OnFrameUpdate -= ApplyCurves;
            if (running)
            {
                markTime = Time.time;
                EngineLoop.OnFrameUpdate += ApplyCurves;
                return;
            }
            Advance(Time.time - markTime);
            markTime = Time.time;
            if (!keepAnimatorStateOnDisable)
            {
                normalizedTime = 0f;
                triggers.Clear();
            }
        }

        // Sets each field the clip animates to its curve's value at the state's time, held at the
        // clip's end once it has played through.
        private void ApplyCurves()
        {
            if (clip == null)
            {
                return;
            }
            Sync();
            float time = Mathf.Clamp01(normalizedTime) * clip.length;
            foreach (AnimationClip.Binding binding in clip.curves)
            {
                Transform target = binding.relativePath.Length == 0 ? transform : transform.Find(binding.relativePath);
                Component component = target != null ? target.GetComponent(binding.type) : null;
                FieldInfo field = binding.type.GetField(binding.propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (component != null && field != null)
                {
                    field.SetValue(component, binding.curve.Evaluate(time));
                }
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
            if (seconds > 0f && Length > 0f)
            {
                normalizedTime += seconds * speedValue / Length;
            }
        }
    }
}
