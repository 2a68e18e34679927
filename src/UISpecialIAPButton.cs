/*
 * Extends the shop button's refresh for one-time purchases. After the base layout update, it reads
 * the purchase flag that matches m_iap_type, then shows either the buy object or the purchased
 * object. Once the item is bought it turns the collider off, so the button stops taking clicks.
 */
using UnityEngine;

/// <summary>
/// UI script for purchasing a special in-app purchase.  Already bought items are disabled.
/// </summary>
public class UISpecialIAPButton : UIShopButton
{
    public enum IAPType
    {
        None = -1,
        AdRemover,
        WaitRemover,
        BuyAllThemes,
        NewBuyer,
        BuyAllSetlists,
        InfiniteCoins
    }

    [SerializeField]private GameObject m_buy = null;
    [SerializeField]private GameObject m_purchased = null;
    [SerializeField]private IAPType m_iap_type = IAPType.None;

    public override void refresh()
    {
        // Always true, so the purchased object's state simply follows isPurchased.
        bool firstBranch = true;

        if (this.gameObject.activeInHierarchy)
        {
            base.refresh();

            bool isPurchased = false;

            // IAPType.None, and any value not listed here, leaves isPurchased false, so the button
            // stays buyable.
            switch (m_iap_type)
            {
                case IAPType.AdRemover:
                    isPurchased = AdSystem4Pics.is_ad_disabler_purchased();
                    break;
                case IAPType.WaitRemover:
                    isPurchased = PuzzleMain.is_wait_disabler_purchased();
                    break;
                case IAPType.BuyAllThemes:
                    isPurchased = ThemeManager.is_buy_themes_purchased();
                    break;
                case IAPType.NewBuyer:
                    isPurchased = IAPOfferNewBuyer.HasPurchased;
                    break;
                case IAPType.BuyAllSetlists:
                    isPurchased = IAPOfferUnlockPremiumSetlists.HasPurchased;
                    break;
                case IAPType.InfiniteCoins:
                    isPurchased = IAPOfferUnlockInfiniteCoins.HasPurchased;
                    break;
            }

            NGUITools.SetActive(m_buy, !isPurchased);
            NGUITools.SetActive(m_purchased, isPurchased == firstBranch);
            this.collider.enabled = !isPurchased;
        }
    }
}
