/*
 * Keeps a store button's new-item badge in step with StoreDefinitionsModel by polling it every
 * twentieth frame, and opens the store when pressed, unless another screen or popup is open.
 */
using UnityEngine;
using TorviVia;

public class StoreButton : MonoBehaviour 
{
    /// <summary>
    /// Awake sets mFrameCounter to this value, and 20 % 20 == 0, so the first Update refreshes the
    /// badge. After that the post-increment refreshes it on every 20th frame.
    /// </summary>
    private static readonly int kUpdateInterval = 20;
    private int mFrameCounter = 0;

    public UI2DSprite NotificationIcon;
    public UILabel NotificationLabel;

	private UiNavigator mUiNavigator;

	public void Start()
    {
        // The navigator is looked up by object name once, at Start. OnButtonPressed relies on it,
        // so a press arriving before Start would find it null.
        mUiNavigator = GameObject.Find("UINavigator").GetComponent<UiNavigator>();
    }

    public void Awake()
    {
        mFrameCounter = kUpdateInterval;
    }

	public void Update()
    {
        if( mFrameCounter++ % kUpdateInterval == 0)
        {
            StoreDefinitionsModel storeModel = StoreDefinitionsModel.Instance();

            if (storeModel.ShowNewItemNotification)
            {
                NotificationIcon.gameObject.SetActive(true);
                NotificationLabel.text = StoreDefinitionsModel.Instance().NumItemNotifications.ToString();
            }
            else
            {
                NotificationIcon.gameObject.SetActive(false);
            }
        }
	}
	
	public void OnButtonPressed()
	{
		if (!mUiNavigator.AreScreensOrPopupsOpen())
		{
            mUiNavigator.ShowStore();
	    }
	}
}
