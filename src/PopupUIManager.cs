/*
 * Creates popups on first request from prefab references and keeps one instance of each type under
 * this object. Each popup it creates reports show and dismiss here. The manager passes these on to
 * s_popup_show_event and s_popup_dismiss_event and keeps an ordered stack of open popups, so the
 * newest can be dismissed. On Awake it builds the error popup at once when no internet is
 * available, otherwise after five seconds, and leaves it hidden. Tutorial requests are handed to
 * TutorialManager.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PopupUIManager : MonoBehaviour
{
	public static event System.Action<PopupBase> s_popup_show_event = null;
	public static event System.Action<PopupBase> s_popup_dismiss_event = null;
	
	/// <summary>
	/// Every popup created by get_popup, searched in order by type; it holds at most one entry per
	/// type, because one is added only when no match exists.
	/// </summary>
	private List<PopupBase> m_popups = new List<PopupBase>();
	
	// stack from oldest opened to most recently opened
	// used to dismiss the top popup on back buttons
	private List<PopupBase> m_popup_stack = new List<PopupBase>();

	private static PopupUIManager s_instance = null;
	
	private void Awake()
	{
		s_instance = this;
		
		//if there's no internet, don't wait 5 seconds to set up the error popup
		if (UIPrefabReferences.Instance != null && GameUIManager.Instance.is_internet_available() == false)
		{
			instantiate_error_message_popup();
		}
		else
		{
			// The delayed path is also taken when UIPrefabReferences.Instance is null.
			StartCoroutine(instantiate_error_message_popup_later());
		}
	}
	
	public static PopupUIManager Instance {
		get {
			if ( s_instance == null )
			{
				// Falls back to finding a scene object named PopupUIManager when Awake has not run
				// yet.
				s_instance = GameObject.Find("PopupUIManager").GetComponent<PopupUIManager>();
			}
			return s_instance;
		}
	}
	
	public bool is_popup_active(PopupBase.PopupType popup_type)
	{
		for (int i = 0; i < m_popups.Count; i++) {
			// Reports only on the first popup of that type and never creates one, so a type not
			// yet requested returns false.
			if (m_popups[i].popup_type == popup_type) {
				return m_popups[i].gameObject.activeInHierarchy;
			}
		}
		return false;
	}
	
	public void show_popup(PopupBase.PopupType popup_type)
	{
		// get_popup creates the popup on first use; a type it cannot create is ignored.
		PopupBase popup = get_popup(popup_type);
		
		if(popup != null)
		{
			popup.show();
		}
	}
	
	public bool show_tutorial_popup(TutorialManager.TutorialTipCategories tip_category)
	{
		if(TutorialManager.Instance != null)
		{
			// Returns what play_next_tutorial_tip_in_set returns, or false when there is no
			// TutorialManager instance.
			return TutorialManager.Instance.play_next_tutorial_tip_in_set(tip_category);
		}
		
		return false;
	}

	public PopupBase get_popup(PopupBase.PopupType popup_type)
	{
		PopupBase popup = null;

		if(popup_type != PopupBase.PopupType.None)
		{
			for (int i = 0; i < m_popups.Count; i++) {
				if (m_popups[i].popup_type == popup_type) {
					popup = m_popups[i];
					break;
				}
			}
		}
		else
		{
			// None is not looked up. It then matches no case in the switch, so an error is logged
			// and null is returned.
			Debug.LogWarning("popup_type is None!");
		}
		
		if (popup == null) {
			// Types with no case here, and types whose instantiation returns null, leave popup
			// null.
			switch(popup_type)
			{
				case PopupBase.PopupType.ErrorMessage:
					popup = UnityHelper.instantiate_singleton<PopupError>(UIPrefabReferences.ErrorMessage);
					break;
				case PopupBase.PopupType.LockedGroup:
					popup = UnityHelper.instantiate_singleton<PopupLockedGroup>(UIPrefabReferences.LockedGroup);
					break;
				case PopupBase.PopupType.OutOfPuzzles:
					popup = UnityHelper.instantiate_singleton<PopupOutOfPuzzles>(UIPrefabReferences.OutOfPuzzles);
					break;
				case PopupBase.PopupType.PlatinumModeExit:
					popup = UnityHelper.instantiate_singleton<PopupPlatinumExit>(UIPrefabReferences.PlatinumExit);
					break;
				case PopupBase.PopupType.PlatinumModeLocked:
					popup = UnityHelper.instantiate_singleton<PopupPlatinumModeLocked>(UIPrefabReferences.PlatinumLocked);
					break;
				case PopupBase.PopupType.PlatinumStartOrFinish:
					popup = UnityHelper.instantiate_singleton<PopupPlatinumComplete>(UIPrefabReferences.PlatinumStartAndCongrats);
					break;
				case PopupBase.PopupType.PlatinumSuccess:
					popup = UnityHelper.instantiate_singleton<PopupPlatinumSuccess>(UIPrefabReferences.PlatinumSuccess);
					break;
				case PopupBase.PopupType.PowerPanel:
					popup = UnityHelper.instantiate_singleton<PopupPowerPanel>(UIPrefabReferences.PowerPanel);
					break;
				case PopupBase.PopupType.Sale:
					popup = UnityHelper.instantiate_singleton<PopupSale>(UIPrefabReferences.SalesPopup);
					break;
				case PopupBase.PopupType.SpecialIAP:
					popup = UnityHelper.instantiate_singleton<PopupSpecialIAP>(UIPrefabReferences.SpecialIAP);
					break;
				case PopupBase.PopupType.Success:
					popup = UnityHelper.instantiate_singleton<PopupSuccess>(UIPrefabReferences.SuccessPopup);
					break;
				case PopupBase.PopupType.ThemeMessage:
					popup = UnityHelper.instantiate_singleton<PopupTheme>(UIPrefabReferences.ThemePopup);
					break;
				case PopupBase.PopupType.TryAgain:
					popup = UnityHelper.instantiate_singleton<PopupTween>(UIPrefabReferences.TryAgain);
					break;
				case PopupBase.PopupType.TwitterConfirmation:
					popup = UnityHelper.instantiate_singleton<PopupSocialNetworking>(UIPrefabReferences.TwitterConfirmation);
					break;
				case PopupBase.PopupType.DownloadGroup:
					popup = UnityHelper.instantiate_singleton<PopupDownloadGroup>(UIPrefabReferences.DownloadConfirmation);
					break;
				case PopupBase.PopupType.InternalCrossPromo:
					popup = UnityHelper.instantiate_singleton<InternalCrossPromoPopUp>(UIPrefabReferences.InternalCrossPromo);
					break;
				case PopupBase.PopupType.PurchaseSpecialPuzzlePack:
					popup = UnityHelper.instantiate_singleton<PopupPurchaseSpecialPuzzlePack>(UIPrefabReferences.PurchaseSpecialPuzzlePack);
					break;
			}
			
			if(popup != null)
			{
				// The handlers are added before init and only once per popup, since a popup is
				// built only when none of its type exists yet.
				popup.m_popup_show_event += on_popup_show_event;
				popup.m_popup_dismiss_event += on_popup_dismiss_event;
				
				popup.init();
				
				m_popups.Add(popup);
				
				UnityHelper.add_child_to_parent(popup.gameObject, gameObject);
			}
			else
			{
				Debug.LogError("couldn't instantiate popup: " + popup_type);
			}
		}
		
		return popup;
	}
	
	public bool dismiss_top_popup()
	{
		if(m_popup_stack.Count > 0)
		{
			// Dismisses the newest entry and returns true. Removing it from the stack is left to
			// on_popup_dismiss_event.
			PopupBase latest_popup = m_popup_stack[m_popup_stack.Count - 1];
			
			latest_popup.dismiss();
			
			return true;
		}
		
		return false;
	}
	
	public void on_popup_show_event(PopupBase popup)
	{
		if (s_popup_show_event != null)
		{
			s_popup_show_event(popup);
		}
		
		// A popup already on the stack is not moved, so showing it again keeps its earlier place
		// in the order.
		if(popup != null && m_popup_stack.Contains(popup) == false)
		{
			m_popup_stack.Add(popup);
		}
	}
	
	public void on_popup_dismiss_event(PopupBase popup)
	{
		if (s_popup_dismiss_event != null)
		{
			s_popup_dismiss_event(popup);
		}
		
		if(popup != null && m_popup_stack.Contains(popup))
		{
			m_popup_stack.Remove(popup);
		}
	}
	
	private void instantiate_error_message_popup()
	{
		// Gets or creates the error popup, runs init on its PopupMessage component if it has one,
		// and then hides it until needed.
		PopupBase error_popup = get_popup(PopupBase.PopupType.ErrorMessage);
		
		PopupMessage popup_message = error_popup.gameObject.GetComponent<PopupMessage>();
		
		if (popup_message != null)
		{
			popup_message.init();
		}
		
		error_popup.gameObject.SetActive(false);
	}
	
	private IEnumerator instantiate_error_message_popup_later()
	{
		yield return new WaitForSeconds(5f);
		
		instantiate_error_message_popup();
	}
}
