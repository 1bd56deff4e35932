/*
 * Animates a marker along a path. It tweens one of two carrier objects, Target for world space and
 * UITarget for UI space, from a start position to an end position, and the base indicator follows
 * that carrier. A path can run from one entity to another, from an entity to a point, or through a
 * list of points. Each tween's finish calls OnFinished. That either queues the next list segment
 * after a short interval, queues a replay after a loop delay, or raises MovementCompleted; Update
 * counts those delays down and starts the next tween. The Show overloads call SetTarget, Reset and
 * then SetupTweens, so Awake must have run to cache the fader and wire the callbacks.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class UiMovementIndicator : UiIndicator
{
    /// <summary>
    /// Carrier moved in world space; Awake reparents it under the world object.
    /// </summary>
    public GameObject Target;
    /// <summary>
    /// Carrier moved in UI space; Awake reparents it under the UI root.
    /// </summary>
    public GameObject UITarget;

    /// <summary>
    /// Whichever carrier SetTarget selected. Show and Hide toggle it active, and the base class
    /// follows it.
    /// </summary>
    private GameObject mCurrentTarget;

    private TweenPosition mTweenPosition;
    private TweenRotation mTweenRotation;
    /// <summary>
    /// Alpha tween on the sprite; point-list paths fade it in on the first segment and out on the
    /// last.
    /// </summary>
    private TweenAlpha mSpriteFader;
    
    private MovementType mMovementType;
    private bool mLooping;
    /// <summary>
    /// Countdown in seconds before a looping path replays; zero or below means no replay is
    /// pending.
    /// </summary>
    private float mLoopDelay;

    public event MovementCompletedEventHandler MovementCompleted;
    /// <summary>
    /// Base duration of one segment in seconds, divided by Speed: a Speed of 2 gives 0.5 s per
    /// segment.
    /// </summary>
    private static readonly int kDefaultDuration = 1;
    private static readonly float kDefaultLoopDelaySeconds = 0.5f;
    /// <summary>
    /// Pause between consecutive point-list segments.
    /// </summary>
    private static readonly float kDefaultIntervalDelaySeconds = 0.1f;

    public event LoopEndedEventHandler LoopEnded;
    public event PointIntervalReachedEventHandler PointIntervalReached;

    public UiMovementIndicator()
    {
        Speed = 1.0f;
        StartAngle = 0.0f;
        EndAngle = 0.0f;
    }

    public enum MovementIndicatorTargetType
    {
        UI,
        World
    }

    public enum MovementType
    {
        EntityToEntity,
        EntityToPoint,
        PointList
    }

    [Flags]
    public enum EntityOptions
    {
        None = 0,
        TargetStackTop = 1 << 0,
        /// <summary>
        /// Every one of the low 16 bits is set; TargetStackTop is the only named single flag.
        /// </summary>
        All = 0xFFFF
    }

    public delegate void MovementCompletedEventHandler(UiMovementIndicator sender);
    public delegate void PointIntervalReachedEventHandler(UiMovementIndicator sender, Vector3 worldPosition);
    public delegate void LoopEndedEventHandler(UiMovementIndicator sender);

    protected void OnMovementCompleted()
    {
        if (MovementCompleted != null)
        {
            MovementCompleted(this);
        }
    }

    protected void OnLoopEnded()
    {
        if (LoopEnded != null)
        {
            LoopEnded(this);
        }
    }

    protected void OnPointIntervalReachedEnded(Vector3 worldPosition)
    {
        if (PointIntervalReached != null)
        {
            PointIntervalReached(this, worldPosition);
        }
    }

    public void Awake()
    {
        // set movement target's parent to avoid conflicts or weird stuff like rotation
        Target.transform.parent = World.Instance.transform;
        UITarget.transform.parent = UIRoot.transform;

        // Both carriers report their finish to OnFinished, whichever one is in use.
        Target.gameObject.GetComponent<TweenPosition>().SetOnFinished(new EventDelegate.Callback(OnFinished));
        UITarget.gameObject.GetComponent<TweenPosition>().SetOnFinished(new EventDelegate.Callback(OnFinished));

        mSpriteFader = Sprite.GetComponent<TweenAlpha>();

        // No carrier is selected yet, so this only clears the base show flag and hides the sprite.
        Hide();
    }

    public void StartLoop()
    {
        // Only sets the flag; a replay is scheduled when the current run finishes in OnFinished.
        mLooping = true;
    }

    public void EndLoop()
    {
        // Has no effect unless looping. It raises LoopEnded rather than MovementCompleted.
        if (mLooping)
        {
            mLooping = false;
            Reset();
            Hide();

            OnLoopEnded();
        }
    }

    public void Show(EntityBase startEntity, EntityBase endEntity, EntityOptions startOptions = EntityOptions.None, EntityOptions endOptions = EntityOptions.None)
    {
        SetTarget(MovementIndicatorTargetType.World);

        gameObject.SetActive(true);
        Reset();

        // The entities and options are stored so the loop branch in Update can rebuild the same
        // tweens.
        mStartEntity = startEntity;
        mEndEntity = endEntity;
        mStartOptions = startOptions;
        mEndOptions = endOptions;
        mMovementType = MovementType.EntityToEntity;

        SetupTweens(startEntity, endEntity, startOptions, endOptions);
    }

    public void Show(EntityBase startEntity, Vector3 to, EntityOptions startOptions = EntityOptions.None)
    {
        SetTarget(MovementIndicatorTargetType.World);

        gameObject.SetActive(true);
        Reset();

        mStartEntity = startEntity;
        mEndPoint = to;
        mStartOptions = startOptions;
        mMovementType = MovementType.EntityToPoint;

        SetupTweens(startEntity, to, startOptions);
    }

    public void Show(List<Vector3> pointList, MovementIndicatorTargetType targetType = MovementIndicatorTargetType.World)
    {
        SetTarget(targetType);

        gameObject.SetActive(true);
        Reset();

        // With fewer than two points no tween starts, and the previous movement type and list are
        // kept.
        if (pointList.Count > 1)
        {
            mMovementType = MovementType.PointList;
            mPointList = pointList;
            // The index is the end point of the current segment, so the first segment runs from
            // point 0 to point 1.
            mPointListIndex = 1;

            SetupTweens(pointList[0], pointList[1]);

            mSpriteFader.ResetToBeginning();
            mSpriteFader.PlayForward();
        }
    }

    override public void Update()
    {
        base.Update();

        // mIntervalDelay is set by OnFinished after a non-final segment and, once it runs out, the
        // next segment starts.
        if (mMovementType == MovementType.PointList && mIntervalDelay > 0)
        {
            mIntervalDelay -= World.DeltaTime;
            if (mIntervalDelay <= 0)
            {
                mPointListIndex++;
                if (mPointListIndex >= mPointList.Count)
                {
                    // Wraps back to the first segment if the index passes the end of the list.
                    mPointListIndex = 1;
                }

                SetupTweens(mPointList[mPointListIndex - 1], mPointList[mPointListIndex]);

                // Fading out during the final segment means the sprite reaches zero alpha as the
                // path ends. With 3 points, the segment 0 to 1 leaves index 1 (1 + 1 < 3), and the
                // next segment, 1 to 2, is the last one (2 + 1 >= 3).
                if (IsLastPoint())
                {
                    mSpriteFader.PlayReverse();
                }
            }
        }

        if (mLooping && mLoopDelay > 0)
        {
            mLoopDelay -= World.DeltaTime;
            // Replays the stored movement once the loop delay runs out. Reset is not called here,
            // so the sprite alpha is left as the last run ended.
            if (mLoopDelay <= 0)
            {
                switch (mMovementType)
                {
                    case MovementType.EntityToEntity:
                        SetupTweens(mStartEntity, mEndEntity, mStartOptions, mEndOptions);
                        break;
                    case MovementType.EntityToPoint:
                        SetupTweens(mStartEntity, mEndPoint, mStartOptions);
                        break;
                    case MovementType.PointList:
                        mPointListIndex = 1;
                        if (mPointList.Count > 1)
                        {
                            SetupTweens(mPointList[0], mPointList[1]);
                            mSpriteFader.PlayForward();
                        }
                        break;
                    default:
                        // Do nothing.
                        break;
                }
            }
        }
    }

    public bool IsLooping { get { return mLooping; } }

    public float Speed { get; set; }
    public float StartAngle { get; set; }
    public float EndAngle { get; set; }

    private void SetTarget(MovementIndicatorTargetType type)
    {
        // UI targets use UITarget and world targets use Target.
        mCurrentTarget = (type == MovementIndicatorTargetType.UI) ? UITarget : Target;

        mTweenPosition = mCurrentTarget.GetComponent<TweenPosition>();
        mTweenRotation = mCurrentTarget.GetComponent<TweenRotation>();

        // Going through the TargetObject setter makes the base class track the carrier and pick
        // its camera.
        TargetObject = mCurrentTarget;
    }

    private void SetupTweens(EntityBase startEntity, EntityBase endEntity, EntityOptions startOptions, EntityOptions endOptions)
    {
        Vector3 startPosition = GetPositionFromEntity(startEntity, startOptions);
        Vector3 endPosition = GetPositionFromEntity(endEntity, endOptions);

        SetupTweens(startPosition, endPosition);
    }

    private void SetupTweens(EntityBase startEntity, Vector3 to, EntityOptions startOptions)
    {
        Vector3 startPosition = GetPositionFromEntity(startEntity, startOptions);

        SetupTweens(startPosition, to);
    }

    private void SetupTweens(Vector3 from, Vector3 to)
    {
        // A Speed of zero or below falls back to the 1 s default instead of dividing by it.
        if (Speed > 0)
        {
            mTweenPosition.duration = kDefaultDuration / Speed;
            mTweenRotation.duration = kDefaultDuration / Speed;
        }
        else
        {
            mTweenPosition.duration = mTweenRotation.duration = kDefaultDuration;
        }

        mTweenPosition.from = from;
        mTweenPosition.to = to;
        mTweenPosition.style = UITweener.Style.Once;
        // Style Once plays the tween a single time; resetting first restarts it from the new start
        // position.
        mTweenPosition.ResetToBeginning();
        mTweenPosition.PlayForward();


        // Rotation is tweened only around z, from StartAngle to EndAngle in degrees.
        mTweenRotation.from = new Vector3(0.0f, 0.0f, StartAngle);
        mTweenRotation.to = new Vector3(0.0f, 0.0f, EndAngle);
        mTweenRotation.style = UITweener.Style.Once;
        mTweenRotation.ResetToBeginning();
        mTweenRotation.PlayForward();

        // Reactivates the carrier, which the previous finish may have hidden.
        Show();
    }

    protected override void UpdateWidgetPanel(UIWidget uiwidget)
    {
        // do not make the widget's panel the same as the target's, which will cause the indicator 
        // to not render because it is clipped
    }

    // reimplemented to rotate the object at a tangent, not towards the edges of the camera
    protected override void OnUpdateOffscreenRotation(float theta)
    {
        // rotate the indicator towards the target position as if it is sitting on the edge of the screen
        gameObject.transform.rotation = Quaternion.AngleAxis((Mathf.Rad2Deg * theta) - 90, Vector3.forward);
    }

    // tween rotation does not rotate the gameobject if it is onscreen
    protected override void OnUpdateOnscreenRotation()
    {
        // Follows the rotation tween's current value, so the marker turns from StartAngle to
        // EndAngle while it moves.
        gameObject.transform.rotation = mTweenRotation.value;
    }

    public override void Show()
    {
        base.Show();

        if (mCurrentTarget)
        {
            mCurrentTarget.SetActive(true);
        }
    }

    public override void Hide()
    {
        base.Hide();

        if (mCurrentTarget)
        {
            // Deactivating the carrier also makes the base Update hide the sprite, because the
            // target is no longer active in the hierarchy.
            mCurrentTarget.SetActive(false);
        }
    }

    // reset the animations so that they can play again
    public void Reset()
    {
        // Stopping all three tweens keeps a finished or half-finished run from firing OnFinished
        // into the new setup. mLooping is left unchanged.
        mSpriteFader.enabled = mTweenPosition.enabled = mTweenRotation.enabled = false;
        mIntervalDelay = 0.0f;
        mLoopDelay = 0.0f;
        mPointListIndex = 0;
        Sprite.alpha = 1.0f;
    }

    private Vector3 GetPositionFromEntity(EntityBase entity, EntityOptions options = EntityOptions.None)
    {
        // By default the position is the entity's center cell plus its render offset on the grid.
        Vector2 tilePos = entity.EntityState.CenterCell;
        Vector2 renderOffset = entity.EntityState.RenderOffset;

        // special case for targeting buildings with options
        if ((options & EntityOptions.TargetStackTop) != 0 && entity is BuildingBase)
        {
            BuildingBase targetBuilding = entity as BuildingBase;
            // With TargetStackTop, a building that is the base of a stack is targeted at its
            // current cell plus the definition's stack center instead.
            if (targetBuilding.GetStackType() == BuildingBase.StackType.StackType_Base)
            {
                tilePos = targetBuilding.EntityState.CurrentCell;
                renderOffset = targetBuilding.EntityDefinition.StackCenter;
            }
        }

        return World.GetInstance().GridToWorldPosition(tilePos + renderOffset);
    }

    private void OnFinished()
    {
        if (mMovementType == MovementType.PointList && !IsLastPoint())
        {
            mIntervalDelay = kDefaultIntervalDelaySeconds;
            // Reports the point just reached, the end point of the finished segment.
            OnPointIntervalReachedEnded(mPointList[mPointListIndex]);
        }
        else
        {
            Hide();

            // The finished path either raises MovementCompleted or, when looping, waits 0.5 s
            // before Update replays it.
            if (!mLooping)
            { // it is our responsibility to check if this should repeat not the signalee's
                OnMovementCompleted();
            }
            else
            { // add a delay so that it does not be too spazzy which the tween loops
                mLoopDelay = kDefaultLoopDelaySeconds;
            }
        }
    }

    private bool IsLastPoint()
    {
        // True when the current segment ends at the last point, and false when there is no list.
        return mPointList != null && mPointListIndex + 1 >= mPointList.Count;
    }

    private EntityBase mStartEntity;
    private EntityBase mEndEntity;
    EntityOptions mStartOptions;
    EntityOptions mEndOptions;
    Vector3 mEndPoint;
    /// <summary>
    /// Points of the current point-list path. The first segment starts at index 0.
    /// </summary>
    private List<Vector3> mPointList;
    private int mPointListIndex;
    private float mIntervalDelay;
}
