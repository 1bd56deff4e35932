/*
 * Moves a builder to the building its home is targeting and animates the work. While the builder
 * is outside that building's footprint, expanded by kBuildDistance, it walks to the target's
 * current cell. Inside the footprint it flags IsWorking; once at its destination it faces the
 * target and counts NeedTimer down. When the timer expires, the builder picks a random spot along
 * the target's lower edge and waits 1.5 to 4 seconds again. With no target, the builder heads to
 * the home's entrance and its animation flags are cleared; Exit clears them too. Update requires a
 * non-null Home.
 */
using UnityEngine;

public class DestinationBuild : DestinationBase
{
    #region Data Members
    const float kBuildAnimTimeMin = 1.5f;
    const float kBuildAnimTimeMax = 4.0f;
    /// <summary>
    /// Margin added around the target's footprint, both for the bounds check and for picking new
    /// spots.
    /// </summary>
    const float kBuildDistance = 1.0f;
    /// <summary>
    /// Minimum horizontal change between one build spot and the next.
    /// </summary>
    const float kMinMoveDistance = 1.0f;
    #endregion

    #region Methods
    public override void Update(EntityBase entity, float deltatime)
    {
        EntityBase home = entity.EntityState.Home;
        if (home.EntityState.TargetEntity != null)
        {
            EntityBase targetEntity = home.EntityState.TargetEntity;
            EntityDefinition targetDef = targetEntity.EntityDefinition;
            
            if (entity.EntityState.IsWithinBounds(targetEntity.EntityState.CenterCell, targetDef.Width, targetDef.Height, kBuildDistance) == false)
            {
                // The destination is only reassigned when it differs from the target's cell.
                if (entity.EntityState.CurrentDestinationCell != home.EntityState.TargetEntity.EntityState.CurrentCell)
                {
                    entity.EntityState.CurrentDestinationCell = home.EntityState.TargetEntity.EntityState.CurrentCell;
                }
                entity.EntityState.AnimationState.IsWorking = false;
            }
            else
            {
                // CollisionWorker reads IsWorking to let grass stay passable during work.
                entity.EntityState.AnimationState.IsWorking = true;
                UpdateBuildAnimation(entity, targetEntity, deltatime);
            }
        }
        else
        {
            entity.EntityState.CurrentDestinationCell = home.GetEntranceCell(entity);
            ClearBuildAnimation(entity);
        }
    }
    
    public override void Exit(EntityBase entity, float deltatime)
    {
        base.Exit(entity, deltatime);
        ClearBuildAnimation(entity);
    }
    #endregion
    
    #region Helpers
    void ClearBuildAnimation(EntityBase entity)
    {
        entity.EntityState.AnimationState.IsInteracting = false;
        entity.EntityState.AnimationState.IsWorking = false;
        entity.EntityState.NeedTimer = 0f;
    }
    
    void UpdateBuildAnimation(EntityBase entity, EntityBase buildTarget, float deltaTime)
    {
        // The timer only runs while the builder is at its destination. After ClearBuildAnimation
        // has set NeedTimer to 0, the first tick at the destination expires at once and picks a
        // new spot.
        if (entity.EntityState.AtDestination())
        {
            if (!entity.EntityState.AnimationState.IsInteracting)
            {
                entity.EntityState.AnimationState.IsInteracting = true;
                entity.EntityState.AnimationState.SetFacingDirectionByGridPositions(
                    entity.EntityState.CurrentDestinationCell, buildTarget.EntityState.CenterCell);
            }
            
            entity.EntityState.NeedTimer -= deltaTime;
            if (entity.EntityState.NeedTimer <= 0)
            {
                entity.EntityState.NeedTimer = Random.Range(kBuildAnimTimeMin, kBuildAnimTimeMax);
                entity.EntityState.AnimationState.IsInteracting = false;
                SelectNewBuildLocation(entity, buildTarget);
            }
        }
    }
    
    void SelectNewBuildLocation(EntityBase entity, EntityBase buildTarget)
    {
        var aerialLocation = entity.EntityState.CurrentCell;
        var buildLocation = buildTarget.EntityState.CenterCell;
        
        // For example, a target 4 wide gets a half-width of 2 + 1 = 3, so x is drawn from center ±
        // 3.
        float buildHalfWidth = buildTarget.EntityDefinition.Width * 0.5f + kBuildDistance;
        float buildHalfDepth = buildTarget.EntityDefinition.Height * 0.5f + kBuildDistance;
        
        // try somewhere in the area behind/under the target
        float newX = buildTarget.EntityState.CenterCell.x + Random.Range(-buildHalfWidth, buildHalfWidth);
        // The y position is always one margin below the footprint's lower half-height edge.
        float newY = buildTarget.EntityState.CenterCell.y - buildHalfDepth;
        
        // if too close to are current area, then go a new way
        var distance = aerialLocation.x - newX;
        var absoluteDistance = Mathf.Abs(distance);
        // Worked example: with center x 10 the range is [7, 13]. Current x 9.6 and new x 9.2 give
        // distance 0.4 and diff 0.6, and 8.6 is still in range, so newX becomes 8.6, exactly 1
        // away.
        if (absoluteDistance < kMinMoveDistance)
        {
            var diff = kMinMoveDistance - absoluteDistance;
            
            if (distance >= 0)
            {
                // If stepping left would leave the range, jump right past the current x instead.
                // For example, current 7.5 and new 7.2 give 7.2 + 0.6 + 0.7 = 8.5, one to the
                // right.
                if (newX - diff < buildLocation.x - buildHalfWidth)
                {
                    // this location would be too far to the left, push to the right
                    newX += absoluteDistance*2 + diff;
                }
                else
                {
                    // this location would be accpetable so move to the left
                    newX -= diff;
                }
            }
            else
            {
                // Mirror of the left case: if stepping right would leave the range, jump left past
                // the current x.
                if (newX + diff > buildLocation.x + buildHalfWidth)
                {
                    // this location would be too far to the right, push to the left
                    newX -= absoluteDistance*2 + diff;
                }
                else
                {
                    // this location would be accpetable so move to the right
                    newX += diff;
                }
            }
        }
        
        entity.EntityState.CurrentDestinationCell = new Vector2(newX, newY);
    }
    #endregion
}
