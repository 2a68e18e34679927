using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// An activation point for In-App-Purchases.
/// An arbitrary number of UIShopButtons can be referenced in this.
/// An IAPOffer must also be referenced in order to properly display the correct pricing.
/// </summary>
public class PurchaseUX : MonoBehaviour
{
	#region Constants
	// Apple recommends 45 seconds as a the number to lock the purchase panel, in case they time out and never send a callback
	private const float TIME_BEFORE_PURCHASE_LOCK_TIMEOUT = 45f;
	#endregion

	#region Member Variables
	[SerializeField]
	private UIShopButton[] m_shop_buttons;
	private List<UIExternalIAPButton> m_external_iap_buttons = new List<UIExternalIAPButton>();

	#region static
	/// <summary>
	/// Holds the one instance whose purchase is in flight; while it is set, taps on any shop button
	/// in any PurchaseUX are ignored.
	/// </summary>
	private static PurchaseUX s_purchasing_ux = null;
	public static event Action<float> s_purchase_complete_with_price;
	#endregion
	#endregion

	#region Member Methods
	public void init(IAPOffer offer)
	{
		init(new IAPOffer[] { offer });
	}
	public void init(IAPOffer[] offers)
	{
		// Register callbacks for purchasing.
		IAPManager.Instance.on_purchase_successful_event += this.purchase_successful;
		IAPManager.Instance.on_purchase_failed_event += this.purchase_cancelled_or_failed;

		// Subscribes on every call, so calling init twice on the same instance makes each purchase
		// callback and button tap fire twice.
		for (int i = 0; i < m_shop_buttons.Length; ++i)
		{
			m_shop_buttons[i].m_button_clicked_event += this.purchase_iap;
		}

		// if offers are available, populate shop.
		if (offers.Length > 1)
		{
			populate(offers);
		}
		else
		{
			populate_single(offers[0]);
		}


		Case new_buyer_iap_case_study = CaseStudyManager.get_current_case_study_case("NewBuyerIAP");
		// The new buyer bundle shows only if its case study is running, the offer is available and
		// its popup has already been shown at least once.
		bool allow_new_buyer_offer = (new_buyer_iap_case_study != null) && PuzzleMain.NewBuyerIAPAvailable && PopupSpecialIAP.get_times_popup_shown(IAPIDs.IAPNewBuyerIAP) != 0;
		Case unlock_all_case_study = CaseStudyManager.get_current_case_study_case("UnlockAllSetlistsOffer");
		bool allow_unlock_all_offer = unlock_all_case_study != null && unlock_all_case_study.m_parameter_name == "offer";

		Case out_of_coins_study = CaseStudyManager.get_current_case_study_case("NotEnoughCoinsPopup");
		bool out_of_coins_unlimited = out_of_coins_study != null && out_of_coins_study.m_parameter_name == "Infinite Coins";

		for (int i = 0; i < m_shop_buttons.Length; i++)
		{
			if (m_shop_buttons[i].name.Contains("PremiumBundle"))
			{
				m_shop_buttons[i].gameObject.SetActive(allow_new_buyer_offer);
				// Subscribes once per matching button, and only the first shown event for the new
				// buyer offer removes it again.
				PopupSpecialIAP.s_popup_shown_event += iap_popup_shown;
			}
			if (m_shop_buttons[i].name.Contains("UnlockAllSetlists"))
			{
				m_shop_buttons[i].gameObject.SetActive(allow_unlock_all_offer);
			}
			if (m_shop_buttons[i].name.Contains("InfiniteCoins"))
			{
				m_shop_buttons[i].gameObject.SetActive(out_of_coins_unlimited);
			}
		}
	}

