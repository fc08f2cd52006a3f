/*
 * Abstract track base that adds nothing beyond BotAnimationTrack's parameterless constructor.
 */
using CalveVan;
using UnityEngine;

namespace JalveVio.Bottango.Articulation
{
    public abstract class CurvedAnimationTrack : BotAnimationTrack
    {
        protected CurvedAnimationTrack() : base() { }
    }
}
