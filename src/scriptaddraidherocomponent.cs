using UnityEngine;

//------------------------------------------------------------------------------
//	ScriptAddRaidHeroComponent
//		Waits until the RaidHero stats exist before adding the raid hero to the world.
//------------------------------------------------------------------------------
public class ScriptAddRaidHeroComponent : ScriptComponent
{
    public ScriptAddRaidHeroComponent(TorviVia.ScriptArguments args) : base(args) { }

    public override void Start()
    {
        World world = World.GetInstance();
        // Until the stats exist, Evaluate tries again each update.
        if (world.LocalRaidHeroStats == null)
        {
            return;
        }
        if (world.LocalRaidHero == null && world.LocalRaidHeroStats.Level == 0)
        {
            Transaction heroTransaction = TransactionFactory.CreateHeroLevelUpTransaction(Hero.HeroType.Raider, 0);
            // The level-up is queued to the server before the local level is set to 1, so the
            // local state matches what was sent.
            World.GetInstance().ServerSync.EnqueueTransaction(heroTransaction);
            world.LocalRaidHeroStats.Level = 1;
            world.InstantiateRaidHero(world.LocalRaidHeroStats, EntityGroup.Build);
        }
        Complete = true;
    }

    public override void Evaluate() { Start(); }

    public override void End() { }
}
