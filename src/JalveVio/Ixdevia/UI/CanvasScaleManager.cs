using System;
using UnityEngine;

namespace JalveVio.Ixdevia.UI
{
    /// <summary>
    /// The user's UI scale, a multiplier on top of the screen-density scale that every
    /// CanvasScaleAdjuster applies. It is kept in the player preferences, and a change is announced
    /// to the adjusters through OnScaleAdjusted.
    /// </summary>
    public class CanvasScaleManager : MonoBehaviour
    {
        private const string PREFS_KEY = "UIScaleAdjustment";
        private const float MIN_SCALE = 0.5f;
        private const float MAX_SCALE = 2f;

        private static CanvasScaleManager _instance;
        /// <summary>
        /// Found lazily in the scene; stays null if the scene has none.
        /// </summary>
        public static CanvasScaleManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<CanvasScaleManager>();
                }
                return _instance;
            }
        }

        public event Action<float> OnScaleAdjusted;

        private float scaleAdjustment = 1f;

        private void Awake()
        {
            float? saved = PlayerPrefsHelper.GetSingleFloatForKey(PREFS_KEY);
            scaleAdjustment = saved.HasValue ? Mathf.Clamp(saved.Value, MIN_SCALE, MAX_SCALE) : 1f;
        }

        public float GetUIScaleAdjustmentFloat()
        {
            return scaleAdjustment;
        }

        /// <summary>
        /// The scale is held between 0.5 and 2; setting the current value again announces nothing.
        /// </summary>
        public void SetUIScaleAdjustment(float scale)
        {
            scale = Mathf.Clamp(scale, MIN_SCALE, MAX_SCALE);
            if (Mathf.Approximately(scale, scaleAdjustment))
            {
                return;
            }
            scaleAdjustment = scale;
            PlayerPrefsHelper.SetSingleFloatForKey(PREFS_KEY, scale);
            OnScaleAdjusted?.Invoke(scale);
        }
    }
}
