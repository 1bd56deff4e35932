/*
 * Positions an indicator for objective targets with its own Update and no call to the base Update.
 * There is no edge clamping, and mOnScreen is never refreshed. Buildings, units and UI widgets
 * each get a fixed offset, and the sprite is shown whenever mShowSprite is set and the target
 * still exists.
 */
using UnityEngine;

public class UiObjectiveIndicator : UiIndicator
{
    /// <summary>
    /// Horizontal shift, in world units, applied to the UI-widget position.
    /// </summary>
    private const float INDICATOR_POS_OFFSET = 0.05f;

    public override void Start()
    {
        base.Start();
    }
        
    public override void Update()
    {
        // destroyed?
        if (TargetObject == null)
        {
            // Covers a target that was destroyed or never assigned; the sprite is hidden but
            // mShowSprite is left unchanged.
            if (Sprite.gameObject.activeSelf)
            {
                Sprite.gameObject.SetActive(false);
            }
            return;
        }

        if(mShowSprite)
        {
            // Unlike the base class, this does not check whether the target is active in the
            // hierarchy.
            if (!Sprite.gameObject.activeSelf)
            {
                Sprite.gameObject.SetActive(true);
            }
            
            Vector3 targetWorldPos = TargetObject.transform.position;

            BuildingBase targetBuilding = TargetObject.GetComponent<BuildingBase>();
            UnitBase targetUnit = TargetObject.GetComponent<UnitBase>();

            if (targetBuilding)
            {
                targetWorldPos = World.GetInstance().GridToWorldPosition(
                    targetBuilding.EntityState.CenterCell + targetBuilding.EntityState.RenderOffset);
                // The offset comes from the building definition: its Width is added to y and its
                // Height to x.
                targetWorldPos.y += targetBuilding.EntityDefinition.Width;
                targetWorldPos.x += targetBuilding.EntityDefinition.Height;
                Sprite.depth = 0;
            }
            else if (targetUnit)
            {
                // Units use their current grid cell with no render offset, lifted 10 units in y.
                targetWorldPos = World.GetInstance().GridToWorldPosition(
                    targetUnit.EntityState.CurrentCell);
                targetWorldPos.y += 10;
                Sprite.depth = 0;
            }
            else if (Camera == UiCamera)
            {
                //Updates this object to the same position and depth as the target object.
                gameObject.transform.position = TargetObject.transform.position;

                UIWidget targetWidget = TargetObject.GetComponent<UIWidget>();
                if (targetWidget)
                {
                    // Corner 2 is the widget's top-right corner in NGUI; the indicator sits just
                    // left of it.
                    targetWorldPos = targetWidget.worldCorners[2];
                    Vector3 offset = new Vector3(INDICATOR_POS_OFFSET, 0);
                    gameObject.transform.position = targetWorldPos - offset;

                    //need to set the indicator depth higher than that of the parent so it is always on top
                    Sprite.depth = targetWidget.depth + 3;

                    // update the indicator's panel to the panel that the widget exists in
                    if (Widget.panel != targetWidget.panel)
                    {
                        if (Widget.panel)
                        {
                            Widget.panel.RemoveWidget(Widget);
                            Widget.panel = null;
                        }

                        if (targetWidget.panel)
                        {
                            targetWidget.panel.AddWidget(Widget);
                            Widget.panel = targetWidget.panel;
                        }
                    }                    
                }
                return;
            }

            // The projected point is used unclamped, so an off-screen target leaves the indicator
            // off screen too.
            Vector3 cameraSpacePos = Camera.WorldToViewportPoint(targetWorldPos);
            cameraSpacePos.z = 0;
          
            gameObject.transform.position = UiCamera.ViewportToWorldPoint(cameraSpacePos);
            // Rotation is always reset to upright here.
            gameObject.transform.rotation = Quaternion.AngleAxis(0.0f, Vector3.forward);
        }      
    }
}
