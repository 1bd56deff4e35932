/*
 * After each late update, replaces the turret's level-one sprite with the sprite for the
 * building's level and refreshes its combined materials.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

using TorviVia;

public class MachineGun : RangeIndicatedBuilding
{
    private Dictionary<Sprite, Sprite> mSpriteSwapMap;
    
    public override void Setup(EntityDefinition definition, long id = 0)
    {
        base.Setup(definition, id);
        mSpriteSwapMap = new Dictionary<Sprite, Sprite>();
    }

    public override void UpdateEntity()
    {
        base.UpdateEntity();
    }

    public override void LateUpdateEntity()
    {
        base.LateUpdateEntity();
        // Swaps are cached by the original sprite. Otherwise a name containing lvl01 is rewritten
        // with the two-digit level, for example lvl03 for level 3, or lvl03_night when
        // SpriteManager is the night manager. Setup must run first to create the map.
        if (mSpriteSwapMap.ContainsKey(SpriteState.Turret.sprite))
        {
            SpriteState.Turret.sprite = mSpriteSwapMap[SpriteState.Turret.sprite];
        } 
        else if(SpriteState.Turret.sprite.name.Contains("lvl01"))
        {
            string spriteName = SpriteState.Turret.sprite.name;
            spriteName = spriteName.Replace("lvl01", "lvl" + EntityDefinition.Level.ToString("D2"));

            if (SpriteManager.Instance.IsNightManager)
            {
                spriteName = spriteName.Replace("lvl" + EntityDefinition.Level.ToString("D2"), "lvl" + EntityDefinition.Level.ToString("D2") + "_night");
            }

            mSpriteSwapMap[SpriteState.Turret.sprite] = SpriteManager.Instance.GetSprite(spriteName);
            SpriteState.Turret.sprite = mSpriteSwapMap[SpriteState.Turret.sprite];
        }

        SpriteManager.Instance.SetupCombineMaterials(SpriteState.Turret, null);
    }
}
