/*
 * Stores one inspector-set style string; it has no behaviour and also runs in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ThemeWidgetUpdater : MonoBehaviour {
	[SerializeField] private 	string 						m_style = string.Empty;
}
