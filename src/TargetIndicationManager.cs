using System;
using System.Collections.Generic;

using UnityEngine;
/*
 * Visual indications of targets decisions, as per team request. Shows the current path
 * solution as alternating aesthetically appealing objects. Target is indicated with a
 * crosshairs.
 */
public class TargetIndicationManager : MonoBehaviour {

    public World World;
    public PrefabGameObjectPool TargetIndicationParticlePool;

    /// <summary>
    /// Gives some time for the objects to be loaded and initialized.
    /// </summary>
    private static readonly int kInitialTargetFrameDelay = 15;

    /// <summary>
    /// Options for the drawing the target path.
    /// </summary>
    [Flags]
    public enum TargetIndicationOptions : uint
    {
        None = 0x0000,

        /// <summary>
        /// Target indication will stop when the entity has reached its target. Also removes the behaviour from the entity.
        /// </summary>
        TargetOnce = (1 << 0),

        /// <summary>
        /// The "footprint" of current path to the target will be animated.
        /// This will not by default ignore any future changes in target (the animation will restart) but 
        /// the path solution will not be recalculated.
        /// </summary>
        AnimatePathSolution = (1 << 1),

        /// <summary>
        /// Overrides the default animation behaviour and will ignore any path re-calculations.
        /// </summary>
        IgnorePathRecalculations = (1 << 2),

        /// <summary>
        ///  Unregisters the entity if potential target indications will not being returned
        ///  through the set target method.
        /// </summary>
        UnregisterOnTarget = (1 << 3),

        All = 0xFFFFFFFF
    }

    /// <summary>
    /// Per-entity state: options, the delay countdown, the last target and at most one live path
    /// animation.
    /// </summary>
    private class TargetIndicationEntityEntry
    {
        /// <summary>
        /// Current animation for the target indication.
        /// </summary>
        private PathAnimation mCurrentAnimation;

        /// <summary>
        /// The countdown starts at kInitialTargetFrameDelay, so a new entry waits that many manager
        /// updates before its animation may start.
        /// </summary>
        public TargetIndicationEntityEntry(EntityBase entity, TargetIndicationOptions options)
        {
            Entity = entity;
            Options = options;

            InitialTargetFrameCounter = kInitialTargetFrameDelay;
        }
        public void Clear()
        {
            CurrentTarget = null;
            CurrentAnimation = null;
        }
        public EntityBase Entity { get; private set; }
        
        public TargetIndicationOptions Options { get; set; }

        public int InitialTargetFrameCounter { get; set; }

        public EntityBase CurrentTarget { get; set; }

        /// <summary>
        /// Current animation for the target indication.
        /// </summary>
        public PathAnimation CurrentAnimation
        {
            get { return mCurrentAnimation; }

            // Always clear the current animation reference when 
            // setting to a new animation object.
            set
            {
                if( mCurrentAnimation != null )
                    mCurrentAnimation.Clear();

                mCurrentAnimation = value;
            }
        }
    }

    /// <summary>
    /// Animation of target path.
    /// </summary>
    private class PathAnimation
    {
        private TargetIndicationManager mTargetIndicationManager;
        private TargetIndicationEntityEntry mEntityEntry;
        private EntityBase mEntity;
        private PathFinder mPathfinder; 

        private List<Vector2> mSolution;
        private int mCurrentNodeIndex;
        private float mNodeAdvanceTimer;
        private bool mWaitingForSolution;
        private bool mIsAnimationStarted;

        private Queue<TargetIndicationParticle> mNodeParticles;

        public PathAnimation( TargetIndicationManager targetIndicationManager, TargetIndicationEntityEntry entry)
        {
            mTargetIndicationManager = targetIndicationManager;
            mNodeParticles = new Queue<TargetIndicationParticle>();
            mSolution = new List<Vector2>();
            mEntityEntry = entry;
            mEntity = entry.Entity;
            mPathfinder = mEntity.EntityState.PathFinder;

            // SolutionReset stays subscribed until Clear, unless StartAnimation drops it for
            // IgnorePathRecalculations.
            mPathfinder.SolutionReset += new PathFinder.PathFindSolutionResetEventHandler(PathFinder_SolutionReset);

            mIsAnimationStarted = false;

            Reset();
        }

        public void StartAnimation()
        {
            mIsAnimationStarted = true;

            // Once a solution is held, later found solutions are ignored; without one, the
            // SolutionFound handler stays hooked until the first one arrives.
            if(mPathfinder.HasSolution)
                mPathfinder.SolutionFound -= new PathFinder.PathFindSolutionFoundEventHandler(PathFinder_SolutionFound);

            if((mEntityEntry.Options & TargetIndicationOptions.IgnorePathRecalculations) != 0)
                mPathfinder.SolutionReset -= new PathFinder.PathFindSolutionResetEventHandler(PathFinder_SolutionReset);
        }

