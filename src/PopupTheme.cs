using UnityEngine;
using System;

/// <summary>
/// Theme specific popup for buying a theme or going to the shops.
/// </summary>
public class PopupTheme : PopupBase {
	public const string CONFIRM_PURCHASE = "Are you sure you want to purchase this theme for {0} coins?";
	public const string THEME_LOCKED = "You need {0} Platinum Records to unlock this theme!";
	public const string NOT_ENOUGH_COINS = "You need more coins to buy this theme!";
	public const string THEME_UNLOCKED = "{0} Theme Unlocked";

	// unlocked title
	private const string UNLOCKED_TITLE = "UNLOCKED!";
	
	/// <summary>
	/// Owned by the given theme
	/// </summary>
	[SerializeField]
	private GameObject m_confirm_button = null;
	
	/// <summary>
	/// Owned by the given theme
	/// </summary>
	[SerializeField]
	private GameObject m_coins_button = null;
	
	/// <summary>
	/// Owned by the given theme
	/// </summary>
	[SerializeField]
	private GameObject m_locked_button = null;
	
	/// <summary>
	/// Owned by the given theme
	/// </summary>
	[SerializeField]
	private GameObject m_shop_button = null;
	
	/// <summary>
	/// Owned by the given theme
	/// </summary>
	[SerializeField]
	private GameObject m_buy_all_themes_button = null;	
	
	/// <summary>
	/// Owned by the given theme
	/// </summary>
	[SerializeField]
	private UILabel m_title_label = null;
	
	/// <summary>
	/// Owned by the given theme
	/// </summary>
	[SerializeField]
	private UILabel m_message_label = null;
	
	/// <summary>
	/// Owned by the given theme
	/// </summary>
	[SerializeField]
	private UITexture m_screen_shot = null;

	/// <summary>
	/// The IAP purchase button only shows during a case study.
	/// </summary>
	[SerializeField]
	private UIExternalIAPButton m_iap_purchase_button = null;
	
	/// <summary>
	/// Owned by the given theme
	/// </summary>
	private Theme m_theme_ref = null;
	
	// public event so we can flag how many times IAP buttons clicked
	public static System.Action<string, string> s_popup_theme_iap_clicked_event = null;

	/// <summary>
	/// Shows the popup for the given theme and sets up its buttons.
	/// </summary>
	public void show(string message, Theme theme, bool goto_theme_shop) {
		// first setup title
		show();
		
		// then we set the theme
		m_theme_ref = theme;
		
		// then we set the message
		m_message_label.text = message;
		
		// Turn off to remove to flash white when updating texture.
		m_screen_shot.enabled = false;
		m_screen_shot.mainTexture = theme.ScreenShot;
		
		// re-enable the screen shot
		m_screen_shot.enabled = true;
		
		if (goto_theme_shop) {
			m_title_label.text = UNLOCKED_TITLE;
			m_shop_button.SetActive(true);
			m_confirm_button.SetActive(false);
			m_coins_button.SetActive(false);
			m_locked_button.SetActive(false);
			m_buy_all_themes_button.SetActive(false);
			m_iap_purchase_button.gameObject.SetActive(false);
		} else {
			m_title_label.text = theme.Name;
			
			// we check if it can be purchased or not
			Theme.State state = m_theme_ref.get_state();
	
			bool can_spend = PowerManager.Instance.can_spend_currency_amount(m_theme_ref.Price);
			
			m_confirm_button.SetActive((state == Theme.State.Buyable) && can_spend);
			m_coins_button.SetActive((state == Theme.State.Buyable) && can_spend == false);
			m_locked_button.SetActive(false);

			// The IAP purchase button is only active when the user cannot afford a purchase and
			// no other buttons are active.
			if (m_iap_purchase_button != null) {
				// This reads activeInHierarchy, so it depends on this popup's object being active,
				// which show() above ensures.
				m_iap_purchase_button.gameObject.SetActive(!m_confirm_button.activeInHierarchy && !m_coins_button.activeInHierarchy);
			}

			// both of these show up under the above conditions
			m_buy_all_themes_button.SetActive(true);
			m_shop_button.SetActive(false);
		}

		setup_theme_iap_offer();
	}

	public void confirm_purchase () {
		// The popup is dismissed first. The spend and unlock run only if PowerManager exists, and
		// the theme shop opens either way.
		dismiss();
		
		if (PowerManager.Instance != null) {
			SoundManager.play_sound_static(SoundItem.SoundEnum.IAP_SUCCESSFUL);
			
			// Buy and then set the current theme
			ThemeManager.buy_theme(m_theme_ref);
			ThemeManager.set_current_theme(m_theme_ref);
			
			// Coins are taken after buy_theme, with no recheck here; the confirm button is shown
			// only when can_spend was true.
			PowerManager.Instance.change_currency_amount(-m_theme_ref.Price, false, false);		
		}
			
		GameUIManager.Instance.open_shop(ShopScreen.ShopPage.Themes);
	}

	/// <summary>
	/// Goes to Theme shop
	/// </summary>
	public void go_to_theme_shop () {
		dismiss();
		GameUIManager.Instance.open_shop(ShopScreen.ShopPage.Themes);
	}
	
	/// <summary>
	/// Goes to Special iap shop
	/// </summary>
	public void go_to_special_iap_shop () {
		dismiss();
		GameUIManager.Instance.open_shop(ShopScreen.ShopPage.Specials);
	}
		
	/// <summary>
	/// Goes to coin shop
	/// </summary>
	public void buy_coins () {
		dismiss();
		GameUIManager.Instance.open_shop(ShopScreen.ShopPage.Coins);
	}
	
	/// <summary>
	/// Initializes the IAP offer we are displaying.
	/// </summary>
	private void setup_theme_iap_offer() {
		string base_offer_str = "Buy Theme " + ThemeManager.get_theme_index(m_theme_ref).ToString();

		Case price_variations = CaseStudyManager.get_current_case_study_case("ThemeIAPCost");
		if (price_variations != null) {
			base_offer_str = base_offer_str + " " + price_variations.m_parameter_name;
		}

		if (m_iap_purchase_button != null) {
			m_iap_purchase_button.set_iap_offer(base_offer_str);

			// The handler is removed before being added, so repeated shows do not stack handlers.
			m_iap_purchase_button.m_button_clicked_event -= purchase_button_clicked;
			m_iap_purchase_button.m_button_clicked_event += purchase_button_clicked;
		}
	}

	private void destroy_theme_iap_offer_button() {
		if (m_iap_purchase_button != null) {
			float offset = m_iap_purchase_button.transform.position.x;

			// After this the field is null, so later setup skips the button.
			UnityEngine.Object.DestroyImmediate(m_iap_purchase_button.gameObject);

			// Set to null so that logic that follows know that this option is not in the popup.
			m_iap_purchase_button = null;

			if (m_buy_all_themes_button != null) {
				// Moves the buy-all button halfway toward the removed button's x position.
				// Example: at 200 with the removed button at 100, it moves left by 50, to 150.
				float resize_offset = (m_buy_all_themes_button.transform.position.x - offset) * 0.5f;
				m_buy_all_themes_button.transform.Translate(-resize_offset, 0.0f, 0.0f);
			}
		}
	}

	private void purchase_button_clicked(UIActionButton button) {
		if (s_popup_theme_iap_clicked_event != null) {
			s_popup_theme_iap_clicked_event(this.ToString(), m_theme_ref.Name);
		}
	}
}
