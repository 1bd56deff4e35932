using UnityEngine;
using System.Collections.Generic;

public class StrategyEnrageInArea : StrategyBase
{
    /// <summary>
    /// Each unit scans once every 10 frames, offset by its ID so units do not all scan on the same
    /// frame.
    /// </summary>
    private const int FramesPerUpdate = 10;

    public override void Update(EntityBase entity, float deltatime)
    {
        if(entity.EntityState.IsAlive && (World.FrameCount + entity.ID) % FramesPerUpdate == 0)
        {
            // Only living units spread rage; every calm horde unit within the current aggro radius
            // is enraged.
            List<UnitBase> activeUnits = World.Instance.FindActiveUnitsInRange(entity.EntityState.CenterCell, entity.EntityState.CurrentAggroRadius, UnitCategory.Horde, false);
            foreach(UnitBase unit in activeUnits)
            {
                if(!unit.EntityState.Enraged)
                {
                    unit.EntityState.Enrage();
                }
            }
        }
     }
}