	/// <summary>
	/// Listen for the first time the newbuyer dialog is shown and unlock that IAP
	/// </summary>
	/// <param name="offer_name"></param>
	private void iap_popup_shown(string offer_name)
	{
		if (offer_name.Contains(IAPIDs.IAPNewBuyerIAP.Name))
		{
			for (int i = 0; i < m_shop_buttons.Length; i++)
			{
				if (m_shop_buttons[i].name.Contains("PremiumBundle"))
				{
					// Unsubscribing inside the loop still lets every matching button be switched
					// on, since the loop keeps running.
					PopupSpecialIAP.s_popup_shown_event -= iap_popup_shown;
					m_shop_buttons[i].gameObject.SetActive(true);
				}
			}
		}
	}

	public void refresh()
	{
		foreach (UIShopButton shop_button in m_shop_buttons)
		{
			if (shop_button != null)
			{
				shop_button.refresh();
			}
		}
	}

	public void populate(IAPOffer[] offers)
	{
		// Populate the shop with the available offers.
		//  Goes by the total amount of UI buttons and attempts to match the correct price from the offers
		for (int button_idx = 0, offer_idx = 0; offer_idx < offers.Length && button_idx < m_shop_buttons.Length; button_idx++, offer_idx++)
		{
			int extra = 0;

			// if button_idx is linked to case study (other than RemoveWaitTimeCost)
			if (m_shop_buttons[button_idx].CaseStudy != string.Empty)
			{
				CaseStudy cs_referenced = CaseStudyManager.get_case_study(m_shop_buttons[button_idx].CaseStudy);
				if (cs_referenced != null)
				{
					// get the winning case
					Case winning_case = cs_referenced.get_selected_case();
					if (winning_case != null)
					{
						// common case study case order
						int winning_case_offset = 0;
						// The offers for a case study button are laid out one per case; the
						// winning case id picks its slot. With 3 cases and a winner of 1, the
						// offer index moves on by 1, then by 3 - 1 - 1 = 1 more, leaving the next
						// button aligned past all three variants.
						winning_case_offset = winning_case.m_playerpref_id;

						offer_idx += winning_case_offset;

						extra = cs_referenced.get_num_cases() - winning_case_offset - 1;
					}

				} // end of get cs_referenced
			} // end of button_idx is linked to case study

			// initialize and populate all pricing info in button idx
			init_button(m_shop_buttons[button_idx], offers[offer_idx]);

			offer_idx += extra;
		}
	}

	public void populate_single(IAPOffer offer)
	{
		for (int button_idx = 0; button_idx < m_shop_buttons.Length; ++button_idx)
		{
			init_button(m_shop_buttons[button_idx], offer);
		}
	}
	private void init_button(UIShopButton button, IAPOffer offer)
	{
		if (button != null)
		{
			button.Offer = offer;

			// Parse the price from the offer
			int dollar_idx = offer.Price.LastIndexOf('$');
			if (dollar_idx >= 0)
			{
				float price;
				if (float.TryParse(offer.Price.Substring(dollar_idx + 1), out price))
				{
					button.Price = price;
				}
				else
				{
					// Unparsable text sets 0, which later stops the price tracking event from
					// firing.
					button.Price = 0f;
				}
			}

			Dictionary<string, int> amounts = offer.get_consumable_info();
			int coins_bought;
			// Buttons whose offer has no coin count are not refreshed here.
			if (amounts.TryGetValue("Coins", out coins_bought))
			{
				button.CoinAmount = coins_bought;
				button.refresh();
			}

		} // end of button valid
	}

