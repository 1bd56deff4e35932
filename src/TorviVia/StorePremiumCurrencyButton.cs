/*
 * Fills a premium-currency pack tile with its name, portrait, amount and first-party store price,
 * and shows a boosted amount when a store reward modifier is active. Both discount widgets are
 * hidden at the start of Initialize, so a tile reused without a modifier shows no stale bonus. A
 * press reports the tile's index to the Store.
 */
using UnityEngine;
using TorviVia;

namespace TorviVia
{
    public class StorePremiumCurrencyButton : MonoBehaviour 
    {
        private static string ASSET_TYPE_PORTRAIT = "spb_";

        private int mButtonIndex;
        private Store mStoreRef;

        public UILabel NameLabel;
        public UILabel CostLabel;
        public UILabel AmountLabel;
        public UI2DSprite PortraitImage;

        public UILabel DiscountAmountLabel;
        public UI2DSprite CostStrikethrough;


        public void Initialize( Store storeRef, int buttonIndex, PurchaseOptionPremiumCurrency purchaseOption  )
        {
            mStoreRef = storeRef;
            mButtonIndex = buttonIndex;
            CostStrikethrough.gameObject.SetActive( false );
            DiscountAmountLabel.gameObject.SetActive( false );
            // Set Name Label

            NameLabel.text = purchaseOption.LocName;

            // Set Image
            const int IMAGE_DEFAULT_HEIGHT = 400;

            UnityEngine.Sprite portraitSprite = UISpriteManager.Instance.FindSprite( ASSET_TYPE_PORTRAIT + purchaseOption.AssetId );
            PortraitImage.height = IMAGE_DEFAULT_HEIGHT;
            // Keeps the sprite's aspect ratio at a fixed height of 400. For example, a 300×200
            // sprite rect gives a width of 400 * 300 / 200 = 600.
            PortraitImage.width = System.Convert.ToInt32( PortraitImage.height * portraitSprite.rect.width / portraitSprite.rect.height );
            PortraitImage.sprite2D = portraitSprite;

            // Set Amount String
            AmountLabel.text = purchaseOption.Amount.ToString();

            int storeRewardModifier = StoreRewardManager.Instance.PremiumCurrencyPurchaseModifier;
            // A positive modifier is a percentage bonus. For example, an Amount of 100 and a
            // modifier of 20 give 100 + 100 * 20 * 0.01 = 120. Convert.ToInt32 rounds the float
            // result to the nearest integer.
            if( storeRewardModifier > 0 )
            {
                CostStrikethrough.gameObject.SetActive( true );
                DiscountAmountLabel.gameObject.SetActive( true );
                DiscountAmountLabel.text = System.Convert.ToInt32(((float)purchaseOption.Amount + ((float)purchaseOption.Amount * (float)storeRewardModifier * 0.01f))).ToString();
            }

            // Get Price String 
            CostLabel.text = SundownNimbleMTXManager.Instance.GetItemPriceString( purchaseOption.FirstPartyStoreId  );
        }

        public void OnButtonPressed()
        {
            mStoreRef.OnStoreButtonPressed( mButtonIndex, false );
        }
    }
}
