// Stand-in for HighlightPlus: a saved set of highlight settings that an effect loads.
using UnityEngine;

namespace HighlightPlus
{
    [CreateAssetMenu(menuName = "Highlight Plus Profile", fileName = "Highlight Plus Profile", order = 100)]
    public class HighlightProfile : ScriptableObject
    {
        public float outlineWidth = 0.45f;
        public Color outlineColor = Color.black;
        public QualityLevel outlineQuality = QualityLevel.High;
        public Visibility outlineVisibility = Visibility.Normal;
        public bool outlineIndependent;
        public float overlay;
        public Color overlayColor = Color.yellow;
        public float overlayBlending = 1f;
        public SeeThroughMode seeThrough = SeeThroughMode.Never;
        public Color seeThroughTintColor = Color.red;

        /// <summary>
        /// Only these ten settings are copied here, while the HighlightPlus profile holds and loads
        /// many more, such as glow and target effects.
        /// </summary>
        public void Load(HighlightEffect effect)
        {
            effect.outlineWidth = outlineWidth;
            effect.outlineColor = outlineColor;
            effect.outlineQuality = outlineQuality;
            effect.outlineVisibility = outlineVisibility;
            effect.outlineIndependent = outlineIndependent;
            effect.overlay = overlay;
            effect.overlayColor = overlayColor;
            effect.overlayBlending = overlayBlending;
            effect.seeThrough = seeThrough;
            effect.seeThroughTintColor = seeThroughTintColor;
        }
    }
}
