/*
 * A special IAP button that registers itself with the game UI manager on Awake, passing its
 * force-close flag, and looks up its offer by name through the IAP manager.
 */
using UnityEngine;

public class UIExternalIAPButton : UISpecialIAPButton 
{
	[SerializeField]
	private string m_iap_offer_name = string.Empty;

	[SerializeField]
	bool m_force_close_shop_after_adding = false;

	void Awake() 
	{
		if(GameUIManager.Instance != null)
		{
			GameUIManager.Instance.add_external_iap_button(this, m_force_close_shop_after_adding);
		}
	}

	public IAPOffer get_iap_offer()
	{
		return IAPManager.Instance.get_offer_by_name(m_iap_offer_name);
	}

	public void set_iap_offer(string offer_name)
	{
		m_iap_offer_name = offer_name;
		Offer = get_iap_offer();
	}
}
