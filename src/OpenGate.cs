/*
 * Opens gates when the player clicks them during an active mission, and shows an alert when an
 * already open gate is clicked. Activation and each Update retry locating the UI event proxy,
 * input proxy and messaging widget until all three exist. Deactivation unsubscribes and clears
 * them, so the next activation starts over. Clicks are matched to gates by distance from the
 * gate's center cell plus its render offset.
 */
using TorviVia;
using UnityEngine;
using System.Collections.Generic;

public class OpenGate : ActivatedBehavior
{
    /// <summary>
    /// Touch radius in grid cells. IsMouseOverGate compares squared distances, so a point counts as
    /// over the gate within 4 cells, meaning a squared distance of at most 16.
    /// </summary>
    private const float MIN_TOUCH_DISTANCE = 4f;
    
    public ActiveMission MissionRef;
    
    private World mWorld;
    private UiEventProxy mUiEventProxy;
    private UiInputProxy mUiInputProxy;
    private UiNonInteractiveMessaging mNonInteractiveMessaging;
    /// <summary>
    /// Set only once all three UI references are found. While it is false, Update calls Initialize
    /// every frame.
    /// </summary>
    private bool mIsInitialized = false;
    private bool mInputEnabled = true;

    protected override void OnActivated()
    {
        mWorld = World.GetInstance();
        Initialize();
    }

    protected override void OnDeactivated()
    {
        if (mUiEventProxy != null)
        {
            mUiEventProxy.InputDisabled -= OnUiInputDisabled;
            mUiEventProxy.InputEnabled -= OnUiInputEnabled;
            mUiEventProxy = null;
        }

        if (mUiInputProxy != null)
        {
            mUiInputProxy.OnClickEvent -= OnClick;
            mUiInputProxy = null;
        }
        
        mNonInteractiveMessaging = null;
        
        mIsInitialized = false;
    }

    public void Update()
    {
        if (!mIsInitialized)
        {
            Initialize();
        }
    }

    private void Initialize()
    {
        // --- Validate local variables.

        if (mUiEventProxy == null)
        {
            GameObject uiEventProxyObj = GameObject.Find("UIEventProxy");
            if (uiEventProxyObj != null)
            {
                mUiEventProxy = uiEventProxyObj.GetComponent<UiEventProxy>();
                
                if (mUiEventProxy != null)
                {
                    mUiEventProxy.InputDisabled += OnUiInputDisabled;
                    mUiEventProxy.InputEnabled += OnUiInputEnabled;
                }
            }
        }

        if (mUiInputProxy == null)
        {
            GameObject uiInputProxyObj = GameObject.Find("UIInputProxy");
            if (uiInputProxyObj != null)
            {
                mUiInputProxy = uiInputProxyObj.GetComponent<UiInputProxy>();
                
                if (mUiInputProxy != null)
                {
                    mUiInputProxy.OnClickEvent += OnClick;
                }
            }
        }

        if (mNonInteractiveMessaging == null)
        {
            GameObject uiContentObj = GameObject.Find("UIContentManager");
            if (uiContentObj != null)
            {
                UiContentManager uiContentManager = uiContentObj.GetComponent<UiContentManager>();
                if (uiContentManager != null)
                {
                    mNonInteractiveMessaging = uiContentManager.GetUiContent(UiContentManager.UiContentId.CONTENT_HUD_NONINTERACTIVE_MESSAGING).GetComponent<UiNonInteractiveMessaging>();
                }
            }
        }
        
        // Each lookup above is skipped once its reference is set, so repeated calls only search
        // for what is still missing.
        mIsInitialized = mUiEventProxy != null && mUiInputProxy != null && mNonInteractiveMessaging != null;
    }
    
    private void OnUiInputDisabled()
    {
        mInputEnabled = false;
    }
    
    private void OnUiInputEnabled()
    {
        mInputEnabled = true;
    }

    public void OnClick()
    {
        if (!mInputEnabled)
        {
            return;
        }

        Gate closedGate = null;
        List<BuildingBase> gates = mWorld.BuildingList.FilterBuildings(EntityType.Gate, EntityType.None);

        //First check an active mission
        if (MissionRef.IsValidMission())
        {
            Direction attackDirection = MissionRef.Direction;            
            // With a valid mission every gate is tested, so each gate under the pointer is handled
            // on one click.
            foreach(BuildingBase gate in gates)
            {
                CheckGate(gate as Gate);
            }
        }
        else
        {
            // Without a valid mission, only the first gate found to be open is checked. In
            // CheckGate, that can only lead to the automation alert.
            foreach(BuildingBase gate in gates)
            {
                Gate g = gate as Gate;
                if(g != null && g.IsOpen)
                {
                    closedGate = g;
                    break;
                }
            }
            CheckGate(closedGate);
        }
    }
    
    public bool IsMouseOverAnyOpenableGate()
    {
        Vector3 mousePoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        Vector2 mouseCell = mWorld.WorldToGridPosition(mousePoint);
        
        List<BuildingBase> gates = mWorld.BuildingList.FilterBuildings(EntityType.Gate, EntityType.None);
        if (MissionRef.IsValidMission())  // With an active mission, only the mission gates are possible to open.
        {
            foreach (BuildingBase gate in gates)
            {
                var g = gate as Gate;
                
                if (g.IsClosed && MissionRef.CanGateBeOpened(g) && 
                    IsMouseOverGate(g, mouseCell))
                {
                    return true;
                }
            }
        } 
        
        // Also reached whenever there is no valid mission, so false means no closed gate that the
        // mission allows is under the pointer.
        return false;
    }
    
    // to test "is mouse over this point" a little differently
    private bool IsMouseOverGate(Gate gate, Vector2 touchcell)
    {
        // Example: a center plus offset at (10,10) and a touch at (12,13) differ by (-2,-3). The
        // squared distance is 13, which is within 16, so the gate counts as touched.
        return (gate.EntityState.CenterCell + gate.EntityState.RenderOffset - touchcell).sqrMagnitude 
            <= MIN_TOUCH_DISTANCE * MIN_TOUCH_DISTANCE;
    }

    private void CheckGate(Gate gate)
    {
        if (gate != null)
        {
            Vector3 mousePoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            Vector2 mouseCell = mWorld.WorldToGridPosition(mousePoint);
            
            if (IsMouseOverGate(gate, mouseCell))
            {
                // A closed gate the mission allows is opened. Otherwise the alert for an open gate
                // is shown only when there is no valid mission or the mission is not waiting for a
                // gate to open.
                if (MissionRef.IsValidMission() && 
                    MissionRef.CanGateBeOpened(gate) &&
                    gate.IsClosed)
                {
                    gate.OpenGate();
                }
                else if(!MissionRef.IsValidMission() || !MissionRef.WaitingForGateToOpen)
                {
                    if (gate.IsOpen && mNonInteractiveMessaging != null)
                    {
                        mNonInteractiveMessaging.ShowMessage(Localization.Get("TXT_ALERT_GATE_AUTOMATION"), UiNonInteractiveMessaging.MessageType.Alert);
                    }
                }
            }
        }
    }
    
}
