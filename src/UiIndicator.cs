/*
 * Keeps an on-screen sprite marking a target GameObject, moving it every frame. Buildings and
 * units are projected from the world camera into viewport space, placed on the UI camera, and
 * pinned to the screen edge when off screen, with a rotation pointing toward the target. UI widget
 * targets are followed directly. Assigning TargetObject picks the camera and calls Show, which
 * sets mShowSprite; Update only reactivates the sprite while that flag is set. Subclasses change
 * behaviour by overriding Show, Hide, UpdateWidgetPanel and the two rotation hooks, and they read
 * mOnScreen, which Update refreshes.
 */
using UnityEngine;

public class UiIndicator : MonoBehaviour
{
    protected GameObject mTargetObject;
    /// <summary>
    /// The camera the target is projected with, chosen by the TargetObject setter or set through
    /// the Camera property.
    /// </summary>
    private Camera mCamera;
    protected bool mShowSprite;
    /// <summary>
    /// Whether the last projected position fell inside the on-screen bounds. It is only refreshed
    /// on the world-projection path of Update.
    /// </summary>
    protected bool mOnScreen;

    /// <summary>
    /// Mirrors the current target so it can be seen in the editor; the setter writes it, and it is
    /// not read here.
    /// </summary>
    public GameObject EditorObject;
    public UIRoot UIRoot;
    public UI2DSprite Sprite;
    public Camera UiCamera;
    public UIWidget Widget;
    public bool RotateWhenOffscreen = true;

    public UiIndicator()
    {
        mTargetObject = null;
    }

    virtual public void Start()
    {
        if (mTargetObject == null)
        {
            // With no target yet, the sprite stays hidden until a target is assigned and shown.
            Sprite.gameObject.SetActive(false);
        }

        if (UIRoot == null)
        {
            // If none is assigned, the first UIRoot and the current UICamera are used.
            UIRoot = UIRoot.list[0];
        }

        if (UiCamera == null)
        {
            UiCamera = UICamera.currentCamera;
        }
    }

    virtual public void Update()
    {
        // The sprite is turned back on only while shown and while the target is active in the
        // hierarchy; Hide clears mShowSprite, so a hidden indicator stays off.
        if (mShowSprite && !Sprite.gameObject.activeSelf && TargetObject != null && mTargetObject.activeInHierarchy)
        {
            Sprite.gameObject.SetActive(true);
        }
      
        if (mTargetObject == null || !mTargetObject.activeInHierarchy)
        {
            if (Sprite.gameObject.activeSelf)
            {
                Sprite.gameObject.SetActive(false);
            }
        }
        else
        {
            Vector3 targetWorldPos = mTargetObject.transform.position;

            BuildingBase targetBuilding = mTargetObject.GetComponent<BuildingBase>();
            UnitBase targetUnit = mTargetObject.GetComponent<UnitBase>();

            if (targetBuilding)
            {
                // Buildings are placed at their grid center plus render offset, then lifted 4
                // world units so the marker sits above them.
                targetWorldPos = World.GetInstance().GridToWorldPosition(targetBuilding.EntityState.CenterCell + targetBuilding.EntityState.RenderOffset);

                targetWorldPos.y += 4.0f;
            }
            else if (targetUnit)
            {
                // Units are lifted by half their sprite height, which puts the marker at the top
                // of the sprite.
                targetWorldPos.y += targetUnit.Sprite.bounds.extents.y;
            }
            else if (mCamera == UiCamera)
            {
                //Updates this object to the same position and depth as the target object.
                gameObject.transform.position = mTargetObject.transform.position;

                UIWidget targetWidget = mTargetObject.GetComponent<UIWidget>();
                if (targetWidget != null && targetWidget.alpha > 0)
                {
                    // In NGUI, world corner 0 is bottom-left and corner 2 is top-right, so their
                    // average is the widget's center.
                    targetWorldPos = (targetWidget.worldCorners[0] + targetWidget.worldCorners[2]) / 2.0f;

                    gameObject.transform.position = targetWorldPos;
                    // The angle runs from the camera position to the widget center; the extra 90
                    // degrees is added to it before it is applied around the z axis.
                    var angle = Mathf.Atan2(targetWorldPos.y - mCamera.transform.position.y, targetWorldPos.x - mCamera.transform.position.x) * Mathf.Rad2Deg;
                    gameObject.transform.rotation = Quaternion.AngleAxis(angle + 90.0f, Vector3.forward);

                    // need to set the indicator depth higher than that of the parent so it is always on top
                    Sprite.depth = targetWidget.depth + 100;

                    UpdateWidgetPanel(targetWidget);
                }
                else
                {
                    // A widget that is missing or fully transparent hides the indicator without
                    // clearing mShowSprite, so it returns once the widget is visible again.
                    if (Sprite.gameObject.activeSelf)
                        Sprite.gameObject.SetActive(false);
                }

                // UI targets skip the viewport projection and edge clamping below.
                return;
            }

            Vector3 cameraSpacePos = mCamera.WorldToViewportPoint(targetWorldPos);

            // Depth is dropped so ViewportToWorldPoint later places the sprite on the UI camera's
            // near plane.
            cameraSpacePos.z = 0;

            Vector3 spriteBounds = Vector3.zero;

            // don't want offscreen bounds if we are not rotating the indicator
            // the indicator will stay within the screen bounds
            if (!RotateWhenOffscreen)
            {
                float scale = 1.0f / UIRoot.pixelSizeAdjustment;
                // When the indicator does not rotate, the margins are half the sprite width on
                // each side and the full sprite height at the top, in viewport units. This keeps
                // the whole sprite inside the screen when it is clamped.
                spriteBounds = UiCamera.ScreenToViewportPoint(new Vector3(Sprite.width * scale * 0.5f, Sprite.height * scale));
            }

            // The bottom limit is always 0 because there is no margin at the bottom.
            mOnScreen = (cameraSpacePos.x >= spriteBounds.x && cameraSpacePos.x <= 1 - spriteBounds.x && cameraSpacePos.y >= 0 && cameraSpacePos.y <= 1 - spriteBounds.y);
            if (!mOnScreen)
            {
                // Offset of the target from the screen center. It is scaled so its larger
                // component is 0.5; the angle below depends only on its direction.
                Vector2 lockPos = cameraSpacePos - new Vector3(0.5f, 0.5f, 0.0f);

                float lockPosX = Mathf.Abs(lockPos.x);
                float lockPosY = Mathf.Abs(lockPos.y);

                float scale = 1.0f;
                if (lockPosX > lockPosY)
                {
                    scale = 0.5f / Mathf.Abs(lockPos.x);
                }
                else
                {
                    scale = 0.5f / Mathf.Abs(lockPos.y);
                }

                lockPos *= scale;

                Vector2 top = Vector2.right;
                // Acos of the dot product with +x gives 0 to pi, and the sign flip for points
                // below the center extends this to -pi to pi. A target straight below gives
                // acos(0) = pi/2, flipped to -pi/2.
                var theta = Mathf.Acos(Vector2.Dot(lockPos.normalized, top));

                if (lockPos.y < 0)
                {
                    theta = -theta;
                }
                // Clamping pins the indicator to the nearest screen edge, inside the sprite
                // margins.
                cameraSpacePos.x = Mathf.Clamp(cameraSpacePos.x, spriteBounds.x, 1 - spriteBounds.x);
                cameraSpacePos.y = Mathf.Clamp(cameraSpacePos.y, 0, 1 - spriteBounds.y);
                cameraSpacePos.z = 0;

                gameObject.transform.position = UiCamera.ViewportToWorldPoint(cameraSpacePos);
                OnUpdateOffscreenRotation(theta);
            }
            else
            {
                gameObject.transform.position = UiCamera.ViewportToWorldPoint(cameraSpacePos);
                OnUpdateOnscreenRotation();
            }
        }
    }

