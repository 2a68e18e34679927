using System;
using UnityEngine;

/// <summary>
/// This sale will occur every 3 days since the last reset. The reset will happen if the player either acquires Flurry/Tapjoy coins or purchases something.
/// </summary>
[IAPSaleName("Generic Sale")]
public class IAPSaleGeneric : IAPSale
{
	/// <summary>
	/// Holds when the current sale ends; writing DateTime.MinValue makes should_activate treat the
	/// sale as over.
	/// </summary>
	public const string SALE_EXPIRATION_TIME_KEY = "SM::sale_expired";


	public const string LAST_SALE_RESET_TIME = "SM:last_sale_reset_time";


	private const int DAYS_TO_WAIT_SINCE_RESET = 3;
	private const int DAYS_TO_SHOW_SALE = 1;


	/// <summary>
	/// Set only when the popup is shown; this class never clears it.
	/// </summary>
	public static bool SalePopupShown { get; private set; }


	
	#region Public Interface


	public static void debug_begin_sale()
	{
		if( !TimeUtility.has_key( SALE_EXPIRATION_TIME_KEY ) )
			TimeUtility.save_date_with_key( SALE_EXPIRATION_TIME_KEY, DateTime.Now.AddDays( DAYS_TO_SHOW_SALE ) );
		
		GameUIManager.Instance.show_sale_popup();
		SalePopupShown = true;
		
		SaleButtons sb = UnityHelper.instantiate_singleton<SaleButtons>( UIPrefabReferences.SaleButtons, string.Empty, 5 );
		GameUIManager.Instance.register_display_object( sb.gameObject, GameUIManager.PanelScreenTypes.None );
		sb.init();
	}

	#endregion



	public override bool should_activate()
	{
		if( TutorialManager.need_to_show_tutorial( TutorialManager.TutorialTipCategories.PuzzlesAndClues ) )
			return false;
		
		// If the saved sale expiration time has been reached, we're done.
		if( DateTime.Now >= TimeUtility.get_date_from_key( SALE_EXPIRATION_TIME_KEY, DateTime.MaxValue ) )
			return false;

		
		// If there has never been a sale reset time, reset it and return false so it will show in 3 days instead.
		if( !TimeUtility.has_key( LAST_SALE_RESET_TIME ) )
		{
			TimeUtility.save_date_with_key( LAST_SALE_RESET_TIME, DateTime.Now );
			return false;
		}


		// Example: a reset on Monday at noon lets the sale activate from Thursday at noon.
		if( (DateTime.Now - TimeUtility.get_date_from_key( LAST_SALE_RESET_TIME, DateTime.Now )).TotalDays >= DAYS_TO_WAIT_SINCE_RESET )
			return true;

		return false;
	}


	#region Listeners

	/// <summary>
	/// The handlers are static, so a purchase or coins from either source each reset the sale
	/// clock.
	/// </summary>
	private void Start()
	{
		IAPManager.Instance.on_purchase_successful_event += on_purchase_successful;
		SongAdLogic.s_on_coins_earned_event += on_flurry_coins_earned;
		TapjoyManager.s_coins_received_event += on_tapjoy_coins_received;
	}

	#endregion


	protected override void activate_internal()
	{
		// The end time is set once, one day after the first activation; later activations keep it.
		if( !TimeUtility.has_key( SALE_EXPIRATION_TIME_KEY ) )
			TimeUtility.save_date_with_key( SALE_EXPIRATION_TIME_KEY, DateTime.Now.AddDays( DAYS_TO_SHOW_SALE ) );

		
		GameUIManager.Instance.show_sale_popup();
		SalePopupShown = true;
		
		SaleButtons sb = UnityHelper.instantiate_singleton<SaleButtons>( UIPrefabReferences.SaleButtons, string.Empty, 5 );
		GameUIManager.Instance.register_display_object( sb.gameObject, GameUIManager.PanelScreenTypes.None );
		sb.init();
	}
		
		
	protected override void deactivate_internal()
	{}


	#region Sale Reset Action Listeners

	private static void on_purchase_successful( IAPOffer offer )
	{
		process_sale_reset_action();
	}
	
	
	/// <summary>
	/// Callback for the flurry coins earned
	/// </summary>
	private static void on_flurry_coins_earned( int amount )
	{
		process_sale_reset_action();
	}
	
	
	/// <summary>
	/// Callback for tapjoy coins earned
	/// </summary>
	private static void on_tapjoy_coins_received( int amount )
	{
		process_sale_reset_action();
	}


	/// <summary>
	/// Restarts the three-day wait and marks any running sale as over, then lets IAPManager
	/// re-evaluate sales.
	/// </summary>
	private static void process_sale_reset_action()
	{
		TimeUtility.save_date_with_key( LAST_SALE_RESET_TIME, DateTime.Now );
		TimeUtility.save_date_with_key( SALE_EXPIRATION_TIME_KEY, DateTime.MinValue );
		
		IAPManager.Instance.process_sales();
	}

	#endregion
}
