/*
 * Makes the host dance and blocks its attacking and movement for the duration; Dispose switches
 * dancing off before base disposal.
 */
namespace TorviVia
{
    public class EeEndanced : EntityEffectBase
    {
        public EeEndanced(EntityState hostState, float duration)
            : base(hostState, EntityEffectType.Endanced, duration)
        {
            mHostState.AnimationState.IsDancing = true;

            mPreventsAttacking = true;
            mPreventsMovement = true;
        }

        public override void Dispose()
        {
            mHostState.AnimationState.IsDancing = false;

            base.Dispose();
        }
    }
}