        public void Update()
        {
            // Nothing happens until StartAnimation and a non-empty solution; node 0 is placed at
            // once, later nodes wait for the timer.
            if(mIsAnimationStarted && mSolution.Count > 0)
            {
                if(mCurrentNodeIndex == 0)
                    AdvanceNode();
                else
                {
                    mNodeAdvanceTimer += World.DeltaTime;

                    // With 40 moves per second, kPathNodeAdvanceTime is 0.025 s, so a 20-node path
                    // takes about half a second.
                    if(mNodeAdvanceTimer >= kPathNodeAdvanceTime)
                    {
                        mNodeAdvanceTimer = 0.0f;
                        AdvanceNode();
                    }
                }
            }
        }

        public bool IsComplete()
        {
            // Complete only after every node has been placed; an empty solution never completes,
            // so the reticle is never shown for it.
            return !mWaitingForSolution && mIsAnimationStarted && mSolution.Count > 0 && !(mCurrentNodeIndex < mSolution.Count);
        }

        public bool IsStarted()
        {
            return mIsAnimationStarted;
        }

        /// <summary>
        /// Resets animation progress and recalculates animation path.
        /// </summary>
        public void Reset()
        {
            mCurrentNodeIndex = 0;
            mNodeAdvanceTimer = 0.0f;
            // Stays true when the pathfinder has no solution yet, which keeps IsComplete false
            // until SolutionFound triggers another Reset.
            mWaitingForSolution = true;

            // Remove all the nodes currently in the queue
            while(mNodeParticles.Count > 0)
                mTargetIndicationManager.RemovePathParticle(mNodeParticles.Dequeue());

            mNodeParticles.Clear();

            if(mPathfinder.HasSolution)
            {
                mSolution.Clear();

                foreach (var node in mPathfinder.Solution)
                {
                    mSolution.Add(node.GetCellCentre());   
                }

                mWaitingForSolution = false;
            }
            // Removing before adding keeps at most one SolutionFound subscription, even though
            // Reset runs many times.
            if(!mIsAnimationStarted)
            {
                mPathfinder.SolutionFound -= new PathFinder.PathFindSolutionFoundEventHandler(PathFinder_SolutionFound);
                mPathfinder.SolutionFound += new PathFinder.PathFindSolutionFoundEventHandler(PathFinder_SolutionFound);
            }
        }

        public void Clear()
        {
            if( mPathfinder != null )
            {
                mPathfinder.SolutionFound -= new PathFinder.PathFindSolutionFoundEventHandler(PathFinder_SolutionFound);
                mPathfinder.SolutionReset -= new PathFinder.PathFindSolutionResetEventHandler(PathFinder_SolutionReset);                
            }

            // After Clear the solution list is null, so Update, Reset or IsComplete must not be
            // called on this object again.
            mEntity = null;
            mPathfinder = null;
            mSolution = null;

            while(mNodeParticles.Count > 0)
                mTargetIndicationManager.RemovePathParticle(mNodeParticles.Dequeue());
                
            mNodeParticles.Clear();
        }

        private void AdvanceNode()
        {
            // Remove last
            if(mCurrentNodeIndex > 0 && mNodeParticles.Count > 0)
            {
                TargetIndicationParticle oldParticle = mNodeParticles.Dequeue();
                mTargetIndicationManager.RemovePathParticle(oldParticle);
            }

            // Add node
            if(mCurrentNodeIndex < mSolution.Count)
            {
                Vector2 node = mSolution[mCurrentNodeIndex];
                mCurrentNodeIndex++;
                TargetIndicationParticle newParticle = mTargetIndicationManager.AddPathParticle(mEntity, node);
                // The pool may return null when empty; that node is skipped but the index still
                // advances.
                if( newParticle != null )
                    mNodeParticles.Enqueue(newParticle);
            }
        }

        private void PathFinder_SolutionFound(EntityState sender)
        {
            // Unsubscribing before Reset keeps this handler from firing twice, since Reset
            // resubscribes only when the animation has not started.
            mPathfinder.SolutionFound -= new PathFinder.PathFindSolutionFoundEventHandler(PathFinder_SolutionFound);

            Reset();
        }

        private void PathFinder_SolutionReset(EntityState sender)
        {
            mSolution.Clear();

            Reset();
        }
    }
    private Dictionary<EntityBase, TargetIndicationEntityEntry> mEntityList;

    /// <summary>
    /// Cell moves per second along the path.
    /// </summary>
    private static readonly float kPathNodeTravelSpeed = 40.0f; // moves / sec
    private static readonly float kPathNodeAdvanceTime = 1.0f / kPathNodeTravelSpeed; 