	/// <summary>
	/// Initiate purchasing of the offer, connected to the button passed in.
	/// </summary>
	/// <param name="button"></param>
	private void purchase_iap(UIActionButton button)
	{
		// Only one purchase can run across all shop screens until success, failure or the timeout
		// clears the lock.
		if (s_purchasing_ux == null)
		{

			// First check for internet availability.  No internet = no purchases.
			if (!GameUIManager.Instance.is_internet_available())
			{
				GameUIManager.Instance.show_no_internet_dialog();
				return;
			}

			// Check if we're ready to talk to the store!
			if (PowerManager.Instance != null && IAPManager.Instance.ReadyForPurchases)
			{
				UIActionButtonWithIAPOffer iap_offer_button = button as UIActionButtonWithIAPOffer;
				if (iap_offer_button != null && iap_offer_button.Offer != null)
				{
					s_purchasing_ux = this;
					iap_offer_button.Offer.purchase();
					// Clears the lock if the store never calls back; both callbacks cancel this
					// timer first.
					Invoke("reset_purchase_item_lock", TIME_BEFORE_PURCHASE_LOCK_TIMEOUT);
				}
			}
			else
			{
				GameUIManager.Instance.show_error_message("Billing is not yet available.");
			}
		}
	}
	private void purchase_successful(IAPOffer offer)
	{
		if (s_purchasing_ux == this)
		{
			reset_purchase_item_lock();

			// Fire the callback for purchase if we know the price allowing for tracking by parent classes.
			UIShopButton shop_button = Array.Find(m_shop_buttons, x => x.Offer == offer);
			float price = (shop_button != null) ? shop_button.Price : -1f;
			// Debug builds and unknown or zero prices never report spend.
			if (price > 0f && !Debug.isDebugBuild)
			{
				if (s_purchase_complete_with_price != null)
				{
					s_purchase_complete_with_price(price);
				}
			}

			refresh();
		}
	}
	private void purchase_cancelled_or_failed(string error)
	{
		if (s_purchasing_ux == this)
		{
			// Allow any and all attempts to purchase.
			//  (Can't tell if someone tapped buy and then canceled, so we'll just allow
			//  multiple purchases to go through, creating multiple receipt validation requests.
			reset_purchase_item_lock();
		}
	}
	private void reset_purchase_item_lock()
	{
		CancelInvoke("reset_purchase_item_lock");
		s_purchasing_ux = null;
	}
	public void add_external_iap_button(UIExternalIAPButton button)
	{
		button.m_button_clicked_event += this.purchase_iap;
		button.Offer = button.get_iap_offer();
		button.refresh();
		m_external_iap_buttons.Add(button);
	}

	/// <summary>
	/// For users that have already purchased a skip wait IAP and aren't currently logged into the same store account, manually send a query to iTunes / App Store
	/// </summary>
	public void restore_transactions()
	{
		if (!GameUIManager.Instance.is_internet_available())
		{
			GameUIManager.Instance.show_no_internet_dialog();
		}
		else
		{
			IAPManager.Instance.restore_transactions();
		}
	}

	public static IAPOffer retrieve_correct_case_wait_iap()
	{
		Case wait_time_case_study = CaseStudyManager.get_current_case_study_case("RemoveWaitTimeCost");
		if (wait_time_case_study != null)
		{
			int wait_cost_variant = 0;
			int.TryParse(wait_time_case_study.m_parameter_name, out wait_cost_variant);
			// A missing or non-numeric parameter parses to 0 and falls through to the default wait
			// offer.
			switch (wait_cost_variant)
			{
				case 1:
					return (IAPIDs.IAPWaitDisabler2);
				case 2:
					return (IAPIDs.IAPWaitDisabler3);
				case 3:
					return (IAPIDs.IAPWaitDisabler4);
			}
		}
		return (IAPIDs.IAPWaitDisabler);
	}

	public static IAPOffer retrieve_correct_case_unlock_all_setlists_iap()
	{
		Case unlock_all_case_study = CaseStudyManager.get_current_case_study_case("UnlockAllSetlistsOffer");
		if (unlock_all_case_study != null && unlock_all_case_study.m_parameter_name == "offer")
		{
			Case unlock_all_cost = CaseStudyManager.get_current_case_study_case("UnlockAllSetlistsCost");
			if (unlock_all_cost != null)
			{
				// The offer name is built from the cost case's parameter, so that text has to
				// match an offer name exactly.
				return IAPManager.Instance.get_offer_by_name("Unlock Premium Setlists " + unlock_all_cost.m_parameter_name);
			}
		}
		return null;
	}


	#endregion
}
