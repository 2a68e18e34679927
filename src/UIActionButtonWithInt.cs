using UnityEngine;

/// <summary>
/// Adds an int for click listeners to read; it stays zero until set.
/// </summary>
public class UIActionButtonWithInt : UIActionButton
{
	/// <summary>
	/// Passed to the event so that listeners can parse whichever info we attach to it here
	/// </summary>
	public int IntValue { get; set; }
}
