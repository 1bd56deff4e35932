/// <summary>
/// Issues entity ids from three ranges: volatile 1..4000, deterministic volatile 4001..5000, and
/// unique ids from 5001 up.
/// </summary>
public class IdManager
{
    public const long ID_INVALID = 0;

    private const long DETERMINISTIC_VOLATILE_START = 4000;

    private const long MAX_VOLATILE_ID = 5000;

    // IDs should always be unique for the lifetime of a game
    // and start above the volatile id ranges
    private long mNextId = MAX_VOLATILE_ID + 1;

    // VolatileIDs are increasing IDs not guaranteed to be unique and should
    // only be used in circumstances that the game can recover from if an id collision
    // occurs.
    private long mNextVolatileId = 1;

    // Deterministic Volatile Ids will always be the same per session as they always
    // start from the same point.
    private long mNextDeterministicVolatileId = DETERMINISTIC_VOLATILE_START + 1;

    public long NextId
    {
        get
        {
            return mNextId;
        }
        set
        {
            // Setting ID_INVALID is ignored so a missing saved counter cannot reset ids to 0.
            if (value != ID_INVALID)
            {
                mNextId = value;
            }
        }
    }

    public long AssignId()
    {
        return mNextId++;
    }

    public long AssignVolatileId()
    {
        long newId = mNextVolatileId++;
        // Wraps after handing out 4000, so the next call returns 1 again.
        if (mNextVolatileId > DETERMINISTIC_VOLATILE_START)
        {
            ResetVolatileIds();
        }
        return newId;
    }

    public void ResetVolatileIds()
    {
        mNextVolatileId = 1;
    }

    public long AssignDeterministicVolatileId()
    {
        long newId = mNextDeterministicVolatileId++;
        // After 5000 is handed out the counter returns to 4001.
        if (mNextDeterministicVolatileId > MAX_VOLATILE_ID)
        {
            mNextDeterministicVolatileId = DETERMINISTIC_VOLATILE_START + 1;
        }
        return newId;
    }

    public void ResetDeterministicVolatileIds()
    {
        mNextDeterministicVolatileId = DETERMINISTIC_VOLATILE_START + 1;
    }
}
