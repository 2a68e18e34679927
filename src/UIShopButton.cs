/*
 * Switches a shop button between its default and sale layouts each time it is enabled. It counts
 * as on sale when its Offer is SalesManager's current sale offer, the pulsing effect runs only
 * during that sale, and the label can be rewritten as a coin count.
 */
using UnityEngine;

/// <summary>
/// UI script for the shop buttons.
/// </summary>
public class UIShopButton : UIActionButtonWithIAPOffer
{
    [SerializeField]private UIPulsatingObject m_pulsating_button = null;
    [SerializeField]private GameObject m_default_layout = null;
    [SerializeField]private GameObject m_sale_layout = null;
    [SerializeField]private UILabel m_sale_new_amount = null;
    [SerializeField]private UILabel m_sale_old_amount = null;

    [SerializeField]private bool m_label_is_coin_amount = false;
    [SerializeField]private string m_case_study = string.Empty;

    public float Price { get; set; }
    public float CoinAmount { get; set; }
    public string CaseStudy { get { return m_case_study; } }

    public virtual void refresh()
    {
        // Inactive buttons are skipped; OnEnable calls refresh again once the button is shown.
        if (this.gameObject.activeInHierarchy)
        {
            bool isOfferActive = this.Offer != null && this.Offer == SalesManager.CurrentSaleOffer;

            if (m_default_layout != null)
            {
                m_default_layout.SetActive(!isOfferActive);
            }

            if (m_sale_layout != null)
            {
                m_sale_layout.SetActive(isOfferActive);
                m_sale_new_amount.text = this.CoinAmount.ToString();
                // The old amount is half the coin amount; for example, 200 coins shows "200" as
                // new and "100" as old.
                m_sale_old_amount.text = (this.CoinAmount / 2.0f).ToString();
            }

            if (m_pulsating_button != null)
            {
                m_pulsating_button.set_initial_values();
                m_pulsating_button.enabled = isOfferActive;
            }

            if (m_label_is_coin_amount)
            {
                // For example, 500 gives "500" on one line and "COINS" below it.
                this.LabelText = this.CoinAmount.ToString() + "\nCOINS";
            }
        }
    }

    void OnEnable()
    {
        this.refresh();
    }
}
