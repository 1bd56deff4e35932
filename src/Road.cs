/*
 * Each road tile looks up the road tiles next to it in the world's road grid. For north, east,
 * south and west it records whether that neighbour has the same Size or a larger one, then turns
 * those flags and counts into a sprite asset name and a depth. UpdateNeighbors must run before
 * UpdateSprite, because UpdateSprite reads only what UpdateNeighbors stored. For a 1x1 tile with
 * three same-size links, UpdateSprite also reads a neighbour's stored counts, so neighbours should
 * be refreshed first. UpdateSprite also moves the transform to the world position of Cell.
 */
using UnityEngine;

using TorviVia;

public class Road : MonoBehaviour {

    public SpriteName SpriteName;
    /// <summary>
    /// Indexed 0 north, 1 east, 2 south, 3 west; a slot is null when no road sits there or the cell
    /// lies off the grid.
    /// </summary>
    private Road[] mNeighbors;
    private Vector2 mCell;
    private int mSize;
    private SpriteState mSpriteState;

    /// <summary>
    /// True when the neighbour on that side exists and its Size equals ours.
    /// </summary>
    private bool mHasNorthSimilarConnection;
    private bool mHasEastSimilarConnection;
    private bool mHasSouthSimilarConnection;
    private bool mHasWestSimilarConnection;

    /// <summary>
    /// True when the neighbour on that side exists and its Size is strictly greater than ours.
    /// </summary>
    private bool mHasNorthLargerConnection;
    private bool mHasEastLargerConnection;
    private bool mHasSouthLargerConnection;
    private bool mHasWestLargerConnection;

    private int mNumLargerConnections;
    private int mNumSimilarConnections;

    public bool Searchable = true;

	/// <summary>
	/// Defaults to Size 1 at cell (1,1) until Cell and Size are assigned; UpdateNeighbors reads
	/// both.
	/// </summary>
	void Awake () {
        mNeighbors = new Road[4];
        mSpriteState = GetComponent<SpriteState>();
        mSize = 1;
        mCell = new Vector2(1, 1);
	}

    void Start()
    {

    }

    public void UpdateNeighbors()
    {
        // The grid is indexed [x, y], with y growing toward the side the neighbour slots call
        // north.
        Road[,] tiles = World.GetInstance().Terrain.Roads;

        // Lets reset this.
        for (int i = 0; i < 4; i++)
        {
            mNeighbors[i] = null;
        }

        // Look at the different neighbors.
        // Node that Size is our minimum.
        Road neighbor = null;
        // North and east look Size cells away, past this tile's own footprint, while south and
        // west look only one cell back. Example: a Size 2 tile at (4,4) checks (4,6) to the north,
        // (6,4) to the east, (4,3) to the south and (3,4) to the west.
        if (Cell.y + Size < World.GetInstance().HeightInTiles) {
            neighbor = tiles[(int)(Cell.x), (int)(Cell.y) + Size];
            if(neighbor != null) {
                mNeighbors[0] = neighbor;
            }
        }
        if(Cell.x + Size < World.GetInstance().WidthInTiles) {
            neighbor = tiles[(int)(Cell.x) + Size, (int)(Cell.y)];
            if(neighbor != null) {
                mNeighbors[1] = neighbor;
            }
        }
        if(Cell.y > 0) {
            neighbor = tiles[(int)(Cell.x), (int)(Cell.y - 1)];
            if(neighbor != null) {
                mNeighbors[2] = neighbor;
            }
        }
        if (Cell.x > 0)
        {
            neighbor = tiles[(int)(Cell.x - 1), (int)(Cell.y)];
            if (neighbor != null)
            {
                mNeighbors[3] = neighbor;
            }
        }

        mHasNorthSimilarConnection = mNeighbors[0] != null && mNeighbors[0].Size == Size;
        mHasEastSimilarConnection = mNeighbors[1] != null && mNeighbors[1].Size == Size;
        mHasSouthSimilarConnection = mNeighbors[2] != null && mNeighbors[2].Size == Size;
        mHasWestSimilarConnection = mNeighbors[3] != null && mNeighbors[3].Size == Size;

        mHasNorthLargerConnection = mNeighbors[0] != null && mNeighbors[0].Size > Size;
        mHasEastLargerConnection = mNeighbors[1] != null && mNeighbors[1].Size > Size;
        mHasSouthLargerConnection = mNeighbors[2] != null && mNeighbors[2].Size > Size;
        mHasWestLargerConnection = mNeighbors[3] != null && mNeighbors[3].Size > Size;

        mNumSimilarConnections = 0;
        mNumLargerConnections = 0;
        // Both counts restart from zero on each call; equal and larger sizes are tallied
        // separately, and smaller neighbours count toward neither.
        for (int i = 0; i < 4; i++)
        {
            if (mNeighbors[i] != null && mNeighbors[i].Size == Size)
            {
                mNumSimilarConnections++;
            }

            if (mNeighbors[i] != null && mNeighbors[i].Size > Size)
            {
                mNumLargerConnections++;
            }
        }
    }

