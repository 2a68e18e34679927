using System.Collections.Generic;

/// <summary>
/// A layer that InputManager asks, in the order the layers were added, before it raycasts the touches;
/// returning false stops the touches there.
/// </summary>
public interface IInputLayer
{
	bool should_continue_processing(List<TouchResult> touch_results);
}
