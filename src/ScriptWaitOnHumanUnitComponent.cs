/*
 * Waits until a living unit with the given definition name is among the defender or attacker
 * troops, optionally only once it stands inside the perimeter wall. The unit lists are taken from
 * the world once in the constructor, and checks run only for the local player and only every
 * FRAMES_PER_TEST evaluations.
 */
using UnityEngine;
using TorviVia;

public class ScriptWaitOnHumanUnitComponent : ScriptComponent
{
	const int FRAMES_PER_TEST = 30;

	World mWorld;

	UnitList mDefenderTroops;

	UnitList mAttackerTroops;

	string mUnitName;

	bool mWaitForInsideWalls;

	int mTestCounter;

	public ScriptWaitOnHumanUnitComponent(ScriptArguments args)
		: base(args)
	{
		mWorld = World.Instance;

		this.mAttackerTroops = mWorld.AttackerTroops;
        this.mDefenderTroops = mWorld.DefenderTroops;

		// With no argument the name stays empty, so only a unit whose definition name is empty
		// would match.
		mUnitName = string.Empty;

		if(args.Args.Count > 0)
		{
			mUnitName = System.Convert.ToString(args.Args[0]);
		}

		if (args.Args.Count > 1)
		{
			mWaitForInsideWalls = System.Convert.ToBoolean(args.Args[1]);
		}
	}

	public override void Start()
	{
        // A random start from 0 to 28 spreads the checks of several such steps over different
        // frames; starting at 12, the first check happens on the 19th evaluation.
        mTestCounter = Random.Range(0, FRAMES_PER_TEST - 1);
	}

	public override void Evaluate()
	{
		// reduce how often we check this.
		if (mTestCounter >= FRAMES_PER_TEST)
		{
			mTestCounter = 0;

			if (mWorld.IsLocalPlayer)
			{
				foreach (UnitBase unit in mDefenderTroops.Units)
				{
					if (unit.EntityState.IsAlive && unit.EntityDefinition.Name == mUnitName)
					{
						if (!mWaitForInsideWalls || ScriptManager.World.PerimeterWall.IsPointInsideWall(unit.EntityState.CurrentCell))
						{
							Complete = true;
							break;
						}
					}
				}

				// Attackers are scanned only if no defender matched.
				if (Complete == false)
				{
					foreach (UnitBase unit in mAttackerTroops.Units)
					{
						if (unit.EntityState.IsAlive && unit.EntityDefinition.Name == mUnitName)
						{
							if (!mWaitForInsideWalls || ScriptManager.World.PerimeterWall.IsPointInsideWall(unit.EntityState.CurrentCell))
							{
								Complete = true;
								break;
							}
						}
					}
				}
			}
		}

		mTestCounter++;
	}
}
