/*
 * Shows a popup that asks the player to spend coins to unlock a puzzle group. The caller passes
 * the group, the player's coin amount and a success callback to show. show stores these and works
 * out whether the player can afford the pack before the base popup runs on_show_start and
 * on_show_end. on_show_start fills in the labels and picks the control or test layout from the
 * current case study. on_show_end turns buttons on or off based on the group's CanUnlock flag and
 * the stored affordability. unlock_group marks the group purchased, spends the pack cost and runs
 * the callback before dismissing.
 */
using UnityEngine;
using System;

/// <summary>
/// Asks the player to unlock a special puzzle pack with coins.
/// </summary>
public class PopupPurchaseSpecialPuzzlePack : PopupBase {
	private const int SONGZ_TIMED_DESCRIPTION_LINE_WIDTH = 600;
	private const float SONGZ_TIMED_DESCRIPTION_SIZE = 40f;
	private const int MOVIEZ_TIMED_DESCRIPTION_LINE_WIDTH = 540;
	private const float MOVIEZ_TIMED_DESCRIPTION_SIZE = 36f;
	private const string TIMED_DESCRIPTION_STRING = "Unlock this group now for {0} {1}?";
	private const string TIMED_CANNOT_AFFORD_STRING = "You need {0} {1} to unlock\nthis group now.";
	private const string DESCRIPTION_STRING = "It costs XX coins to unlock this group! Unlock Now?";
	private const string CANNOT_AFFORD_TEXT = "You need XX more coins to unlock this setlist.";
	private const string CANNOT_UNLOCK_TEXT = "Complete more puzzle groups to make this group available.";

	[SerializeField]
	private UILabel m_cost_label = null;

	[SerializeField]
	private UILabel m_description_label = null;

	[SerializeField]
	private GameObject m_cannot_afford_gameobject = null;

	[SerializeField]
	private GameObject m_confirm_gameobject = null;

	[SerializeField]
	private GameObject m_cannot_afford_gameobject_test_case = null;

	[SerializeField]
	private GameObject m_confirm_gameobject_test_case = null;

	/// <summary>
	/// Objects only active when the group can be unlocked.
	/// </summary>
	[SerializeField]
	private GameObject[] m_not_locked_gameobjects = null;

	[SerializeField]
	private UITexture m_selected_pack_image = null;

	[SerializeField]
	private UILabel m_selected_pack_title = null;

	[SerializeField]
	private UILabel m_internet_required_label = null;

	[SerializeField]
	private GameObject m_control_case_layout = null;

	[SerializeField]
	private GameObject m_test_case_layout = null;

	[SerializeField]
	private UIExternalIAPButton m_purchase_all_setlists_button = null;

	private PuzzleGroup m_current_puzzle_group = null;

	private int m_current_currecy_amount = 0;

	/// <summary>
	/// Set once in show from the amount passed in and not read again while the popup is open, so
	/// both show hooks agree on which text and buttons appear.
	/// </summary>
	private bool m_can_spend_currency = false;

	private System.Action m_purchase_successful_event = null;

	/// <summary>
	/// Shows the popup for the given puzzle group.
	/// </summary>
	public void show(PuzzleGroup current_puzzle_group, int current_currecy_amount, System.Action purchase_successful_event) {
		m_current_puzzle_group = current_puzzle_group;
		m_current_currecy_amount = current_currecy_amount;
		// Equal amounts count as affordable. For example, 50 coins against a pack cost of 50 gives
		// true.
		m_can_spend_currency = m_current_currecy_amount >= PuzzleGroupManager.Instance.PuzzlePackCost;
		m_purchase_successful_event = purchase_successful_event;

		// Uses Unity object truthiness. A null or destroyed group leaves the popup hidden, because
		// both show hooks dereference the group.
		if (m_current_puzzle_group) {
			show();
		}
	}

