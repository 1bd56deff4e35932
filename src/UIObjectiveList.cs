/*
 * Shows the scrolling list of objectives as pooled item objects inside a grid, animating in and
 * out with scale, alpha and position tweens over a standard scrim. Show fills the items from the
 * last ObjectiveManager passed to UpdateObjectives, marks every objective viewed and hooks drag
 * events; Hide reverses the tweens and unhooks them. Tween completion must call OnAnimateComplete,
 * which settles the state and runs the hide callback. Update applies a deferred scroll reset, ends
 * a centering pass once the view is pulled back within bounds, and plays a tick each time the
 * panel scrolls one item height.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using TorviVia;

public class UIObjectiveList : UiScreenBase
{
	public UIWidget ObjectiveListWidget;
	public TweenScale ScaleTween;
	public TweenAlpha AlphaTweenList;
	public TweenPosition PositionTweenList;
	/// <summary>
	/// Preplaced items, taken into the cache on the first Show; items beyond this count are
	/// instantiated from the prefab.
	/// </summary>
	public UIObjectiveListItem[] ObjectiveListItemPool;
	public UIScrollView ScrollView;
	public UIGrid ScrollListContainerGrid;
	public GameObject ObjectiveListItemPrefab;

	/// <summary>
	/// Lists with this many objectives or fewer are reset to the top on Show, and centering on an
	/// item happens only when there are more.
	/// </summary>
	private static int NUM_VISIBLE_LIST_ITEMS = 4;	
	/// <summary>
	/// Null until the first Show, and UpdateObjectives only repopulates once it exists.
	/// </summary>
	private List<GameObject> mObjectiveListItemCache;
	private Action mOnHideCompleteCallback;
	public UICenterOnChild ScrollViewCenterOnChild;

	private ObjectiveManager mObjectiveManager;
	private bool mShouldResetScrollView = false;
	private ScrimManagerController mScrimManager;
	private bool mFocusingItem = false;
	
	/// <summary>
	/// Panel y from the previous frame; the change per frame feeds the tick accumulator
	/// mScrollPosY.
	/// </summary>
	private float mLastScrollPosY;
	private float mScrollPosY = 0f;
	/// <summary>
	/// Height of the first pooled item's widget, read once in InitComponentCaches and used as the
	/// scroll distance per tick.
	/// </summary>
	private float mItemHeight = 0;
	
	public void Show()
	{
		InitComponentCaches();
		mShouldResetScrollView = false;
		// Must repopulate before scrollview reset or scrollview bounds won't get calculated and we'll automatically
		// have it go into spring back mode
		if(mObjectiveManager != null)
		{
			int numObjectives = mObjectiveManager.GetObjectiveCount();
			if (numObjectives <= NUM_VISIBLE_LIST_ITEMS)
			{
				ScrollView.ResetPosition();
				mShouldResetScrollView = true;
			}
			Repopulate(mObjectiveManager);
			MarkObjectivesAsViewed();
			mObjectiveManager.RefreshObjectives();
			mObjectiveManager.ClearPriorityObjective();
		}
		this.gameObject.SetActive(true);
		// The grid is laid out again after activation, then a short list is reset a second time,
		// and Update resets it once more on the next frame.
		ScrollListContainerGrid.Reposition();
		if(mShouldResetScrollView)
		{
			ScrollView.ResetPosition();
		}
		ScrollView.RestrictWithinBounds(true);
		AnimateIn();
		
		// Paired with the removals in Hide.
		ScrollView.onDragFinished += this.OnDragFinished;
		ScrollView.onDragStarted += this.OnDragStarted;

		// Baseline, so the first UpdateScrollingSfx call sees no movement from opening.
		mLastScrollPosY = ScrollView.panel.transform.localPosition.y;
	}


	override public void Hide()
	{
		base.Hide();
		AnimateOut();
		
		ScrollView.onDragFinished -= this.OnDragFinished;
		ScrollView.onDragStarted -= this.OnDragStarted;
	}

	public void SetAnimOutCompleteCallback(Action onHideCompleteCallback)
	{
		mOnHideCompleteCallback = onHideCompleteCallback;
	}
	
	private void AnimateIn()
	{
		// Not necessary to wait for asynch callback as animations could be interrupted... copying our existing app for the
		// time being and keeping watch for any issues in this area.
		if ((AnimationState == UiAnimationStateBasic.HIDDEN) || (AnimationState == UiAnimationStateBasic.ANIMATING_OUT))
		{
			// Only starts from HIDDEN or ANIMATING_OUT, so a Show during a hide turns it around,
			// while a Show when already in or shown changes nothing here.
			AnimationState = UiAnimationStateBasic.ANIMATING_IN;
			DispatchAnimationState();
			ObjectiveListWidget.alpha = 0;
			ObjectiveListWidget.alpha = 0;
			this.gameObject.SetActive(true);
			ScaleTween.PlayForward();
			AlphaTweenList.PlayForward();
			PositionTweenList.PlayForward();
			
			if( null == mScrimManager )
			{
				// The scrim controller is found once through the content manager and reused by
				// AnimateOut, which skips the scrim if AnimateIn never ran.
				mScrimManager = GameObject.Find("UIContentManager").GetComponent<UiContentManager>().GetUiContent(UiContentManager.UiContentId.CONTENT_SCRIM_MANAGER).GetComponent<ScrimManagerController>();
			}
			mScrimManager.ShowScrim(ScrimType.Standard);
		}
	}
	
	private void AnimateOut()
	{
		if ((AnimationState == UiAnimationStateBasic.SHOWN) || (AnimationState == UiAnimationStateBasic.ANIMATING_IN))
		{
			AnimationState = UiAnimationStateBasic.ANIMATING_OUT;
			DispatchAnimationState();
			ScaleTween.PlayReverse();
			AlphaTweenList.PlayReverse();
			PositionTweenList.PlayReverse();
			if (null != mScrimManager)
			{
				mScrimManager.HideScrim(ScrimType.Standard);
			}
		}
	}
	
	public void OnAnimateComplete()
	{
		// Any completion outside ANIMATING_OUT is treated as the end of showing. The object is
		// deactivated before HIDDEN is dispatched, so the HUD's listener already sees it inactive.
		if (AnimationState == UiAnimationStateBasic.ANIMATING_OUT)
		{
			this.gameObject.SetActive(false);
			AnimationState = UiAnimationStateBasic.HIDDEN;
			DispatchAnimationState();
			if(mOnHideCompleteCallback != null)
			{
				// The HUD sets this to its ProcessNotifications, so queued notifications resume
				// once the list is fully gone.
				mOnHideCompleteCallback();
			}			
		}
		else
		{
			AnimationState = UiAnimationStateBasic.SHOWN;	
			DispatchAnimationState();
		}
	}
	
	public void Update()
	{
		// Deferred reset requested by Show for short lists, applied one frame after layout.
		if(mShouldResetScrollView)
		{
			mShouldResetScrollView = false;
			ScrollView.ResetPosition();
		}

		if(mFocusingItem)
		{
			// While centering, a true result from RestrictWithinBounds means the view had to be
			// pulled back within bounds. The SpringPanel is then stopped and centering ends.
			if(ScrollView.RestrictWithinBounds(true))
			{
				SpringPanel panel = ScrollView.GetComponent<SpringPanel>();
				if (null != panel)
				{
					panel.enabled = false;
				}
				OnScrollViewCenterFinished();
			}
		}
		UpdateScrollingSfx();
	}
	
	public bool IsActive()
	{
		// Counts every state except HIDDEN, including animating out.
		return AnimationState != UiAnimationStateBasic.HIDDEN;
	}
	
	public void FocusFirstNewObjective()
	{
	}

	public void FocusObjective(Objective focus)
	{
	}
	
	public void FocusFirstClaimableObjective()
	{
		List<Transform> gridItems = ScrollListContainerGrid.GetChildList();

		// Only lists longer than the visible count are centered. The first item in grid order
		// whose level is complete and whose reward is unclaimed is centered on.
		if (gridItems.Count > NUM_VISIBLE_LIST_ITEMS)
		{
			for (int i = 0; i < gridItems.Count; i++)
			{
				UIObjectiveListItem item = gridItems[i].gameObject.GetComponent<UIObjectiveListItem>();
				if (item.Objective.IsCurrentLevelComplete && !item.Objective.IsRewardClaimed)
				{
					mFocusingItem = true;
					ScrollViewCenterOnChild.enabled = true;
					// Removed again in OnScrollViewCenterFinished, which also disables the
					// centering component.
					ScrollViewCenterOnChild.onFinished += this.OnScrollViewCenterFinished;
					ScrollViewCenterOnChild.CenterOn(gridItems[i]);
					break;
				}
			}
		}
	}
	public void UpdateObjectives(ObjectiveManager manager)
	{
		mObjectiveManager = manager;
		if(mObjectiveListItemCache != null)
		{
			// this updates the labels if manager has not been updated automatically
			Repopulate(manager);
		}
	}

	public UIObjectiveListItem GetObjectiveListItemFromObjective(Objective objective)
	{
		// Requires Show to have run first, since the cache is null before then; inactive items
		// left from earlier populations are searched too.
		foreach (GameObject go in mObjectiveListItemCache)
		{
			UIObjectiveListItem component = go.GetComponent<UIObjectiveListItem>();
			if (null != component && component.Objective == objective)
			{
				return component;
			}
		}
		return null;
	}

	private void Repopulate(ObjectiveManager manager)
	{
		// Grows the cache to at least one item per objective, hides them all, then turns on and
		// initializes item i for objective i. Extra cached items stay inactive.
		EnsureMinComponentCacheSize(mObjectiveListItemCache, manager.ObjectiveList.Count, ObjectiveListItemPrefab);

		DeactivateAllButtons();
		List<Transform> gridItems = ScrollListContainerGrid.GetChildList();

		int i = 0;
		foreach(Objective obj in manager.ObjectiveList)
		{
			GameObject prefab = mObjectiveListItemCache[i];
			UIObjectiveListItem btn = prefab.GetComponent<UIObjectiveListItem>();

			btn.Initialize(obj);
			btn.gameObject.SetActive(true);
			gridItems.Add(btn.gameObject.transform);
			i++;
		}
		ScrollListContainerGrid.Reposition();
	}
	
	private void InitComponentCaches()
	{
		if(mObjectiveListItemCache == null)
		{
			mObjectiveListItemCache = new List<GameObject>();
		
			for(int i = 0; i < ObjectiveListItemPool.Length; i++)
			{
				GameObject component = ObjectiveListItemPool[i].gameObject;
				component.transform.parent = ScrollListContainerGrid.gameObject.transform;
				component.GetComponent<UIDragScrollView>().scrollView = ScrollView;
				mObjectiveListItemCache.Add(component);
			}
			
			// Reads the first pooled item, so the pool needs at least one entry.
			mItemHeight = mObjectiveListItemCache[0].GetComponent<UIWidget>().height;
		}
	}

	private void DeactivateAllButtons()
	{
		if (mObjectiveListItemCache != null)
		{
			foreach (GameObject go in mObjectiveListItemCache)
			{
				go.SetActive(false);
			}
		}

		ScrollListContainerGrid.GetChildList().Clear();
	}
	
	private void EnsureMinComponentCacheSize(List<GameObject> cache, int minimum, GameObject prefab)
	{
		// A zero or negative difference creates nothing; for example, a cache of 6 and 9
		// objectives instantiates 3.
		int amountToExpand = minimum - cache.Count;
		for (int i = 0; i < amountToExpand; i++)
		{
			GameObject component = (GameObject)(MonoBehaviour.Instantiate(prefab, new Vector3(0,0,0), Quaternion.identity));
			component.SetActive(false);
			// Parented to the grid with unit scale and zero local position so new items lay out
			// like the pooled ones, and wired to drag this scroll view.
			component.transform.parent = ScrollListContainerGrid.gameObject.transform;
			component.transform.localScale = new Vector3(1, 1, 1);
			component.transform.localPosition = new Vector3(0, 0, 0);
			component.GetComponent<UIDragScrollView>().scrollView = ScrollView;
			cache.Add(component);
		}
	}

	private void UpdateScrollingSfx()
	{
		// Get the amount the list has scrolled by
        float scrollOffset = mLastScrollPosY - ScrollView.panel.transform.localPosition.y;
        mLastScrollPosY = ScrollView.panel.transform.localPosition.y;

		// Add that to the amount scrolled since the last update call
        mScrollPosY += scrollOffset;

		// If we have moved past the scroll amount for one card play a sound and reset
        if(mScrollPosY < 0)
        {
            // Moving the other way restarts from a full item height, so the next tick also comes
            // after 100 units: with -30 per frame the total goes 70, 40, 10, -20, then ticks.
            mScrollPosY = mItemHeight; 
            SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIGenericTick);
        }
        else if(mScrollPosY > mItemHeight)
        {
            mScrollPosY = 0; 
            SundownAudioManager.Instance.PlaySfx(SundownAudioManager.SoundEffect.UIGenericTick);
        }
	}

	private void MarkObjectivesAsViewed()
	{
		// Every objective held by the manager is marked, including those scrolled out of view.
		foreach(Objective objective in mObjectiveManager.ObjectiveList)
		{
			objective.OnObjectiveViewed();
		}
	}

	private void OnScrollViewCenterFinished()
	{
		// Common end of a centering pass, reached from Update, from a drag start or from the
		// centering component's onFinished.
		mFocusingItem = false;
		ScrollViewCenterOnChild.onFinished -= this.OnScrollViewCenterFinished;
		ScrollViewCenterOnChild.enabled = false;
	}
	
	public void OnDragFinished()
	{
	}
	
	public void OnDragStarted()
	{
		// this might be a pretty satisfying interaction and if we recenter in OnDragFinished it looks pretty awful, so we're just going to kill this thing.
		if(ScrollViewCenterOnChild.enabled)
		{
			OnScrollViewCenterFinished();			
		}
	}
}
