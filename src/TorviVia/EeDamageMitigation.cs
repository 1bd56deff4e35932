/*
 * Registers a damage mitigation value for the host under a source id when created and, after base
 * disposal, removes that source's entry when disposed.
 */
namespace TorviVia
{
    public class EeDamageMitigation : EntityEffectBase
    {
        private string mSourceId;

        public EeDamageMitigation(EntityState hostState, string sourceId, float duration, float damageMitigation)
            : base(hostState, EntityEffectType.DamageMitigation, duration)
        {
            // Kept so Dispose removes exactly the entry added here.
            mSourceId = sourceId;
            hostState.AddDamageMitigation(sourceId, damageMitigation);
        }

        public override void Dispose()
        {
            base.Dispose();

            mHostState.RemoveDamageMitigation(mSourceId);
        }
    }
}
