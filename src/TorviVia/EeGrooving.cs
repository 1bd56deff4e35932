/*
 * Applies a move speed multiplier and counts stacks: creation starts at one and each Refresh adds
 * one after the base refresh. TargetStacks is only stored here.
 */
namespace TorviVia
{
    public class EeGrooving : EntityEffectBase
    {
        public EeGrooving(EntityState hostState, float duration, float moveSpeedMultiplier, int targetStacks)
            : base(hostState, EntityEffectType.Grooving, duration)
        {
            NumStacks = 1;
            TargetStacks = targetStacks;

            mMoveSpeedMultiplier = moveSpeedMultiplier;
        }

        public int NumStacks { get; set; }
        public int TargetStacks { get; set; }

        public override void Refresh()
        {
            base.Refresh();

            NumStacks = NumStacks + 1;
        }
    }
}
