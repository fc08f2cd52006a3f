// Stand-in for HighlightPlus: the highlight effect holds its targets and settings and draws nothing.
using UnityEngine;

namespace HighlightPlus
{
    public enum QualityLevel
    {
        Fastest,
        High,
        Highest,
        Medium
    }

    public enum Visibility
    {
        Normal,
        AlwaysOnTop,
        OnlyWhenOccluded
    }

    public enum SeeThroughMode
    {
        WhenHighlighted,
        AlwaysWhenOccluded,
        Never
    }

    public class HighlightEffect : MonoBehaviour
    {
        public bool highlighted;
        public float outlineWidth = 0.45f;
        public Color outlineColor = Color.black;
        public int outlineDownsampling = 2;
        public bool outlineIndependent;
        public QualityLevel outlineQuality = QualityLevel.High;
        public Visibility outlineVisibility = Visibility.Normal;
        public float overlay;
        public Color overlayColor = Color.yellow;
        public float overlayBlending = 1f;
        public SeeThroughMode seeThrough = SeeThroughMode.Never;
        public Color seeThroughTintColor = Color.red;
        public HighlightProfile profile;

        public Transform target { get; private set; }
        public Renderer[] targetRenderers { get; private set; } = new Renderer[0];

        public void SetHighlighted(bool state)
        {
            highlighted = state;
        }

        public void SetTargets(Transform transform, Renderer[] renderers)
        {
            target = transform;
            targetRenderers = renderers ?? new Renderer[0];
        }

        public void ProfileLoad(HighlightProfile profile)
        {
            if (profile == null) return;
            this.profile = profile;
            profile.Load(this);
        }

        public void Refresh()
        {
            if (target == null) target = transform;
        }

        /// <summary>
        /// Empty in this stub, while Highlight Plus applies the current settings to the effect's
        /// materials here.
        /// </summary>
        public void UpdateMaterialProperties(bool disabling = false)
        {
        }
    }
}
