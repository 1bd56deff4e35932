/*
 * Stuns the host while it stares at a distraction target, then lets it head for that target. It
 * has no fixed duration; the constructor blocks attacking and movement, sets a move speed
 * multiplier, turns the host toward the target and shows an exclamation speech bubble. Once the
 * base timer passes the stun duration, Update ends the effect if the distraction target is gone,
 * dead or no longer the host's target; otherwise it lifts both blocks once and switches the bubble
 * icon to one chosen from the target's kind. Dispose hides and destroys the bubble.
 */
using UnityEngine;

namespace TorviVia
{
    public class EeDistracted : EntityEffectBase
    {
        /// <summary>
        /// Nulled in Dispose so a repeated Dispose does not hide it twice.
        /// </summary>
        SpeechBubbleVFX speechBubble;

        EntityBase mDistractionTarget;

        float mStunDuration;

        /// <summary>
        /// distractionTarget is dereferenced here to set facing, so it must be non-null at
        /// construction.
        /// </summary>
        public EeDistracted(EntityState hostState, EntityBase distractionTarget, float stunDuration, float speedMultiplier = 1.0f)
            : base(hostState, EntityEffectType.Distracted, -1.0f)
        {
            mDistractionTarget = distractionTarget;

            mStunDuration = stunDuration;

            mPreventsAttacking = true;
            mPreventsMovement = true;
            mMoveSpeedMultiplier = speedMultiplier;

            // Face the distraction target
            hostState.AnimationState.SetFacingDirectionByGridPositions( hostState.CenterCell, distractionTarget.EntityState.CenterCell );

            speechBubble = World.GetInstance().VFX.CreateSpeechBubble(hostState.Parent, SpeechBubbleVFX.SpeechBubbleIconType.EXCLAMATION);
            speechBubble.Show();
        }

        public override bool Update(float deltaTime)
        {
            bool isActive = base.Update(deltaTime);

            if (isActive)
            {
                // Strictly greater: with a stun of 2, nothing changes until the timer exceeds 2.
                if (mTimer > mStunDuration)
                {
                    // Targets are matched by ID, so a different reference to the same entity still
                    // counts as the host's target.
                    if (mDistractionTarget == null || mHostState.TargetEntity == null || mDistractionTarget.ID != mHostState.TargetEntity.ID
                         || !mDistractionTarget.EntityState.IsAlive)
                    {
                        isActive = false;
                    }
                    else
                    {
                        // mPreventsAttacking acts as a one-shot flag: blocks are lifted and the
                        // icon switched only on the first qualifying frame.
                        if (mPreventsAttacking)
                        {
                            mPreventsAttacking = false;
                            mPreventsMovement = false;

                            if( speechBubble != null )
                                speechBubble.AnimateSwitchIcon(GetIconTypeForDistractionTarget());
                        }
                    }
                }
            }

            return isActive;
        }

        private SpeechBubbleVFX.SpeechBubbleIconType GetIconTypeForDistractionTarget()
        {
            // Armed targets get the armed icon whatever their definition name.
            if (mDistractionTarget.IsOfType(EntityType.Armed))
            {
                return SpeechBubbleVFX.SpeechBubbleIconType.ARMED;
            }
            // Known definition names map to icons, three of them to the cow; any other name keeps
            // the exclamation.
            switch(mDistractionTarget.EntityDefinition.Name)
            {
                case "Diner":
                    return SpeechBubbleVFX.SpeechBubbleIconType.EGGS;
                case "Grill":
                    return SpeechBubbleVFX.SpeechBubbleIconType.BURGER;
                case "Donut":
                    return SpeechBubbleVFX.SpeechBubbleIconType.DONUT;
                case "Butcher":
                    return SpeechBubbleVFX.SpeechBubbleIconType.STEAK;
                case "ZombieAttractorMobile":
                    return SpeechBubbleVFX.SpeechBubbleIconType.ICE_CREAM;
                case "ZombieAttractorStationary":
                    return SpeechBubbleVFX.SpeechBubbleIconType.COW;
                case "CowTrap":
                    return SpeechBubbleVFX.SpeechBubbleIconType.COW;
                case "CowTemp":
                    return SpeechBubbleVFX.SpeechBubbleIconType.COW;
                default:
                    return SpeechBubbleVFX.SpeechBubbleIconType.EXCLAMATION;

            }
        }

        public override void Dispose()
        {
            if (speechBubble != null)
            {
                speechBubble.HideThenDestroy();
                speechBubble = null;
            }

            base.Dispose();
        }
    }
}
