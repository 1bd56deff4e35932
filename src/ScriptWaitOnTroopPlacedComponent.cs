/*
 * Waits in a raid until enough troops have been placed, or until none of the wanted kind remain in
 * reserve. It guides the player with the objective indicator and an optional looping movement
 * path. Setup is lazy: Start and Evaluate attach only when the current game mode is a raid mode,
 * and Evaluate detaches when the mode changes. While a troop name is given, the indicator points
 * at that troop's toolbar button until it is selected. After that, the movement indicator loops
 * over grid points taken from the arguments, dropping a placement reticle at each interval.
 */
using UnityEngine;
using System.Collections.Generic;

using TorviVia;

public class ScriptWaitOnTroopPlacedComponent : ScriptComponent
{
    private RaidModeBase mRaidMode;

    private string mUnitName;
    private int mUnitCount;
    private bool mShowIndicatorArrow;

    private UiIndicator mObjectiveIndicator;
    private int mUnitsPlaced;

    /// <summary>
    /// Refreshed from the reserve manifest on setup and again after each matching placement.
    /// </summary>
    private bool mCanStillPlaceUnits = true;

    private UiMovementIndicator mMovementIndicator;
    private List<Vector3> mPointList = new List<Vector3>();

    public ScriptWaitOnTroopPlacedComponent(ScriptArguments args)
        : base(args)
    {
        // Defaults: an empty name means any troop counts, one placement is needed and no arrow is
        // shown.
        mUnitName = string.Empty;
        mUnitCount = 1;
        mShowIndicatorArrow = false;

        int argCount = args.Args.Count;
        if (argCount > 0)
        {
            mUnitName = System.Convert.ToString(args.Args[0]);
        }

        if (argCount > 1)
        {
            mUnitCount = System.Convert.ToInt32(args.Args[1]);
        }

        if (argCount > 2)
        {
            mShowIndicatorArrow = System.Convert.ToBoolean(args.Args[2]);
        }

        // Grid coordinates start at argument 3 as x, y pairs. With 7 arguments the pairs are 3-4
        // and 5-6. With 6 arguments the last value has no partner and is skipped.
        if (argCount > 4)
        {
            World world = World.Instance;
            for (int i = 3; i < argCount; i += 2)
            {
                if (i + 1 < argCount)
                {
                    float x = System.Convert.ToSingle(args.Args[i]);
                    float y = System.Convert.ToSingle(args.Args[i + 1]);

                    // Points are converted to world positions once, here in the constructor.
                    mPointList.Add(world.GridToWorldPosition(new Vector2(x, y)));
                }
            }   
        }

        mMovementIndicator = ScriptManager.MovementIndicator;
    }

    public override void Start()
    {
        SetupForRaidMode();
        mObjectiveIndicator = ScriptManager.GetObjectiveIndicator(this);
    }

    public override void End()
    {
        if (null != mRaidMode)
        {
            mRaidMode.RaidUnitPlaced -= new RaidModeBase.RaidUnitPlacedEventHandler(RaidMode_RaidUnitPlaced);
        }

        StopMovementLoop();
        mObjectiveIndicator.TargetObject = null;
        ScriptManager.ReleaseObjectiveIndicator(this);
    }