	protected override void on_show_start() {
		if (m_cost_label != null) {
			// Groups that cannot be unlocked show no price.
			if (m_current_puzzle_group.CanUnlock) {
				m_cost_label.text = PuzzleGroupManager.Instance.PuzzlePackCost.ToString();
			} else {
				m_cost_label.text = string.Empty;
			}
		}

		if (m_description_label != null) {
			// Branch order matters here. A group that cannot be unlocked gets the locked message
			// even if its timer is active or the player is short of coins.
			if (!m_current_puzzle_group.CanUnlock) {
				m_description_label.text = CANNOT_UNLOCK_TEXT;
			} else if (m_current_puzzle_group.IsLockedTimerActive) {
				string description;
				int unlock_cost = m_current_puzzle_group.PuzzleGroupUnlockCost;
				// A cost of exactly 1 reads "1 coin"; any other value reads "coins".
				string currency_name = unlock_cost == 1 ? "coin" : "coins";

				if (m_can_spend_currency) {
					description = string.Format(TIMED_DESCRIPTION_STRING, unlock_cost, currency_name);
				} else {
					description = string.Format(TIMED_CANNOT_AFFORD_STRING, unlock_cost, currency_name);
				}
				m_description_label.text = description;
			} else if (!m_can_spend_currency) {
				// Example: a pack cost of 50 with current currency of 30 gives "You need 20 more
				// coins to unlock this setlist."
				int missing_amount = PuzzleGroupManager.Instance.PuzzlePackCost - PowerManager.Instance.CurrentCurrency;
				m_description_label.text = CANNOT_AFFORD_TEXT.Replace("XX", missing_amount.ToString());
			} else {
				m_description_label.text = DESCRIPTION_STRING.Replace("XX", PuzzleGroupManager.Instance.PuzzlePackCost.ToString());
			}
		}

		if (m_selected_pack_image != null) {
			m_selected_pack_image.mainTexture = m_current_puzzle_group.PuzzlePackButtonTexture;
		}

		if (m_selected_pack_title != null) {
			m_selected_pack_title.text = m_current_puzzle_group.PuzzlePackGroupName;
		}

		if (m_internet_required_label != null) {
			// The label is shown only when the group is not available without a download.
			m_internet_required_label.gameObject.SetActive(!m_current_puzzle_group.IsAvailableWithoutDownload);
		}

		setup_case_study_info();
	}

	protected override void on_show_end() {
		if (m_confirm_gameobject) {
			// The confirm and cannot-afford objects never show together, and both stay hidden when
			// the group cannot be unlocked.
			m_confirm_gameobject.SetActive(m_current_puzzle_group.CanUnlock && m_can_spend_currency);
		}
		if (m_cannot_afford_gameobject) {
			m_cannot_afford_gameobject.SetActive(m_current_puzzle_group.CanUnlock && !m_can_spend_currency);
		}
		if (m_confirm_gameobject_test_case) {
			m_confirm_gameobject_test_case.SetActive(m_current_puzzle_group.CanUnlock && m_can_spend_currency);
		}
		if (m_cannot_afford_gameobject_test_case) {
			m_cannot_afford_gameobject_test_case.SetActive(m_current_puzzle_group.CanUnlock && !m_can_spend_currency);
		}

		// The array must be assigned in the inspector; null entries inside it are skipped.
		for (int i = 0; i < m_not_locked_gameobjects.Length; i++) {
			if (m_not_locked_gameobjects[i]) {
				m_not_locked_gameobjects[i].SetActive(m_current_puzzle_group.CanUnlock);
			}
		}
	}

	protected override void on_dismiss_start() {
		base.on_dismiss_start();
	}

	/// <summary>
	/// Spends the coins and unlocks the current group.
	/// </summary>
	public void unlock_group() {
		// The group is marked purchased before the coins are deducted and before the callback
		// runs, so the callback already sees it as unlocked.
		m_current_puzzle_group.SpecialPackIsPurchased = true;
		PowerManager.Instance.change_currency_amount(-PuzzleGroupManager.Instance.PuzzlePackCost, true, false);

		if (m_purchase_successful_event != null) {
			m_purchase_successful_event();
		}

		dismiss();
	}

	/// <summary>
	/// Goes to coin shop
	/// </summary>
	private void open_shop() {
		dismiss();
		GameUIManager.Instance.open_shop(ShopScreen.ShopPage.Coins);
	}

	/// <summary>
	/// Picks the layout and the setlist offer from the current case study.
	/// </summary>
	private void setup_case_study_info() {
		// Only a case whose parameter is "offer" selects the test layout. Any other case, or no
		// case at all, falls back to the control layout.
		Case offer_case = CaseStudyManager.get_current_case_study_case("UnlockAllSetlistsOffer");
		if (offer_case != null && offer_case.m_parameter_name == "offer") {
			if (m_test_case_layout != null) {
				m_test_case_layout.SetActive(true);
			}
			if (m_control_case_layout != null) {
				m_control_case_layout.SetActive(false);
			}
		} else {
			if (m_test_case_layout != null) {
				m_test_case_layout.SetActive(false);
			}
			if (m_control_case_layout != null) {
				m_control_case_layout.SetActive(true);
			}
		}

		if (m_purchase_all_setlists_button != null) {
			string offer_str = "Unlock Premium Setlists ";
			Case cost_case = CaseStudyManager.get_current_case_study_case("UnlockAllSetlistsCost");
			if (cost_case != null) {
				// The cost case parameter is appended after the trailing space. For example,
				// parameter "b" gives "Unlock Premium Setlists b". Without a case, the string
				// keeps its trailing space.
				offer_str += cost_case.m_parameter_name;
			}
			m_purchase_all_setlists_button.set_iap_offer(offer_str);
		}
	}
}
