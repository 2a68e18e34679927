using UnityEngine;

/// <summary>
/// Handles showing and dismissing the Sale IAP and shows its price.
/// </summary>
public class PopupSale : PopupBase {
	/// <summary>
	/// If needed for the IAP (if shows multiple sale, etc)
	/// </summary>
	[SerializeField]
	private PurchaseUX m_purchase_ux = null;
	
	[SerializeField]
	private UILabel m_amount_label = null;
	
	[SerializeField]
	private UILabel m_price_label = null;

	/// <summary>
	/// Local convienience version of the sale offer.
	/// </summary>
	private IAPOffer m_sale_offer = null;
	
	public override void init () { 
		fill_in_price_information();
	}
	
	private void fill_in_price_information() {
		if (IAPManager.Instance.CurrentSale == null) {
			return;
		}

		// The offer comes from SalesManager, although the guard above checks IAPManager's
		// CurrentSale.
		m_sale_offer = SalesManager.CurrentSaleOffer;

		// Fill in price from IAP information
		string price_string = m_sale_offer.Price;
		m_price_label.text = price_string + "!";
			
		// Fill in amount of coins getting
		var consumable_info = m_sale_offer.get_consumable_info();
		int amount = 8888;
		// When there is no "Coins" entry, TryGetValue sets amount to 0, so the 8888 above is never
		// displayed.
		consumable_info.TryGetValue("Coins", out amount);
		m_amount_label.text = string.Format("GET {0} COINS FOR", amount);
	}

	private void purchase_successful(IAPOffer offer) {
		dismiss();
	}
	
	protected override void on_show_start() {
		// init fills the prices on the first show. They are filled again below, because the offer
		// may have changed since then.
		if (m_sale_offer == null) {
			init();
		}
		
		// only show if there is a sale
		if (IAPManager.Instance.CurrentSale != null) {	
			m_purchase_ux.init(m_sale_offer);
			
			// Force all UI widgets to become re-enabled so we resubscrube to
			// certain events. NOTE: This is a temporary work around.
			NGUITools.SetActiveChildren(this.gameObject, false);
			
			fill_in_price_information();
			
			NGUITools.SetActiveChildren(this.gameObject, true);
										
			// Setup events
			IAPManager.Instance.on_purchase_successful_event += purchase_successful;
			
			// pause the platinum timer
			if (PuzzleGroupManager.Instance.CurrentPuzzleGroup != null && PuzzleGroupManager.Instance.CurrentPuzzleGroup.IsPlatinumMode) {
				PuzzleGroupManager.Instance.stop_platinum_timer();
			}
			
			// Hide ads
			if (!(AdSystem4Pics.is_ad_disabler_purchased())) {
				AdSystem.hide_banner();
			}
		
			// This is removed only in on_dismiss_end, after the purchase handler has already been
			// removed.
			SessionManager.OnApplicationResumeEvent += on_resume;
		} else {
			dismiss();
		}
	}
	
	/// <summary>
	/// Dismisses the popup when the application resumes.
	/// </summary>
	/// <param name="restart"></param>
	private void on_resume(bool restart) {	
		dismiss();
	}
	
	protected override void on_dismiss_start() {
		IAPManager.Instance.on_purchase_successful_event -= purchase_successful;
	}
	
	protected override void on_dismiss_end() {
		SessionManager.OnApplicationResumeEvent -= on_resume;
		
		// resume the platinum timer
		if (PuzzleGroupManager.Instance.CurrentPuzzleGroup != null && PuzzleGroupManager.Instance.CurrentPuzzleGroup.IsPlatinumMode) {
			PuzzleGroupManager.Instance.start_platinum_timer();
		}
		// Show ads
			if (!(AdSystem4Pics.is_ad_disabler_purchased()) && GameUIManager.MainScreen.gameObject.activeInHierarchy) {
			AdSystem.show_banner();
		}
	}
}
