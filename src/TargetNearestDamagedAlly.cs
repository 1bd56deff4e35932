/*
 * Picks a healing or support target for an entity: the nearest damaged teammate, or the nearest
 * undamaged one if none is hurt, or an attraction target if no teammate qualifies. Each Update
 * that passes ShouldUpdateTarget runs GetNearestDamagedAlly. That method scans every team roster
 * the entity belongs to, passing the same running best distances and candidates by ref into
 * UpdateClosestAlly. The best candidates therefore carry over from one roster to the next, and the
 * overall winner is written to the entity's TargetEntity and CurrentTargetCell.
 */
using UnityEngine;

public class TargetNearestDamagedAlly : TargetBase
{
    public TargetNearestDamagedAlly() : base()
    {
    }

    public override void Enter(EntityBase entity, float deltatime)
    {
        base.Enter(entity, deltatime);
    }

    public override void Update(EntityBase entity, float deltatime)
    {
        // TargetEntity is overwritten even when the search returns null, which clears any previous
        // target; the target cell is only recomputed when a target exists.
        if (ShouldUpdateTarget(entity))
        {
            EntityState entityState = entity.EntityState;
            EntityBase nearestDamagedAlly = GetNearestDamagedAlly(entity);
            if (null == nearestDamagedAlly)
            {
                // This fallback runs only when no teammate passed the filters; it searches
                // everywhere with no range limit (-1) and zero minimum range, using
                // IsValidHumanTarget as the filter.
                nearestDamagedAlly = FindAttractionTarget(entity,entityState, IsValidHumanTarget,-1f,TargetBase.TargetArea.Everywhere,0f);
            }
            entityState.TargetEntity = nearestDamagedAlly;

            if(nearestDamagedAlly != null)
            {
                entityState.CurrentTargetCell = nearestDamagedAlly.GetTargetCell(entity);
            }
        }
    }



    /// <summary>
    /// The damaged and undamaged bests are tracked separately across all rosters, so a damaged
    /// teammate found in a later roster still beats an undamaged one found earlier.
    /// </summary>
    private EntityBase GetNearestDamagedAlly(EntityBase fromEntity)
    {
        EntityState entityState = fromEntity.EntityState;

        UnitBase targetEntityDamaged = null;
        UnitBase targetEntityUndamaged = null;
        Vector2 centerCell = entityState.CenterCell;
        float shortestDamagedDistanceSquared = float.MaxValue;
        float shortestUndamagedDistanceSquared = float.MaxValue;
        float minRangeSquared = fromEntity.EntityState.MinRangeSquared;

        // Team is tested as a bit mask, so an entity whose Team shares bits with several rosters
        // has each of them scanned; the ID check skips the entity itself.
        if ((fromEntity.Team & AttackerTroops.Team) != 0)
        {
            foreach (UnitBase patron in AttackerTroops.Units)
            {
                if(patron.ID != fromEntity.ID)
                {
                    UpdateClosestAlly(fromEntity, patron, centerCell, minRangeSquared, ref shortestDamagedDistanceSquared, ref shortestUndamagedDistanceSquared, ref targetEntityDamaged,ref targetEntityUndamaged);
                }
            }
        }

        if ((fromEntity.Team & DefenderTroops.Team) != 0)
        {
            foreach (UnitBase archer in DefenderTroops.Units)
            {
                if(archer.ID != fromEntity.ID)
                {
                    UpdateClosestAlly(fromEntity, archer, centerCell, minRangeSquared, ref shortestDamagedDistanceSquared, ref shortestUndamagedDistanceSquared, ref targetEntityDamaged,ref targetEntityUndamaged);
                }
            }
        }

        if ((fromEntity.Team & Townsfolk.Team) != 0)
        {
            foreach (UnitBase townsfolk in Townsfolk.Units)
            {
                if(townsfolk.ID != fromEntity.ID)
                {
                    UpdateClosestAlly(fromEntity, townsfolk, centerCell, minRangeSquared, ref shortestDamagedDistanceSquared, ref shortestUndamagedDistanceSquared, ref targetEntityDamaged,ref targetEntityUndamaged);
                }
            }
        }

        if((fromEntity.Team & Horde.Team) != 0) // Handle Enemy Zomies that shouldBeAttackingAnAlly
        {
            foreach (UnitBase enemy in Horde.Units)
            {
                // Horde members count as candidates only while enraged, in addition to the ID
                // check.
                if(enemy.ID != fromEntity.ID && enemy.EntityState.Enraged)
                {
                    UpdateClosestAlly(fromEntity, enemy, centerCell, minRangeSquared, ref shortestDamagedDistanceSquared, ref shortestUndamagedDistanceSquared, ref targetEntityDamaged,ref targetEntityUndamaged);
                }
            }
        }

        // Example: an undamaged teammate at squared distance 4 and a damaged one at 25 gives the
        // damaged one; the undamaged one is returned only when nobody qualifying is hurt.
        if(targetEntityDamaged != null)
        {
            return targetEntityDamaged;
        }
        else
        {
            return targetEntityUndamaged;
        }
    }



    private void UpdateClosestAlly(EntityBase entity, UnitBase candidate, Vector2 centerCell, float minRangeSquared, ref float shortestDamagedDistanceSquared, ref float shortestUndamagedDistanceSquared, ref UnitBase damagedTarget, ref UnitBase undamagedTarget)
    {
        EntityState candidateState = candidate.EntityState;
        // Dead candidates and those CanTargetEntity rejects are ignored before any distance is
        // measured.
        if (candidateState.IsAlive && CanTargetEntity(entity, candidate))
        {
            // Damaged means current health below TotalMaxHealth, so a unit at exactly full health
            // counts as undamaged.
            bool isDamaged = candidateState.CurrentHealth < candidate.EntityState.TotalMaxHealth;
            if(isDamaged || damagedTarget == null) // if its undamaged and we already have a damaged candidate, we can skip
            {
                Vector2 candidateResult = candidate.EntityState.CurrentCell;
                Vector2 candidateDistance = candidateResult - centerCell;
                float candidateShortestDistanceSquared = candidateDistance.sqrMagnitude;
                if(isDamaged)
                {
                    // The lower bound is strict: with MinRangeSquared 0, a candidate on the same
                    // cell (squared distance 0) is rejected, and so is one at exactly the minimum
                    // range.
                    if (candidateShortestDistanceSquared < shortestDamagedDistanceSquared && candidateShortestDistanceSquared > minRangeSquared)
                    {
                        shortestDamagedDistanceSquared = candidateShortestDistanceSquared;
                        damagedTarget = candidate;
                    }
                }
                else
                {
                    if (candidateShortestDistanceSquared < shortestUndamagedDistanceSquared && candidateShortestDistanceSquared > minRangeSquared)
                    {
                        shortestUndamagedDistanceSquared = candidateShortestDistanceSquared;
                        undamagedTarget = candidate;
                    }
                }
            }
        }

    }


}
