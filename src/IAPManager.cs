using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Class contains all business logic for In App Purchase Manager.
/// </summary>
/// @ingroup Game-Core
/// This class manages In App Purchases.
public class IAPManager : MonoBehaviour, IEnumerable, IEnumerable<IAPOffer>
{

	public string OfferSpreadsheetName
	{
		get { return m_offer_spreadsheet_name; }
	}
	public string SaleSpreadsheetName
	{
		get { return m_sale_spreadsheet_name; }
	}



	// In App Purchase Offers are serialized in GoogleSheets.  The name of this
	// Sheet is listed here.  Each offer is attached as a game object.
	[SerializeField]
	private string m_offer_spreadsheet_name = string.Empty;
	// In App Purchase Sales are serialized into GoogleSheets
	[SerializeField]
	private string m_sale_spreadsheet_name = string.Empty;

	// All in-app offers are stored in Unity as game objects.
	// Note: We use this rather than prefabs because it allows for extremely
	// fast development on non-windows boxes.
	private List<IAPOffer> m_offers = new List<IAPOffer>();
	private List<IAPSale> m_sales = new List<IAPSale>();

	// has the player made a purchase at any point in the game (checked with PlayerPrefs on initialization)
	private bool m_has_made_purchase_ever = false;
	
	// The number of purchases the player has made since the game was initialized.
	// (a user session may terminate without the player reinitializing the app)
	private bool m_has_made_purchase_this_session = false;
	
	
	private IIAPPlatform m_iap_platform;

	// the singleton instance
	private static IAPManager s_instance;
	// the name of the gameobject that will be created for the singleton
	private static readonly string IAP_MANAGER_NAME = "IAPManager";
	// the name of the IAPManager assets (when building the in-app purchasing sale/offers assets)
	public static readonly string IAP_ASSET_NAME = "IAPManager";
	public static readonly string IAP_ASSET_PATH = "Assets/Resources/IAPManager.prefab";
	
	private IAPManager()
	{
	}
	
	private IAPSale m_current_sale = null;

	//Events:
	public event Action on_initialized_event;
	public event Action<IAPOffer> on_purchase_successful_event;	
	public event Action<string> on_purchase_failed_event;
	public event Action<string> on_purchase_initiated_event;
	public event Action<IIAPSale, IIAPSale> on_active_sale_changed_event;

	/// <summary>
    /// Gets the one and only instance of this class.
	/// </summary>
    public static IAPManager Instance
    {
		get
		{
			if(s_instance == null)
			{
				// try to find it in the scene
				GameObject hub_object = GameObject.Find(IAP_MANAGER_NAME);
				// if manger is not found instantiate it
				if(hub_object == null)
				{
					var prefab = Resources.Load(IAP_ASSET_NAME);
					// Loads the prefab from Resources by name; if it is missing, the cast gives
					// null and the next line throws.
					hub_object = Instantiate(prefab) as GameObject;
					hub_object.name = IAP_MANAGER_NAME;
				}
				s_instance = hub_object.GetComponent<IAPManager>();
				// if the object was not found add it to the gameobject
				if(s_instance == null)
				{
					s_instance = hub_object.AddComponent<IAPManager>();
				}

				DontDestroyOnLoad(hub_object);
			}
			
			return s_instance;
		}
	}

	private IIAPPlatform IAP
	{ get { return m_iap_platform; } }

	public bool Initialized
	{
		// The platform is created in Start, so these properties throw if read before Start has
		// run.
		get { return m_iap_platform.Initialized; }
	}

	public bool ReadyForPurchases
	{
		get { return m_iap_platform.ReadyForPurchases; }
	}

	public bool PurchaseInProgress
	{
		get { return m_iap_platform.OngoingTransaction != null; }
	}

	public IIAPSale CurrentSale
	{ get { return m_current_sale; } }

	/// <summary>
	/// True if the player has made an In App Purchase this session.
	/// Note: On android it typically causes a restart if making a purchase.  So this call is
	/// primarly applicable to Amazon devices.
	/// </summary>
	public bool MadePurchaseThisSession
	{ get { return m_has_made_purchase_this_session; } } 

	/// <summary>
	/// Returns true if the player has ever made an IAP.
	/// </summary>
	public bool MadePurchaseEver
	{
		get { return m_has_made_purchase_ever; }
	}

	private const string LIFETIME_PURCHASE_MADE_KEY = "LIFETIME_PURCHASE_MADE";
	

	private void Awake()
	{
		// get all offers from the game object
		IAPOffer[] offers = GetComponents<IAPOffer>();
		// Offers and sales come from components on this object, so a new offer must be added there
		// as a component.
		m_offers.AddRange(offers);

		// get all sales from the game object
		IAPSale[] sales = GetComponents<IAPSale>();
		m_sales.AddRange(sales);

		// The lifetime flag is stored as 1 in PlayerPrefs; any other value reads as no purchase.
		m_has_made_purchase_ever = PlayerPrefs.GetInt(LIFETIME_PURCHASE_MADE_KEY, 0) == 1;
	}

	private void Start()
	{
		// Amazon devices use the Amazon store; every other platform uses the Google store.
		if(Platforms.IsAmazon)
		{
			m_iap_platform = new IAPPlatformAmazon();
		}
		else
		{
			m_iap_platform = new IAPPlatformGoogle();
		}

		//iap listeners
		m_iap_platform.on_initialized_event += on_initialized_internal;
		m_iap_platform.on_purchase_initiated_event += on_purchase_initiated_internal;
		m_iap_platform.on_purchase_complete_event += on_purchase_successful_internal;
		m_iap_platform.on_purchase_failed_event += on_purchase_failed_internal;
		SessionManager.OnApplicationResumeEvent += on_resume_listener;

		// call the initialize method of the platform
		if(NetworkStateManager.isConnected) {
			m_iap_platform.init();
		} else {
			StartCoroutine(init_coroutine());
		}

		// set the outside reference to platform
		foreach(IAPOffer offer in m_offers)
		{
			// Offers get the platform right away, even before its init finishes.
			offer.set_iap_platform(m_iap_platform);
		}
	}

