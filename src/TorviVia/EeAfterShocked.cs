namespace TorviVia
{
    /// <summary>
    /// Represents the entity effect where shocked components are applied to a entity
    /// </summary>
    public class EeAfterShocked : EeRampingMoveSpeed
    {
        /// <summary>
        /// The ramp end value is 1.0, with the given multiplier as the starting move speed
        /// multiplier.
        /// </summary>
        public EeAfterShocked(EntityState hostState, float duration, float moveSpeedMuliplier)
            : base(hostState, duration, moveSpeedMuliplier, 1.0f)
        {
            mType = EntityEffectType.AfterShocked;

            mMoveSpeedMultiplier = moveSpeedMuliplier;
        }
    }
}
