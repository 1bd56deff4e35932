/*
 * Floats a quadrant's unlock-level label over its terrain lock marker. Start fetches the marker
 * and quadrant for Location once. Update fades the label's TweenAlpha children in on the first
 * frame the marker is active and out on the first frame it is not, and it re-pins the label on
 * every active frame.
 */
using UnityEngine;
using TorviVia;

public class LockQuadrantLabel : MonoBehaviour
{
    public Quadrant.Location Location;
    
    private bool mIsActive = false;
    private GameObject LockUiObject;

    public GameObject LabelContainer;
    public UILabel Label;

    void Start()
    {
        LockUiObject = World.Instance.Terrain.GetLockUiGameObject(Location);
        
        if (LockUiObject)
        {
            Quadrant quad = World.Instance.Terrain.GetQuadrant(Location);
            if (quad != null)
            {
                Label.text = LocalizationUtil.LocPrint("TXT_UI_QUADRANT_UNLOCK_LEVEL", quad.UnlockLevel.ToString());
            }
        }
        mIsActive = false;
    }

    // Update is called once per frame
    void Update()
    {
		// Only the two western locations are handled; for any other Location the label never
		// appears or moves.
		if ( Location == Quadrant.Location.NorthWest || Location == Quadrant.Location.SouthWest )
		{
	        if (LockUiObject && LockUiObject.activeSelf)
	        {
	            if (!mIsActive)
	            {
	                mIsActive = true;
	                LabelContainer.SetActive(true);
	                TweenAlpha[] tweenAlphas = GetComponentsInChildren<TweenAlpha>();
	                foreach (TweenAlpha tweenAlpha in tweenAlphas)
	                {
	                    tweenAlpha.PlayForward();
	                    tweenAlpha.ResetToBeginning();
	                }
	            }

	            Vector3 worldPos = LockUiObject.transform.position;
	            // The marker's world point goes through the main camera to viewport coordinates,
	            // then through the UI camera back to a world point, so the label tracks the marker
	            // as the main camera moves.
	            Vector3 screenSpace = Camera.main.WorldToViewportPoint(worldPos);
	            screenSpace.z = 0;

	            gameObject.transform.position = UICamera.currentCamera.ViewportToWorldPoint(screenSpace);
	        }
	        else if (mIsActive)
	        {
	            mIsActive = false;
	            TweenAlpha[] tweenAlphas = GetComponentsInChildren<TweenAlpha>();
	            foreach (TweenAlpha tweenAlpha in tweenAlphas)
	            {
	                tweenAlpha.PlayReverse();
	            }                
	        }
		}
    }
}