    public TargetIndicationManager()
    {
        mEntityList = new Dictionary<EntityBase, TargetIndicationEntityEntry>();
    }
    public void RegisterEntity(EntityBase entity, TargetIndicationOptions options = TargetIndicationOptions.None)
    {
        if(!mEntityList.ContainsKey(entity))
        {
            mEntityList.Add(entity, new TargetIndicationEntityEntry(entity, options));
            SetupInitialTarget(entity);
        }
        else
            mEntityList[entity].Options = options;
    }
    public void UnregisterEntity(EntityBase entity)
    {
        if( mEntityList.ContainsKey(entity))
        {
            entity.EntityState.EntityTargetChanged -= new EntityState.EntityTargetChangedEventHandler(EntityState_EntityTargetChanged);
            mEntityList[entity].Clear();
            mEntityList.Remove(entity);
        }
    }
    public void Update()
    {
        // Unregistering inside this loop, through ShowTargetIndication and UnregisterOnTarget,
        // changes mEntityList, so a copy of the entries is enumerated.
        foreach(var indication in new List<TargetIndicationEntityEntry>(mEntityList.Values))
        {
            EntityBase entity = indication.Entity;
            if(indication.InitialTargetFrameCounter > 0)
            {
                indication.InitialTargetFrameCounter--;
                // When the delay ends, an animation built during the delay is started; one made
                // later is started when it is created.
                if(indication.InitialTargetFrameCounter <= 0)
                {
                    if(indication.CurrentAnimation != null)
                        indication.CurrentAnimation.StartAnimation();
                }
            }
            else
            {
                PathAnimation animation = indication.CurrentAnimation;

                if(animation != null)
                {
                    animation.Update();

                    if(animation.IsComplete())
                    {
                        animation.Clear();
                        // Clear has already run, and the setter clears it a second time when it is
                        // replaced with null.
                        indication.CurrentAnimation = null;

                        ShowTargetIndication(indication.Entity, indication.CurrentTarget);
                    } 
                }
            }
        }
    }

    /// <summary>
    /// Entities may have already set their target before registering, so an initial target needs
    /// to be set at registration.
    /// </summary>
    private void SetupInitialTarget(EntityBase entity)
    {
        entity.EntityState.EntityTargetChanged += new EntityState.EntityTargetChangedEventHandler(EntityState_EntityTargetChanged);
        
        // repurpose the target handler
        EntityBase target = null != entity.EntityState.TargetEntity ? entity.EntityState.TargetEntity : entity.EntityState.Home;

        HandleTargetChange(entity, target);
    }
    private void HandleTargetChange(EntityBase entity, EntityBase target)
    {
        // A null target is ignored and keeps the previous target and animation.
        if(target != null && mEntityList.ContainsKey(entity))
        {
            //
            // Create selected animation or effect and store it for updating
            //

            TargetIndicationEntityEntry entry = mEntityList[entity];

            entry.CurrentTarget = target;

            TargetIndicationOptions options = entry.Options;
            if((options & TargetIndicationOptions.AnimatePathSolution) != 0)
                CreatePathAnimation(mEntityList[entity]);
            else
                ShowTargetIndication(entity, target);
        }
    }

    private void CreatePathAnimation(TargetIndicationEntityEntry entry)
    {
        PathAnimation animation = new PathAnimation(this, entry);
        
        // An animation made after the delay starts at once, so retargeting after the delay does not wait
        // for the frame countdown again.
        if(entry.InitialTargetFrameCounter <= 0)
            animation.StartAnimation();

        entry.CurrentAnimation = animation;
    }


    private void ShowTargetIndication(EntityBase entity, EntityBase target)
    {
        if(mEntityList.ContainsKey(entity))
        {
            TargetIndicationOptions options = mEntityList[entity].Options;

            CreateTargetEffect(target);

            // TargetOnce stops further target events but keeps the entry; UnregisterOnTarget
            // removes the entry entirely.
            if((options & TargetIndicationOptions.TargetOnce) != 0)
                entity.EntityState.EntityTargetChanged -= new EntityState.EntityTargetChangedEventHandler(EntityState_EntityTargetChanged);

            if((options & TargetIndicationOptions.UnregisterOnTarget) != 0)
                UnregisterEntity(entity);

        }
    }

    private void CreateTargetEffect(EntityBase target)
    {
        if(null != target)
        {
            GameObject reticle = World.VFX.CreateTargetEntityReticle();
            if (reticle != null)
                reticle.transform.position = global::World.GetInstance().GridToWorldPosition(target.EntityState.CenterCell);
        }
    }

    private TargetIndicationParticle AddPathParticle(EntityBase entity, Vector2 node)
    {
        TargetIndicationParticle indication = TargetIndicationParticlePool.Fetch<TargetIndicationParticle>();

        if (null != indication)
            indication.transform.localPosition = World.GridToWorldPosition(node);
        
        return indication;
    }

    private void RemovePathParticle(TargetIndicationParticle particle)
    {
        // HACK: directly access the animation component attached to the particle objects
        particle.GetComponent<AnimateFadeOut>().StartAnimation();

        TargetIndicationParticlePool.Release(particle.gameObject, 1.0f);
    }

    private void EntityState_EntityTargetChanged(EntityBase sender, EntityBase oldTarget, EntityBase newTarget, System.EventArgs e)
    {
        HandleTargetChange(sender, newTarget);
    }
}