    public void UpdateSprite()
    {
        // This is a surefire fix. Is it too hacky?
        if (mNumSimilarConnections == 2 && mNumLargerConnections == 2)
        {
            // With two same-size and two larger neighbours, one same-size link is dropped so that
            // case 1 below draws a transition piece, and one extra larger flag is set to pick its
            // direction. The change is stored, so NumSimilarConnections reports 1 until the next
            // UpdateNeighbors.
            mNumSimilarConnections = 1;
            // Larger road to the east: if the south neighbour has a missing or 1x1 road on its
            // east or west side, the north larger flag is set, otherwise the south one. The else
            // branch runs the same test on the east neighbour's south and north sides, choosing
            // west or east.
            if (mHasEastLargerConnection)
            {
                if (mNeighbors[2].Neighbors[1] == null || mNeighbors[2].Neighbors[1].Size == 1 ||
                    mNeighbors[2].Neighbors[3] == null || mNeighbors[2].Neighbors[3].Size == 1)
                    mHasNorthLargerConnection = true;
                else
                    mHasSouthLargerConnection = true;
            }
            else
            {
                if (mNeighbors[1].Neighbors[2] == null || mNeighbors[1].Neighbors[2].Size == 1 ||
                    mNeighbors[1].Neighbors[0] == null || mNeighbors[1].Neighbors[0].Size == 1)
                    mHasWestLargerConnection = true;
                else
                    mHasEastLargerConnection = true;
            }
        }

        string str = null;
        if (Size == 1)
        {
            // Chooses by how many same-size neighbours there are; larger ones matter only in case
            // 1, where a same-size link opposite a larger one gives a transition sprite.
            switch (mNumSimilarConnections)
            {
                case 0:
                    str = "road_1x1_ns";
                    break;
                case 1:
                    if (mHasEastSimilarConnection && mHasWestLargerConnection)
                    {
                        str = "roadtrans_1x1_e";
                    }
                    else if (mHasWestSimilarConnection && mHasEastLargerConnection)
                    {
                        str = "roadtrans_1x1_w";
                    }
                    else if (mHasNorthSimilarConnection && mHasSouthLargerConnection)
                    {
                        str = "roadtrans_1x1_n";
                    }
                    else if (mHasSouthSimilarConnection && mHasNorthLargerConnection)
                    {
                        str = "roadtrans_1x1_s";
                    }
                    else if (mHasEastSimilarConnection || mHasWestSimilarConnection)
                    {
                        str = "road_1x1_ew";
                    }
                    else if (mHasNorthSimilarConnection || mHasSouthSimilarConnection)
                    {
                        str = "road_1x1_ns";
                    }
                    break;
                case 2:
                    if (mHasNorthSimilarConnection && mHasSouthSimilarConnection)
                    {
                        str = "road_1x1_ns";
                    }
                    else if (mHasEastSimilarConnection && mHasWestSimilarConnection)
                    {
                        str = "road_1x1_ew";
                    }
                    else if (mHasNorthSimilarConnection && mHasEastSimilarConnection)
                    {
                        str = "road_1x1_ne";
                    }
                    else if (mHasNorthSimilarConnection && mHasWestSimilarConnection)
                    {
                        str = "road_1x1_nw";
                    }
                    else if (mHasSouthSimilarConnection && mHasEastSimilarConnection)
                    {
                        str = "road_1x1_es";
                    }
                    else if (mHasSouthSimilarConnection && mHasWestSimilarConnection)
                    {
                        str = "road_1x1_sw";
                    }
                    break;
                case 3:
                    // Exactly one side lacks a same-size link, and the neighbour opposite that
                    // side is checked. If that neighbour also has three same-size links and lacks
                    // the link pointing further away from us, this tile is drawn straight instead
                    // of as a T. Example: with no north link, if the south neighbour has three
                    // links but none southward, the result is road_1x1_ew.
                    if (!mHasNorthSimilarConnection)
                    {
                        // This is not enough check. 
                        //  If the road above us has somewhere else to go, then we are NESW.
                        if (mNeighbors[2].NumSimilarConnections == 3 && !mNeighbors[2].HasSouthSimilarConnection)
                        { 
                            str = "road_1x1_ew";
                        }
                        else
                        { 
                            str = "road_1x1_esw";
                        }
                    }
                    else if(!mHasEastSimilarConnection)
                    {
                        // Repeat of above.
                        if (mNeighbors[3].NumSimilarConnections == 3 && !mNeighbors[3].HasWestSimilarConnection)
                        { 
                            str = "road_1x1_ns";
                        }
                        else
                        { 
                            str = "road_1x1_nsw";
                        }
                    }
                    else if (!mHasSouthSimilarConnection)
                    {
                        // Another redo.
                        if(mNeighbors[0].NumSimilarConnections == 3 && !mNeighbors[0].HasNorthSimilarConnection)
                        { 
                            str = "road_1x1_ew";
                        }
                        else
                        { 
                            str = "road_1x1_new";
                        }
                    }
                    else if (!mHasWestSimilarConnection)
                    {
                        // And yet again.
                        if (mNeighbors[1].NumSimilarConnections == 3 && !mNeighbors[1].HasEastSimilarConnection)
                        { 
                            str = "road_1x1_ns";
                        }
                        else
                        { 
                            str = "road_1x1_nes";
                        }
                    }
                    break;
                case 4:
                    str = "road_1x1_nesw";
                    break;
            }
            // 1x1 tiles draw at depth 0 and 2x2 tiles at depth 1.
            mSpriteState.SetDepth(0.0f);
        }
        else if (Size == 2)
        {
            // A 2x2 tile touching any larger road becomes a transition piece. The checks run
            // south, east, west, north, so with several larger neighbours the first one in that
            // order wins.
            if (mNumLargerConnections > 0)
            {
                if (mHasSouthLargerConnection)
                {
                    str = "roadtrans_2x2_n";
                }
                else if (mHasEastLargerConnection)
                {
                    str = "roadtrans_2x2_w";
                }
                else if (mHasWestLargerConnection)
                {
                    str = "roadtrans_2x2_e";
                }
                else if (mHasNorthLargerConnection)
                {
                    str = "roadtrans_2x2_s";
                }
            }
            else
            {
                // Since && binds before ||, this reads as (no north or south same-size link and a
                // road to the east or west) or (an east or west same-size link); any other case is
                // drawn north-south. The neighbour slots convert to bool through Unity's object
                // test, which is false for null.
                if ( !(mHasNorthSimilarConnection || mHasSouthSimilarConnection) && //No vertical restrictions on our orientation
                      (mNeighbors[1] || mNeighbors[3]) ||                         //If we have someone to our right or left
                      (mHasEastSimilarConnection || mHasWestSimilarConnection)    //If we have another 2x2 section to our side
                                                                        //then we are horizontal
                    )
                {
                    str = "road_2x2_ew";
                }
                else
                {
                    str = "road_2x2_ns";
                }
            }
            mSpriteState.SetDepth(1.0f);
        }

        // str stays null only for a Size other than 1 or 2; in that case the asset named by
        // SpriteName.AssetPrefix is used.
        if (str != null)
        {
            mSpriteState.SetAsset(str, 0);
            mSpriteState.SetSpriteIndex(0);
        }
        else
        {
            string assetName = SpriteName.AssetPrefix;
            mSpriteState.SetAsset(assetName, 0);
            mSpriteState.SetSpriteIndex(0);
        }

        // Position is recomputed from mCell on each call, so a changed Cell shows on screen only
        // after UpdateSprite.
        Vector3 position = World.GetInstance().GridToWorldPosition(mCell.x, mCell.y);
        transform.position = position;
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }

