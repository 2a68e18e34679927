/// <summary>
/// Base class for the pages a snap-drag panel recycles; it holds each page's currently assigned
/// page number.
/// </summary>
public abstract class UISnapDragPage : UnityEngine.MonoBehaviour
{
	public int PageNumber { get; set; }
}
