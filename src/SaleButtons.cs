/************************************************************************************/
/*
	Class which handles the display of a sale and the controls surrounding it.
*/
/************************************************************************************/

using UnityEngine;


public class SaleButtons : MonoBehaviour
{
	[SerializeField] UIPulsatingObject m_sale_button;

	public void init()
	{ 
		m_sale_button.set_initial_values();
		refresh();
	}
	
	public void refresh()
	{
		// Only refreshes while active in the hierarchy, so calls made while the screen is hidden
		// change nothing until the next refresh.
		if(gameObject.activeInHierarchy) //put this in because during the initial camera views this component's screen is set to inactive, so randomly kept getting coins in the initial screen
		{
			if(IAPManager.Instance.CurrentSale != null)
			{
				m_sale_button.gameObject.SetActive(true);
			}
			else
			{
				m_sale_button.gameObject.SetActive(false);
			}
		}
	}
	
	void show_sale_popup()
	{
		GameUIManager.Instance.show_sale_popup();
	}
}
