/*
 * A snap-drag page that exposes its inspector-assigned puzzle group rows.
 */
using UnityEngine;

public class UIPuzzlePage : UISnapDragPage
{
	[SerializeField] private PuzzleGroupRowUI[] m_page_rows = null;

	public PuzzleGroupRowUI[] PuzzleGroupRows
	{
		get
		{
			return m_page_rows;
		}
	}
}
