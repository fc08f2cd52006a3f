/*
 * Base undo command state for the Animate domain: Apply and Revert do nothing, it never reports
 * itself as equivalent, it reports that it affects save state, and subclasses override only what
 * they need.
 */
namespace JalveVio.Bottango.UI
{
    public class AnimationCommandState : ICommandState
    {
        public virtual void Apply()
        {

        }

        public virtual CommandStateDomain GetDomain()
        {
            return CommandStateDomain.Animate;
        }

        public virtual string GetName()
        {
            return "Base animation command state";
        }

        public virtual bool IsEquivilent()
        {
            return false;
        }

        public virtual void Revert()
        {

        }

        public virtual bool EffectsSaveState()
        {
            return true;
        }
    }
}
