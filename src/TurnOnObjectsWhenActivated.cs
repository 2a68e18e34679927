/*
 * Each time it is enabled, it runs four object lists in a fixed order: plain activation, recursive
 * activation skipping "Keep Off" tags, plain deactivation, then NGUI recursive deactivation. An
 * object listed for both is left off. Null entries are skipped, but each array must be assigned.
 */
using UnityEngine;

public class TurnOnObjectsWhenActivated : MonoBehaviour {
	[SerializeField] private GameObject[]					m_game_objects_to_turn_on = null;
	[SerializeField] private GameObject[]					m_game_objects_to_turn_on_recursively = null;
	[SerializeField] private GameObject[]					m_game_objects_to_turn_off = null;
	[SerializeField] private GameObject[]					m_game_objects_to_turn_off_recursively = null;
	
	public void OnEnable() {
		apply();
	}
	
	private void apply() {
		for(int i=0; i<m_game_objects_to_turn_on.Length;++i) {
			if(m_game_objects_to_turn_on[i] != null) {
				m_game_objects_to_turn_on[i].SetActive(true);
			}
		}
		
		for(int i=0; i<m_game_objects_to_turn_on_recursively.Length;++i) {
			if(m_game_objects_to_turn_on_recursively[i] != null) {
				UnityHelper.set_active_ignoring_tag(m_game_objects_to_turn_on_recursively[i], "Keep Off");
			}
		}
		
		for(int i=0; i<m_game_objects_to_turn_off.Length;++i) {
			if(m_game_objects_to_turn_off[i] != null) {
				m_game_objects_to_turn_off[i].SetActive(false);
			}
		}
		
		for(int i=0; i<m_game_objects_to_turn_off_recursively.Length;++i) {
			if(m_game_objects_to_turn_off_recursively[i] != null) {
				NGUITools.SetActive(m_game_objects_to_turn_off_recursively[i], false);
			}
		}
	}
}
