using UnityEngine;
using TorviVia;

/// <summary>
/// Shared enraged state: targets the bunker entrance and adjusts speed by whether the target is a
/// unit.
/// </summary>
public class StrategyEnragedBase : StrategyBase
{
    protected World mWorld;

    public StrategyEnragedBase()
    {
        // The constructor overwrites the static multipliers with tuned values, falling back to 0.0
        // instead of the 1.0 initialisers, and the last instance built sets them for all.
        ENRAGED_MULTIPLIER = TuningVariables.Instance().GetVariableAsFloat("Enraged Zombie Speedup", 0.0f);
        ENRAGED_LOS_MULTIPLIER = TuningVariables.Instance().GetVariableAsFloat("Enraged Zombie Speedup LOS", 0.0f);
    }

    private static string ENRAGED_EFFECT_SOURCE_ID = "rage";
    private static float ENRAGED_MULTIPLIER = 1.0f;
    private static float ENRAGED_LOS_MULTIPLIER = 1.0f;

    public override void Enter(EntityBase entity, float deltatime)
    {
        base.Enter(entity, deltatime);

        EntityState entityState = entity.EntityState;
        mWorld = World.Instance;
        entityState.Enraged = true;
        // The bunker becomes Home, and its entrance for this entity becomes the destination.
        entityState.Home = mWorld.Bunker;
        entityState.CurrentDestinationCell = entityState.Home.GetEntranceCell(entity);
        entityState.PathFinder.EnableDiagonalSearch = false;
        entityState.Aggressive = true;
    }

    protected void EnableEnragementParticles(EntityBase entity)
    {
        Transform particlesObj = entity.gameObject.transform.Find("ZombieEnragedParticles");
        if (particlesObj != null)
        {
            particlesObj.gameObject.SetActive(true);
        }
    }

    protected void DisableEnragementParticles(EntityBase entity)
    {
        Transform particlesObj = entity.gameObject.transform.Find("ZombieEnragedParticles");
        if (particlesObj != null)
        {
            particlesObj.gameObject.SetActive(false);
        }
    }

    protected void HandleRunOverByGate(EntityState state)
    {
        int currentCellX = Mathf.FloorToInt(state.CurrentCell.x);
        int currentCellY = Mathf.FloorToInt(state.CurrentCell.y);
        // Checks the cheap type grid first and looks up the gate building only when the cell holds
        // a gate.
        bool isGate = (mWorld.NavigationGrid.EntityTypeGrid.GridValue(currentCellX, currentCellY) & EntityType.Gate) != 0;
        if (isGate)
        {
            Gate gate = mWorld.NavigationGrid.BuildingList.FindBuilding(currentCellX, currentCellY, EntityType.Gate, EntityType.None) as Gate;
            if (gate != null && gate.IsAnimating)
            {
                // Squashed is set before Kill so death handling already sees it.
                state.AnimationState.IsSquashed = true;
                state.Kill(new EffectSource(gate));
            }
        }
    }

    protected void BlockExitIfEntered(EntityState state)
    {
        // Once inside the wall, outskirts and walls become impassible so paths no longer lead back
        // out. The flags are never cleared here.
        if (mWorld.PerimeterWall.IsPointInsideWall(state.CurrentCell))
        {
            state.ImpassibleEntityTypes |= EntityType.Outskirts;
            state.ImpassibleEntityTypes |= EntityType.Wall;
        }
    }

    public override void Update(EntityBase entity, float deltatime)
    {
        base.Update(entity, deltatime);

        EntityState entityState = entity.EntityState;
        int iX = Mathf.FloorToInt(entityState.CurrentCell.x);
        int iY = Mathf.FloorToInt(entityState.CurrentCell.y);
        // Chasing a unit uses the LOS speed multiplier; any other target, or none, uses the normal
        // one.
        if (entityState.TargetEntity != null && entityState.TargetEntity.IsOfType(EntityType.Unit))
        {
            // Refreshes the effect under the same ID every frame, so only one rage speed effect is
            // active.
            entityState.EntityEffectManager.ApplyOrRefreshMoveSpeedEffect(ENRAGED_EFFECT_SOURCE_ID, ENRAGED_LOS_MULTIPLIER, -1);
        }
        else
        {
            entityState.EntityEffectManager.ApplyOrRefreshMoveSpeedEffect(ENRAGED_EFFECT_SOURCE_ID, ENRAGED_MULTIPLIER, -1);
        }
    }

    public override void Exit(EntityBase entity, float deltatime)
    {
        base.Exit(entity, deltatime);
        entity.EntityState.EntityEffectManager.RemoveEffect(ENRAGED_EFFECT_SOURCE_ID);
    }

    public override bool Becalm(EntityBase entity)
    {
        base.Becalm(entity);
        // Becalming always returns the zombie to the docile strategy.
        entity.EntityState.ChangeAgent(StrategyAgent.STRATEGY_DOCILE);
        return true;
    }
}