    public void DebugDraw()
    {
        
    }

    public virtual void Tint(Color color)
    {
        mSpriteState.SetTint(SpriteLayer.All, color);
    }

    public virtual void Hide()
    {
        mSpriteState.Hide();
    }

    public virtual void Show()
    {
        mSpriteState.Show();
    }

    public Vector2 Cell
    {
        get { return mCell; }
        set { mCell = value; }
    }
    
    public int Size
    {
        get { return mSize; }
        set { mSize = value; }
    }

    /// <summary>
    /// Returns the internal array itself, so its entries change whenever UpdateNeighbors runs
    /// again.
    /// </summary>
    public Road[] Neighbors
    {
        get { return mNeighbors; }
    }

    public int NumLargerConnections
    {
        get { return mNumLargerConnections; }
    }

    public int NumSimilarConnections
    {
        get { return mNumSimilarConnections; }
    }

    public bool HasNorthSimilarConnection
    {
        get { return mHasNorthSimilarConnection; }
    }

    public bool HasEastSimilarConnection
    {
        get { return mHasEastSimilarConnection; }
    }

    public bool HasSouthSimilarConnection
    {
        get { return mHasSouthSimilarConnection; }
    }

    public bool HasWestSimilarConnection
    {
        get { return mHasWestSimilarConnection; }
    }
	
}
