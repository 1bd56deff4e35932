/*
 * A perimeter wall piece that passes its WallSection to World's PerimeterWall for tinting,
 * selection and upgrades. Each frame, UpdateEntity advances the building state, refreshes the
 * health bar and, when FloatingIconsEnabled is set, manages a VACANT floating icon through
 * UiFloatingIconManager. Setup must run before the first update because it finds that manager.
 * When the wall dies, it switches to a rubble frame, becomes Destroyed and asks the navigation
 * grid to refresh.
 */
using UnityEngine;

/// <summary>
/// To be used to decorate the perimeter wall
/// </summary>
public class Wall : BuildingBase
{
    public PerimeterWall.WallSection WallSection;
    public TorviVia.Direction Direction; // the primary direction this wall is facing
                                              // it's sprite will never be rotated, so it will have 4 variations.

    private TorviVia.UiFloatingIconManager mFloatingIconManager;
    private UiFloatingSpeechBubble mFloatingIcon;

    public bool IsCorner
    {
        get
        {
            return (WallSection == PerimeterWall.WallSection.Corner_NorthEast ||
                    WallSection == PerimeterWall.WallSection.Corner_NorthWest ||
                    WallSection == PerimeterWall.WallSection.Corner_SouthEast ||
                    WallSection == PerimeterWall.WallSection.Corner_SouthWest);
        }
    }

    // To be set to true after level 5 completions to prevent the floating icon appearing before the level complete.
    public bool FloatingIconsEnabled
    {
        get;
        set;
    }

    public override void Setup( EntityDefinition definition, long id = 0 )
    {
        base.Setup( definition, id );
        // The base version is called because this class overrides UpdatePosition with an empty
        // body.
        base.UpdatePosition();
        // This needs an object named FloatingIconManager in the scene; if there is none,
        // GameObject.Find returns null and GetComponent throws.
        this.mFloatingIconManager = GameObject.Find( "FloatingIconManager" ).GetComponent<TorviVia.UiFloatingIconManager>();
    }


    public override void OnDestroy()
    {
        base.OnDestroy();

        if ( this.mFloatingIcon != null )
        {
            this.mFloatingIconManager.UnregisterForIcon( this );
            this.mFloatingIcon = null;
        }
        
        this.mFloatingIconManager = null;
    }


    public override void UpdateEntity()
    {
        UpdateStack();

        switch ( this.BuildingState )
        {
            case TorviVia.BuildingState.State_Construction:
                UpdateConstruction();
                base.UpdatePosition();

                // update the agents attacking this
                float dt = World.DeltaTime;
                this.EntityState.UpdateAgents( this, dt );
                break;
            case TorviVia.BuildingState.State_Active:
                UpdateActive();
                break;
            case TorviVia.BuildingState.State_Destroyed:
                UpdateDestroyed();
                break;
        }
        this.UpdateHealthBar();

        if ( this.FloatingIconsEnabled && this.World.Terrain != null )
        {
            Quadrant q = this.World.Terrain.GetQuadrant( this.EntityState.CurrentCell, true );

            // The icon needs nothing stacked on the wall, an unlocked quadrant and finished
            // construction; a selected wall hides its icon, and otherwise the icon is registered
            // once and shown on later frames.
            if ( (this.StackTop == null) &&
                    q != null && !q.IsLocked && (EntityState.ConstructionState == ConstructionState.State_Complete) )
            {
                if ( (this.SelectBuilding != null) &&
                        (this.SelectBuilding.CurrentSelection == this) )
                {
                    if ( this.mFloatingIcon != null )
                    {
                        this.mFloatingIcon.Hide();
                    }
                }
                else if ( this.mFloatingIcon == null )
                {
                    this.mFloatingIcon = this.mFloatingIconManager.RegisterForIcon( this,
                          TorviVia.UiFloatingIconId.VACANT ).GetComponent<UiFloatingSpeechBubble>();
                }
                else
                {
                    this.mFloatingIcon.Show();
                }
            }//	END quadrant not locked
            else if ( this.mFloatingIcon != null )
            {
                // Once the conditions fail, the icon is released, so a fresh registration happens
                // when they hold again.
                this.mFloatingIconManager.UnregisterForIcon( this );
                this.mFloatingIcon = null;
            }
        }
    }

    public override Vector2 GetTargetCell( EntityBase attackingEntity )
    {
        return this.GetClosestTargetCell( attackingEntity );
    }
    /// <summary>
    /// Empty on purpose of the override chain: only the explicit base.UpdatePosition calls in Setup
    /// and during construction move the wall.
    /// </summary>
    public override void UpdatePosition()
    {
    }

    protected override void UpdateActive()
    {
        if ( this.EntityState.Active )
        {
            // Clearing Active below makes this death branch run only once.
            if ( !this.EntityState.IsAlive )
            {//	Just died
                // East and West facing walls use rubble frame 12; other directions use 21.
                int rubbleFrame = 21;
                if ( this.Direction == TorviVia.Direction.East
                    || this.Direction == TorviVia.Direction.West )
                {
                    rubbleFrame = 12;
                }
                this.EntityState.Active = false;
                this.SpriteState.SetAsset( "rubble", rubbleFrame, false );
                this.SpriteState.SetSpriteIndex( 0 );
                this.BuildingState = TorviVia.BuildingState.State_Destroyed;

                if ( this.mHealthBar )
                    this.mHealthBar.Hide();

                BuildingList.NavigationGrid.RequestRefresh( this, ChangeType.Deletion );
            }//	END Just died
            else
            {// be sure it is still under construction
                // A live wall with unfinished construction goes back to the Construction state,
                // where UpdateConstruction runs.
                if ( this.EntityState.ConstructionState != ConstructionState.State_Complete )
                {
                    this.BuildingState = TorviVia.BuildingState.State_Construction;

                }
            }
        }//	END wall is active
    }

    public override void StartConstruction( double actionlength )
    {
        // Construction is marked complete as soon as it starts; only the time and length are
        // recorded.
        this.EntityState.ActionTime = ServerClock.Now;//	start at the beginning

        this.EntityState.ConstructionLength = actionlength;
        this.EntityState.ConstructionType = ConstructionType.Type_New;
        this.EntityState.ConstructionState = ConstructionState.State_Complete;
    }

    protected override void StartUpgrade()
    {
        World world = World.GetInstance();
        world.PerimeterWall.UpgradeSection( this.WallSection, this );
    }


    protected override void OnUpgradeComplete( BuildingDefinition definition )
    {
    }

    /// <summary>
    /// Upgrades this wall -- including updating the path node array.
    /// </summary>
    /// <returns></returns>
    public Wall UpgradeWall()
    {
        // The as cast yields null if CompleteUpgrade returns something other than a Wall; the
        // PerimeterWall selection is cleared either way.
        Wall wall = CompleteUpgrade() as Wall;

        OnDeselected();

        return wall;
    }

    /// <summary>
    /// Tint the entire wall, overriding default behavior of tinting only a single quadreant.
    /// </summary>
    /// <param name="color"></param>
    public override void Tint( Color color )
    {
        World world = World.GetInstance();
        // The tint goes to this wall's whole section rather than just this piece.
        world.PerimeterWall.TintSection( this.WallSection, color );
    }

    public override bool OnSelected()
    {
        World world = World.GetInstance();
        // The section is selected before base selection runs, and the base result is returned.
        world.PerimeterWall.SelectSection( this.WallSection );
        
        return base.OnSelected();
    }

    public override void OnDeselected()
    {
        World world = World.GetInstance();
        world.PerimeterWall.DeselectSection();

        base.OnDeselected();
    }
}