	private const float INIT_COROUTINE_CHECK_INTERVAL = 10.0f;

	/// <summary>
	/// Coroutine waiting for connectivity to call iap init.
	/// </summary>
	/// <returns>The coroutine.</returns>
	private IEnumerator init_coroutine() {
		//wait for connectivity.
		while(!NetworkStateManager.isConnected) {
			yield return new WaitForSeconds(INIT_COROUTINE_CHECK_INTERVAL);
		}
		m_iap_platform.init();
	}

	/// <summary>
	/// A function to get the offer by name (this is the unique name of the game object component).
	/// </summary>
	/// <returns>
	/// The offer by name.
	/// </returns>
	public IAPOffer get_offer_by_name(string name)
	{
		// Matching is case-insensitive; with duplicates the first offer in component order wins.
		return m_offers.Find(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
	}

	/// <summary>
	/// A function to get the offer by its offer ID.
	/// </summary>
	/// <returns>
	/// The offer by offer identifier.
	/// </returns>
	/// <param name='id'>
	/// Identifier.
	/// </param>
	public IAPOffer get_offer_by_offer_id(string id)
	{
		return m_offers.Find(x => x.OfferID.Equals(id, StringComparison.OrdinalIgnoreCase));
	}

	/// <summary>
	/// Call this function to validate the current active sale and if necessary activate or deactive a new sale.
	/// </summary>
	public void process_sales()
	{
		IAPSale old_sale = m_current_sale;
		IAPSale new_sale = null;

		// Always true here; the first sale in component order that should activate is chosen.
		if(new_sale == null)
		{
			foreach(IAPSale sale in m_sales)
			{
				if(sale.should_activate())
				{
					new_sale = sale;
					break;
				}
			}
		}
		
		// check if we need to switch sales
		if(old_sale != new_sale)
		{
			if(old_sale != null)
			{
				// The old sale is deactivated before the new one activates, so two sales are never
				// active at once.
				old_sale.deactivate();
			}
			
			m_current_sale = new_sale;
			if(new_sale != null)
			{
				new_sale.activate();
			}
		
			// inform the subscribers that the sale changed
			invoke_active_sale_changed_event(old_sale, new_sale);
		}
	}

	/// <summary>
	/// A function that returns all in-app purchases by offer ids that are in the format of "assertid.assetname" without quotes.
	/// </summary>
	/// <returns>
	/// All offer ids.
	/// </returns>
	public string[] get_all_offer_ids()
	{
		// Includes disabled offers, unlike the enumerator, which yields only enabled ones.
		return m_offers.Select(x => x.OfferID).ToArray();
	}

	/// This will return all offers that are enabled.
	public IEnumerator<IAPOffer> GetEnumerator()
	{
		return get_offer_enumerator();
	}
	
	/// This will return all offers that are enabled.
	IEnumerator System.Collections.IEnumerable.GetEnumerator()
	{											
		return get_offer_enumerator();
	}

	private IEnumerator<IAPOffer> get_offer_enumerator()
	{
		foreach(IAPOffer offer in m_offers)
		{							
			if(offer.OfferEnabled)
			{
				yield return offer;
			}
		}
	}

	//Private Event Helpers:

	private void on_initialized_internal()
	{
		if(on_initialized_event != null)
			on_initialized_event();		
	}

	private void on_purchase_initiated_internal(string sku)
	{
		if(on_purchase_initiated_event != null)
			on_purchase_initiated_event(sku);		
	}

	private void on_purchase_successful_internal(string sku)
	{
		m_has_made_purchase_this_session = true;
		if(!m_has_made_purchase_ever) {
			m_has_made_purchase_ever = true;
			// PlayerPrefs is written only on the first purchase ever.
			PlayerPrefs.SetInt(LIFETIME_PURCHASE_MADE_KEY, 1);
		}

		if(on_purchase_successful_event != null) {
			// The offer is null when no offer matches the SKU, and subscribers receive that null.
			var offer = get_offer_by_offer_id(sku);
			on_purchase_successful_event(offer);
		}
	}

	private void on_purchase_failed_internal(string reason)
	{
		if(on_purchase_failed_event != null)
			on_purchase_failed_event(reason);
	}

	// Helper to determine if the player has made a new purchase
	private void on_resume_listener(bool new_session)
	{
		//on android due to the restart the variable will either be valid or false.
		//A new session resets the flag.
		if(new_session)
		{
			// Only a new session clears the flag; a plain resume keeps it.
			m_has_made_purchase_this_session = false;
		}
	}

	/// <summary>
	/// This will restore (re-issue) all iap transactions of non-consumable materials.
	///  
	/// * It is the responsibility of the caller to retain the stored transaction:
	/// *  NON_CONSUMABLE_PURCHASE, NON_CONSUMABLE_PURCHASE_SUBSCRIPTION, NON_CONSUMABLE_PURCHASE_TEST
	/// 
	/// NOTE: platform dependent!
	/// </summary>
	public void restore_transactions()
	{
		m_iap_platform.restore_transactions();
	}

	//Internal Methods:


	private void invoke_active_sale_changed_event(IIAPSale old_sale, IIAPSale new_sale)
	{
		if(on_active_sale_changed_event != null)
			on_active_sale_changed_event(old_sale, new_sale);
	}
};
