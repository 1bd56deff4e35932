using UnityEngine;
using TorviVia;

public class StrategyBikerZombie : StrategyBase
{
    /// <summary>
    /// On death, spawns a "HeadlessZombie" of the same level on the same team and cell, already
    /// enraged.
    /// </summary>
    public override void OnKilled(EntityBase entity, EffectSource killer)
    {
        base.OnKilled(entity, killer);

        UnitTemplate template = UnitTemplateModel.Instance().GetTemplateByName("HeadlessZombie");
        UnitDefinition definition = template.FindDefinitionByLevel(entity.EntityDefinition.Level);          
        // If no definition exists for this level, nothing spawns, but the particles are still
        // turned off.
        if(definition != null)
        {
            UnitBase spawnedZombie = null;
            if(entity.Team == EntityTeam.Horde)
            {
                spawnedZombie = World.GetInstance().Horde.AddUnit(definition, EntityGroup.Build, entity.EntityState.CurrentCell, true, UnitSpawnOptions.None);
            }
            else if(entity.Team == EntityTeam.Raider)
            {
                spawnedZombie = World.GetInstance().AttackerTroops.AddUnit(definition, EntityGroup.Build, entity.EntityState.CurrentCell, true, UnitSpawnOptions.None);
            }
            else
            {
                spawnedZombie = World.GetInstance().DefenderTroops.AddUnit(definition, EntityGroup.Build, entity.EntityState.CurrentCell, true, UnitSpawnOptions.None);
            }
            if(spawnedZombie != null)
            {
                // The spawned unit gets a deterministic ID, so runs given the same inputs assign
                // the same IDs.
                spawnedZombie.ID = World.Instance.IdManager.AssignDeterministicVolatileId();
                // Copies the dead unit's hostility so the spawn attacks the same teams.
                spawnedZombie.TeamsAggressiveAgainst = entity.TeamsAggressiveAgainst;
                spawnedZombie.EntityState.Enrage();
            }
        }
        
        Transform particlesObj = entity.gameObject.transform.Find("ZombieEnragedParticles");
        if (particlesObj != null)
        {
            particlesObj.gameObject.SetActive(false);
        }

        entity.EntityState.Aggressive = true;
    }

    public override bool Enrage(EntityBase entity)
    {
        base.Enrage(entity);
        Transform particlesObj = entity.gameObject.transform.Find("ZombieEnragedParticles");
        if (particlesObj != null)
        {
            particlesObj.gameObject.SetActive(true);
        }
        return true;
    }

    public override bool Becalm(EntityBase entity)
    {
        base.Becalm(entity);
        // Becalming kills the unit instead of letting it calm down.
        entity.EntityState.Kill(new EffectSource()); // headless can be killed using the normal methods
        return true;
    }
}
