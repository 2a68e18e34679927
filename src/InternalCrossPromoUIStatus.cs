/// <summary>
/// The saved progress of the current cross promotion: 0 until the player goes to the promoted
/// game's store page, then IN_PROGRESS, then COMPLETED once it is installed and rewarded.
/// </summary>
public enum InternalCrossPromoUIStatus
{
	IN_PROGRESS = 1,
	COMPLETED = 2
}
