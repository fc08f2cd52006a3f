/*
 * Procedural animation with a sequence type, an enabled flag, a position setter and start caching.
 */
namespace Ixdevia.Builder
{
    public interface IBuilderProceduralAnimation
    {
        ProceduralBuilderAnimationSequencer.SequenceType SequenceType { get; }

        bool Enabled { get; set; }

        void SetPosition(float position);
        void CacheStart();
    }
}
