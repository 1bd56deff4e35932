/*
 * Sets up one store category tile from a StoreCategory, with its image, localized name and
 * optional new-item count badge. A press reports the tile's index to the Store without a discount
 * request.
 */
using TorviVia;
using UnityEngine;

namespace TorviVia
{
    public class StoreCategoryButton : MonoBehaviour
    {
        private static string ASSET_TYPE = "scb_";

        private int mButtonIndex;
        private Store mStoreRef;

        public UI2DSprite Image;
        public UI2DSprite NotificationIcon;
        public UILabel NotificationLabel;
        public UILabel CategoryLabel;

        public void Initialize( Store storeRef, int buttonIndex, StoreCategory category )
        {
            mStoreRef = storeRef;
            mButtonIndex = buttonIndex;

            // The sprite name is "scb_" followed by the category's AssetId.
            Image.sprite2D = UISpriteManager.Instance.FindSprite(ASSET_TYPE + category.AssetId);

            if ( category.ShowNewItemNotification )
            {
                NotificationIcon.gameObject.SetActive( true );
                // Unlike a building card's fixed "1", this badge shows the category's own
                // notification count.
                NotificationLabel.text = category.NumItemNotifications.ToString();
            }
            else
            {
                NotificationIcon.gameObject.SetActive( false );
            }

            CategoryLabel.text = LocalizationUtil.LocPrint(category.LocName);
        }

        public void OnButtonPressed()
        {
            // Uses the same Store callback as the building cards. The false means no discount is
            // requested.
            mStoreRef.OnStoreButtonPressed( mButtonIndex, false );
        }
    }

}