    public GameObject TargetObject
    {
        get { return mTargetObject; }
        set
        {
            // Assigning the same object again does nothing, so Show is not called twice and the
            // camera is not re-chosen.
            if (mTargetObject != value)
            {
                mTargetObject = value;
                EditorObject = value;

                if (mTargetObject != null)
                {
                    Show();
                    //Check for sprite
                    if (TargetObject.GetComponent<UI2DSprite>() != null || TargetObject.GetComponent<UIWidget>() != null)
                    {
                        mCamera = UiCamera;
                    }
                    else
                    {
                        mCamera = Camera.main;
                    }
                }
                else
                {
                    if (Sprite.gameObject.activeSelf)
                    {
                        // Hide is only called if the sprite is active at that moment.
                        Hide();
                    }
                }
            }
        }
    }

    virtual public void Hide()
    {
        mShowSprite = false;
        if (Sprite.gameObject.activeSelf)
        {
            Sprite.gameObject.SetActive(false);
        }
    }

    virtual public void Show()
    {
        mShowSprite = true;
    }

    public Camera Camera
    {
        get { return mCamera; }
        set { mCamera = value; }
    }

    // update the panel that a target widget resides in
    protected virtual void UpdateWidgetPanel(UIWidget uiwidget)
    {
        // update the indicator's panel to the panel that the widget exists in
        if (Widget.panel != uiwidget.panel)
        {
            if (Widget.panel)
            {
                Widget.panel.RemoveWidget(Widget);
                Widget.panel = null;
            }

            if (uiwidget.panel)
            {
                uiwidget.panel.AddWidget(Widget);
                Widget.panel = uiwidget.panel;
            }
        }
    }

    // custom logic for sprite rotation when the target is offscreen
    protected virtual void OnUpdateOffscreenRotation(float theta)
    {
        // rotate the indicator towards the target position as if it is sitting on the edge of the screen
        if (RotateWhenOffscreen)
        {
            // The rotation is theta plus 90 degrees about z; a target directly to the right (theta
            // 0) gives 90 degrees.
            gameObject.transform.rotation = Quaternion.AngleAxis((Mathf.Rad2Deg * theta) + 90, Vector3.forward);
        }
        else
        { // just reset the sprite's rotation
            gameObject.transform.rotation = Quaternion.AngleAxis(0.0f, Vector3.forward);
        }
    }

    // custom logic for sprite rotation when the target is onscreen
    protected virtual void OnUpdateOnscreenRotation()
    {
        // reset the sprite rotation so it faces upwards
        gameObject.transform.rotation = Quaternion.AngleAxis(0.0f, Vector3.forward);
    }
}
