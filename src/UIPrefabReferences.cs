/*
 * Holds the UI's screen and popup objects, assigned in the inspector, and exposes each through a
 * static property so other code needs no scene reference. Every property goes through Instance.
 * Awake sets it, and if it is still unset it is looked up as a component on
 * GameUIManager.Instance. The properties return whatever was assigned, null included.
 */
using UnityEngine;

public class UIPrefabReferences : MonoBehaviour
{
	/// <summary>
	/// Each field is filled in the inspector; an unassigned one stays null and its property returns
	/// null.
	/// </summary>
	[SerializeField] private GameObject m_debug_menu = null;
	[SerializeField] private GameObject m_exit_screen = null;
	[SerializeField] private GameObject m_main_screen = null;
	[SerializeField] private GameObject m_puzzle_screen = null;
	[SerializeField] private GameObject m_sale_buttons = null;
	[SerializeField] private GameObject m_settings_screen = null;
	[SerializeField] private GameObject m_shop_screen = null;
	[SerializeField] private GameObject m_download_confirmation = null;
	[SerializeField] private GameObject m_error_message = null;
	[SerializeField] private GameObject m_hints = null;
	[SerializeField] private GameObject m_locked_group = null;
	[SerializeField] private GameObject m_out_of_puzzles = null;
	[SerializeField] private GameObject m_platinum_exit = null;
	[SerializeField] private GameObject m_platinum_locked = null;
	[SerializeField] private GameObject m_platinum_start_and_congrats = null;
	[SerializeField] private GameObject m_platinum_success = null;
	[SerializeField] private GameObject m_power_panel = null;
	[SerializeField] private GameObject m_sales_popup = null;
	[SerializeField] private GameObject m_special_iap_popup = null;
	[SerializeField] private GameObject m_success_popup = null;
	[SerializeField] private GameObject m_theme_popup = null;
	[SerializeField] private GameObject m_try_again = null;
	[SerializeField] private GameObject m_tutorial_tips = null;
	[SerializeField] private GameObject m_twitter_confirmation = null;
	[SerializeField] private GameObject m_internal_cross_promo = null;
	[SerializeField] private GameObject m_purchase_special_puzzle_pack = null;

	/// <summary>
	/// Shared by all static properties; the last instance to run Awake replaces any earlier one.
	/// </summary>
	private static UIPrefabReferences s_instance = null;

	private void Awake()
	{
		// Once this object has awoken, the properties work without the GameUIManager lookup.
		s_instance = this;
	}

	public static UIPrefabReferences Instance
	{
		get
		{
			// Unity's overloaded == treats a destroyed component as null, so a destroyed instance
			// triggers a fresh lookup.
			if(null == s_instance)
			{
				// Covers access before Awake has run; if GameUIManager carries no such component
				// this stays null and every property below throws a NullReferenceException.
				s_instance = GameUIManager.Instance.GetComponent<UIPrefabReferences>();
			}
			return s_instance;
		}
	}

	/// <summary>
	/// Each accessor reads through Instance on every call instead of caching the object, so it
	/// follows whichever instance is current.
	/// </summary>
	public static GameObject DebugMenu { get { return Instance.m_debug_menu; } }
	public static GameObject ExitScreen { get { return Instance.m_exit_screen; } }
	public static GameObject PowerPanel { get { return Instance.m_power_panel; } }
	public static GameObject MainScreen { get { return Instance.m_main_screen; } }
	public static GameObject PuzzleScreen { get { return Instance.m_puzzle_screen; } }
	public static GameObject SaleButtons { get { return Instance.m_sale_buttons; } }
	public static GameObject SettingsScreen { get { return Instance.m_settings_screen; } }
	public static GameObject ShopScreen { get { return Instance.m_shop_screen; } }
	public static GameObject DownloadConfirmation { get { return Instance.m_download_confirmation; } }
	public static GameObject ErrorMessage { get { return Instance.m_error_message; } }
	/// <summary>
	/// Property names need not match field names: HintManager reads m_hints and SpecialIAP reads
	/// m_special_iap_popup.
	/// </summary>
	public static GameObject HintManager { get { return Instance.m_hints; } }
	public static GameObject LockedGroup { get { return Instance.m_locked_group; } }
	public static GameObject OutOfPuzzles { get { return Instance.m_out_of_puzzles; } }
	public static GameObject PlatinumExit { get { return Instance.m_platinum_exit; } }
	public static GameObject PlatinumLocked { get { return Instance.m_platinum_locked; } }
	public static GameObject PlatinumStartAndCongrats { get { return Instance.m_platinum_start_and_congrats; } }
	public static GameObject PlatinumSuccess { get { return Instance.m_platinum_success; } }
	public static GameObject SalesPopup { get { return Instance.m_sales_popup; } }
	public static GameObject TryAgain { get { return Instance.m_try_again; } }
	public static GameObject SpecialIAP { get { return Instance.m_special_iap_popup; } }
	public static GameObject SuccessPopup { get { return Instance.m_success_popup; } }
	public static GameObject ThemePopup { get { return Instance.m_theme_popup; } }
	public static GameObject TutorialTips { get { return Instance.m_tutorial_tips; } }
	public static GameObject TwitterConfirmation { get { return Instance.m_twitter_confirmation; } }
	public static GameObject InternalCrossPromo { get { return Instance.m_internal_cross_promo; } }
	public static GameObject PurchaseSpecialPuzzlePack { get { return Instance.m_purchase_special_puzzle_pack; } }
}
