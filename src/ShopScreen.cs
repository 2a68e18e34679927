/************************************************************************************/
/*
	Class which handles the 'Shop' screen.
*/
/************************************************************************************/

using UnityEngine;
using System.Linq;

public class ShopScreen : MonoBehaviour
{
	public GameObject CoinsDisplayObject { get { return m_coins_display; } }
	public GameObject SpecialsDisplayObject { get { return m_specials_display; } }
	public GameObject ThemesDisplayObject { get { return m_themes_display; } }
	public enum ShopPage
	{
		Coins,
		Specials,
		Themes,
	};

	[SerializeField] private GameObject m_coins_display = null;
	[SerializeField] private GameObject m_specials_display = null;
	[SerializeField] private GameObject m_themes_display = null;
	[SerializeField] private PurchaseUX m_purchase_ux = null;
	[SerializeField] private GameObject m_restore_button = null;
	
	[SerializeField] GameObject[] m_free_coin_buttons;
	[SerializeField] UIGrid m_button_grid;

	public void dismiss()
	{
		PuzzleGroupStyleSelector.show_pages(true);
		// This component lives in the persists scene, thus since the game ui/ settings menu wont call dismiss, the shop X button has to.
		gameObject.SetActive(false);
	}

	public void show_coins_display()
	{
		// Enable the gameobject if it isn't already enabled.
		if(!gameObject.activeInHierarchy)
		{
			NGUITools.SetActive(gameObject, true);
		}
		// The page is turned on before refresh so the purchase UI updates while it is visible; the
		// other pages are then turned off.
		NGUITools.SetActive(m_coins_display, true);
		m_purchase_ux.refresh();
		NGUITools.SetActive(m_specials_display, false);
		NGUITools.SetActive(m_themes_display, false);
	}

	public void show_specials_display()
	{
		// Enable the gameobject if it isn't already enabled.
		if(!gameObject.activeInHierarchy)
		{
			NGUITools.SetActive(gameObject, true);
		}
		NGUITools.SetActive(m_specials_display, true);
		m_purchase_ux.refresh();
		NGUITools.SetActive(m_coins_display, false);
		NGUITools.SetActive(m_themes_display, false);
	}

	public void show_themes_display()
	{
		// Enable the gameobject if it isn't already enabled.
		if(!gameObject.activeInHierarchy)
		{
			NGUITools.SetActive(gameObject, true);
		}
		NGUITools.SetActive(m_themes_display, true);
		gameObject.GetComponent<ThemeScreen>().refresh();
		NGUITools.SetActive(m_coins_display, false);
		NGUITools.SetActive(m_specials_display, false);
	}

	public void init()
	{
		// Refresh the coin and rebate offers.
		m_purchase_ux.init(IAPManager.Instance.ToArray());

		GameUIManager.s_sub_screen_activated_event += on_shop_screen_activation;

		if(Platforms.IsAmazon)
		{
			for(int i = 0; i < m_free_coin_buttons.Length; ++i)
			{
				if(m_free_coin_buttons[i] != null)
				{
					// Destroying the free coin buttons leaves gaps in the grid. It is then shifted
					// left by half a cell and set to 2 per line so the rest center.
					GameObject.DestroyImmediate(m_free_coin_buttons[i]);
					m_free_coin_buttons[i] = null;
				}
			}
			if(m_button_grid != null)
			{
				Vector3 pos = m_button_grid.gameObject.transform.localPosition;
				m_button_grid.gameObject.transform.localPosition = new Vector3(-m_button_grid.cellWidth / 2, pos.y, pos.z);
				m_button_grid.maxPerLine = 2;
				m_button_grid.Reposition();
			}
		}

		// (Amazon)
		if(Platforms.IsAmazon)
		{
			DestroyImmediate(m_restore_button);
		}
	}

	private void on_shop_screen_activation(GameUIManager.PanelScreenTypes screen_type)
	{
		if(screen_type == GameUIManager.PanelScreenTypes.ShopSubScreen)
		{
			// Offers are rebuilt each time the shop subscreen opens, so prices and sales stay
			// current.
			m_purchase_ux.populate(IAPManager.Instance.ToArray());
		}
	}

	// Shows the tapjoy offerwall.
	private void show_tapjoy_offerwall()
	{
		// Launch the tapjoy offerwall.	
		SongAdLogic.show_tapjoy();
	}

	// Shows the video interstitial.
	private void show_flurry_video()
	{
		// Launch the Flurry Video Interstitial
		SongAdLogic.show_video();
	}

	public PurchaseUX get_purchase_ux()
	{
		return m_purchase_ux;
	}

	public void refresh_iap_buttons()
	{
        m_purchase_ux.refresh();
	}
}
