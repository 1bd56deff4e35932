/*
 * Completes once a living unit of a given kind is in the world's horde, testing only once every
 * FRAMES_PER_TEST Evaluate calls. Tests run only for the local player and, unless the second
 * argument is false, only while build mode is in its Building state. The name PowerupGiver
 * switches the test to any living unit flagged as a powerup giver, instead of matching a
 * definition name.
 */
using UnityEngine;

using TorviVia;

public class ScriptWaitOnZombieOutsideComponent : ScriptComponent
{
    private const int FRAMES_PER_TEST = 30;

    private World mWorld;
    private UnitList mHorde;
    private string mUnitName;
    private bool mIsPowerupGiver;

    private int mTestCounter = 0;
    private bool mBuildModeOnly = true;

	public ScriptWaitOnZombieOutsideComponent(ScriptArguments args)
		: base(args)
	{
        mWorld = World.Instance;
        mHorde = mWorld.Horde;
        mUnitName = "ZombieMale"; // Default zombie unit.
        mIsPowerupGiver = false;

        if (args.Args.Count > 0)
        {
            mUnitName = System.Convert.ToString(args.Args[0]);
            if (mUnitName == "PowerupGiver")
            {
                mIsPowerupGiver = true;
            }
        }

        mBuildModeOnly = true;
        if (args.Args.Count > 1)
        {
            mBuildModeOnly = System.Convert.ToBoolean(args.Args[1]);
        }
	}

    public override void Start()
    {
        // Unity's integer Random.Range excludes the upper bound, so the counter starts between 0
        // and 28.
        mTestCounter = Random.Range(0, FRAMES_PER_TEST-1); // Stagger the zombie tests over a second.
    }

    public override void Evaluate()
    {
        // Example: a counter starting at 10 reaches 30 on the 21st call, runs the test, resets to
        // 0 and is then incremented to 1.
        if (mTestCounter >= FRAMES_PER_TEST)
        {
            mTestCounter = 0;

            if (mWorld.IsLocalPlayer)
            {
                if (!mBuildModeOnly || (ScriptManager.BuildMode.State == BuildModeBase.BuildState.Building))
                {
                    foreach (UnitBase unit in mHorde.Units)
                    {
                        if (mIsPowerupGiver)
                        {
                            if (unit.EntityState.IsAlive && unit.EntityState.IsPowerupGiver)
                            {
                                Complete = true;
                                break;
                            }
                        }
                        else if (unit.EntityState.IsAlive && unit.EntityDefinition.Name == mUnitName)
                        {
                            Complete = true;
                            break;
                        }
                    }
                }
            }
        }
        mTestCounter++;
    }
}
