/*
 * A building that spawns its own Builder unit during entity setup and removes it when destroyed.
 * The unit joins the defender troops with an ID offset from the building's ID. It starts at the
 * entrance cell with the building's home and is active but not aggressive.
 */
using UnityEngine;

public class BuilderTrailerBuilding : BuildingBase
{
    UnitBase mBuilder;

    public BuilderTrailerBuilding() : base()
    {
    }

    public override void OnEntityStateSetup()
    {
        base.OnEntityStateSetup();

        CreateBuilder();
    }

    public override void OnDestroy()
    {
        if (null != mBuilder)
        {
            World.Instance.DefenderTroops.RemoveUnit(mBuilder);
            mBuilder = null;
        }

        base.OnDestroy();
    }

    private void CreateBuilder()
    {
        mBuilder = World.Instance.UnitFactory.CreateUnit("Builder",1,EntityState.EntranceCell, EntityState.EntityGroup, ID + kBaseChildEntityId);
        World.Instance.DefenderTroops.AddUnit(mBuilder, UnitSpawnOptions.None);
        mBuilder.EntityState.Home = EntityState.Home;
        mBuilder.EntityState.CurrentCell = EntityState.EntranceCell;
        mBuilder.EntityState.Active = true;
        mBuilder.EntityState.Aggressive = false;
    }
}
