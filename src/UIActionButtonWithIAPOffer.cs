/*
 * Action button holding an IAP offer that click listeners can read from it.
 */
using UnityEngine;

public class UIActionButtonWithIAPOffer : UIActionButton
{
	public IAPOffer Offer { get; set; }
}