    public override void Evaluate()
    {
        // Keeps retrying until a raid mode is active, then drops the subscription if the game mode
        // stops being one.
        if (null == mRaidMode)
        {
            SetupForRaidMode();
        }
        else if(!CheckForRaidMode())
        {
            mRaidMode.RaidUnitPlaced -= new RaidModeBase.RaidUnitPlacedEventHandler(RaidMode_RaidUnitPlaced);
            mRaidMode = null;
        }

        // Completion and guidance are only checked while attached to a raid mode.
        if(null != mRaidMode)
        {
            if (ConditionComplete())
            {
                Complete = true;
                mObjectiveIndicator.TargetObject = null;
            }
            else if (string.IsNullOrEmpty(mUnitName) == false)
            {
                TroopToolbar toolBar = ScriptManager.UiNavigator.ContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_RAID_TROOP_TOOLBAR).GetComponent<TroopToolbar>();
                if (null != toolBar)
                {
                    TroopToolButton button = toolBar.GetButtonForTroop(mUnitName);
                    if (null != button)
                    {
                        // An unselected button draws the indicator and stops any loop. Once the
                        // button is selected, the indicator clears and the path loop starts, so
                        // the player sees either the button or the placement path.
                        if (button.IsSelected == false)
                        {
                            mObjectiveIndicator.TargetObject = button.gameObject;

                            if (mMovementIndicator.IsLooping)
                            {
                                StopMovementLoop();
                            }
                        }
                        else
                        {
                            mObjectiveIndicator.TargetObject = null;

                            if (mMovementIndicator.IsLooping == false)
                            {
                                StartMovementLoop();
                            }
                        }
                    }
                }
            }

            if (mShowIndicatorArrow)
            {
                 ScriptManager.ShowIndicator(mObjectiveIndicator.TargetObject, false);
            }
        }
    }

    private bool CheckForRaidMode()
    {
        return (CurrentGameMode.Instance.GameMode is RaidModeBase);
    }

    private void SetupForRaidMode()
    {
        GameModeBase gameMode = CurrentGameMode.Instance.GameMode;
        if (gameMode is RaidModeBase)
        {
            mRaidMode = gameMode as RaidModeBase;
            mRaidMode.RaidUnitPlaced += new RaidModeBase.RaidUnitPlacedEventHandler(RaidMode_RaidUnitPlaced);

            UpdateCanStillPlaceUnits(mRaidMode);
        }
    }

    private void StartMovementLoop()
    {
        // Needs at least two points, so with no coordinate pair beyond the first the loop never
        // starts.
        if (mPointList.Count > 1)
        {
            mMovementIndicator.Speed = 2.0f;

            mMovementIndicator.Show(mPointList, UiMovementIndicator.MovementIndicatorTargetType.World);
            mMovementIndicator.StartLoop();
            mMovementIndicator.PointIntervalReached += new UiMovementIndicator.PointIntervalReachedEventHandler(MovementIndicator_PointIntervalReached);
        }
    }

    private void StopMovementLoop()
    {
        // End calls this whether or not a loop was started.
        mMovementIndicator.EndLoop();
        mMovementIndicator.Speed = 1.0f;
        mMovementIndicator.PointIntervalReached -= new UiMovementIndicator.PointIntervalReachedEventHandler(MovementIndicator_PointIntervalReached);
    }

    private void RaidMode_RaidUnitPlaced(RaidModeBase sender, UnitBase raidUnit)
    {
        // An empty unit name counts every placement; otherwise only units whose definition name
        // matches are counted.
        if (string.IsNullOrEmpty(mUnitName) == true || mUnitName.Equals(raidUnit.EntityDefinition.Name))
        {
            mUnitsPlaced++;

            UpdateCanStillPlaceUnits(sender);
        }
    }

    protected void MovementIndicator_PointIntervalReached(UiMovementIndicator sender, Vector3 worldPosition)
    {
        GameObject newChild = World.Instance.VFX.CreatePlacementReticle();
        newChild.transform.position = worldPosition;
    }

    private void UpdateCanStillPlaceUnits(RaidModeBase raidMode)
    {
        // Reads the reserve troops: the total count when no name is set, otherwise the count for
        // that name.
        ArmyManifest manifest = raidMode.CurrentReserveTroops;

        int unitCount = 0;
        if (string.IsNullOrEmpty(mUnitName) == true)
        {
            unitCount = manifest.TotalUnitCount;
        }
        else
        {
            unitCount = manifest.GetTotalUnitsByName(mUnitName);
        }

        mCanStillPlaceUnits = unitCount > 0;
    }

    private bool ConditionComplete()
    {
        // With mUnitCount 3 and one unit placed, completion still comes if the reserve count for
        // the name drops to 0.
        return ((mUnitsPlaced >= mUnitCount) || (mCanStillPlaceUnits == false));
    }
}
