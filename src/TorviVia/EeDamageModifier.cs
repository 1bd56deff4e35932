/*
 * Registers a damage multiplier for the host under a source id when created and, after base
 * disposal, removes that source's entry when disposed.
 */
namespace TorviVia
{
    public class EeDamageModifier : EntityEffectBase
    {
        private string mSourceId;

        public EeDamageModifier(EntityState hostState, string sourceId, float duration, float damageMultiplier)
            : base(hostState, EntityEffectType.DamageModifier, duration)
        {
            // Kept so Dispose removes exactly the entry added here.
            mSourceId = sourceId;
            hostState.AddDamageModifier(sourceId, damageMultiplier);
        }

        public override void Dispose()
        {
            base.Dispose();

            mHostState.RemoveDamageModifier(mSourceId);
        }
    }
}
