using UnityEngine;
using System;

//========================================
// PuzzleGroupRowUI
//========================================
// 
// Description:
//  Populates each row of puzzle groups with the corresponding content as laid out in PuzzleGroupManager.
public class PuzzleGroupRowUI : MonoBehaviour 
{
	[SerializeField]
	protected UIPuzzleGroupSelectButton[] m_puzzle_group_buttons;
	[SerializeField]
	protected UIPuzzleGroupSelectButton[] m_platinum_group_buttons;
	[SerializeField]
	protected GameObject[] m_coming_soon_sprites;

	[SerializeField]
	protected ParticleSystem m_unlock_particle_effect;

	/////////////////////////////////////////////////////
	// Init functions called after instantiation.
	/////////////////////////////////////////////////////
	public virtual void init(Action<UIActionButton> button_pressed_event, int start_index)
	{
		for (int i = 0; i < m_puzzle_group_buttons.Length; i++)
		{
			// start_index is the first group of this row; groups beyond the total come back null
			// and show as coming soon.
			int puzz_group_index = start_index + i;
			PuzzleGroup puzzle_group = PuzzleGroupManager.Instance.get_puzzle_group(puzz_group_index);
			if (puzzle_group != null)
			{
				// initialize each button.
				m_puzzle_group_buttons[i].init(button_pressed_event, puzz_group_index);
				// The platinum array is indexed with the gold one, so it must be at least as long.
				m_platinum_group_buttons [i].init (button_pressed_event, puzz_group_index);

				if(PuzzleMain.CurrentGame == PuzzleMain.CurrentGameType.Moviez)
				{
					m_puzzle_group_buttons[i].ProgressBarActive = !puzzle_group.IsPuzzleGroupLocked && !puzzle_group.IsPuzzleGroupComplete;
				}

				// we need to complete all N puzzles in this puzzle group for progress to be at 100%
				if(!puzzle_group.IsPlatinumMode)
				{
					set_progress(m_puzzle_group_buttons[i], m_platinum_group_buttons[i], puzzle_group.NumberOfPuzzlesCompleted, puzzle_group.TotalNumberOfPuzzles);
				}
				// force platinum mode complete
				else
				{	
					set_progress_platinum(m_puzzle_group_buttons[i], m_platinum_group_buttons[i], puzzle_group.CurrentPlatinumRecords);
				}
			}

			// Coming soon sprites may be fewer than the buttons; extra slots are skipped.
			if (i < m_coming_soon_sprites.Length)
			{
				// Keep this off unittag controlled if it needs to be.
				UnityHelper.set_active_and_tag(m_coming_soon_sprites[i], (puzzle_group == null), "Untagged", "Keep Off");
			}

			// Exactly one of gold or platinum is shown: platinum only once the group is in
			// platinum mode with at least one record.
			UnityHelper.set_active_and_tag(m_puzzle_group_buttons[i].gameObject, (puzzle_group != null) && !(puzzle_group.IsPlatinumMode && puzzle_group.CurrentPlatinumRecords > 0), "Untagged", "Keep Off");
			UnityHelper.set_active_and_tag(m_platinum_group_buttons[i].gameObject, (puzzle_group != null) && (puzzle_group.IsPlatinumMode && puzzle_group.CurrentPlatinumRecords > 0), "Untagged", "Keep Off");
		}

		// Make sure the particle system is clear.
		if (m_unlock_particle_effect != null)
		{
			m_unlock_particle_effect.Clear();
		}

		// Register for callbacks.
		PuzzleGroup.s_puzzle_group_unlocked += this.puzzle_group_unlocked_listener;
		PuzzleGroupManager.s_puzzle_group_completed_event += this.puzzle_group_completed_listener;
		PuzzleGroup.s_puzzle_group_timer_started += this.puzzle_group_timer_started_listener;
	}

	/////////////////////////////////////////////////////
	// Should the update call encounter a puzzle group in
	// this list, tell it to update it's progress.
	/////////////////////////////////////////////////////
	public virtual bool try_update_puzzle_group(PuzzleGroup puzzle_group)
	{
		for (int i = 0; i < m_puzzle_group_buttons.Length; i++)
		{
			if (m_puzzle_group_buttons[i].PuzzleGroup == puzzle_group)
			{
				if(!puzzle_group.IsPlatinumMode)
				{
					set_progress(m_puzzle_group_buttons[i], m_platinum_group_buttons[i], puzzle_group.NumberOfPuzzlesCompleted, puzzle_group.TotalNumberOfPuzzles);
				}
				// force platinum mode complete
				else
				{	
					set_progress_platinum(m_puzzle_group_buttons[i], m_platinum_group_buttons[i], puzzle_group.CurrentPlatinumRecords);
				}
				return true;
			}
		}
		return false;
	}

	/////////////////////////////////////////////////////
	// OnDestroy - Unregister callbacks.
	/////////////////////////////////////////////////////
	void OnDestroy()
	{
		PuzzleGroup.s_puzzle_group_unlocked -= this.puzzle_group_unlocked_listener;
		PuzzleGroupManager.s_puzzle_group_completed_event -= this.puzzle_group_completed_listener;
		PuzzleGroup.s_puzzle_group_timer_started -= this.puzzle_group_timer_started_listener;

	}
		
	/////////////////////////////////////////////////////
	// Puzzle group progress/banner state setting
	// functions
	/////////////////////////////////////////////////////
	public virtual void set_progress(UIPuzzleGroupSelectButton gold_button, UIPuzzleGroupSelectButton platinum_button, int completed, int total)
	{
		// Set progress for button.
		gold_button.ProgressFillAmount = (float) completed/(float) total;
		
		// if starting to get platinum records, start to fill up the bar progress
		if(PuzzleGroupManager.PuzzleGroupsUntilPlatinum > 0 && completed >= total)
		{
			gold_button.set_show_completed_banner();
			
			if(PuzzleMain.CurrentGame == PuzzleMain.CurrentGameType.Moviez)
			{
				gold_button.ProgressBarActive = false;
			}
		}
		
		// Captured before forcing active, so a button that started hidden is hidden again
		// afterwards.
		bool was_gold_button_active = gold_button.gameObject.activeInHierarchy;
		UnityHelper.set_active_and_tag(gold_button.gameObject, true, "Untagged", "Keep Off");
		UnityHelper.set_active_and_tag(platinum_button.gameObject, false, "Untagged", "Keep Off");
		gold_button.set_pulsating(PuzzleGroupManager.PuzzleGroupsUntilPlatinum <= 0 && completed >= total);
		
		if(!was_gold_button_active)
		{
			// force the SetActive state to properly enable gameObject for tweens to fire properly
			NGUITools.SetActive(gold_button.gameObject, was_gold_button_active);
		}
	}

	public virtual void set_progress_platinum(UIPuzzleGroupSelectButton gold_button, UIPuzzleGroupSelectButton platinum_button, int platinum_records)
	{	
		// Set progress for button.
		gold_button.ProgressFillAmount = 1;
		platinum_button.ProgressFillAmount = 1;
		
		// if starting to get platinum records, start to fill up the bar progress
		// we can get in this state by getting past the first case study
		if(platinum_records > 0 && platinum_button != null)
		{
			platinum_button.set_show_completed_platinum_banner();
		}
		
		bool was_gold_button_active = gold_button.gameObject.activeInHierarchy;
		bool was_platinum_button_active = platinum_button.gameObject.activeInHierarchy;
		UnityHelper.set_active_and_tag(gold_button.gameObject, (platinum_records == 0), "Untagged", "Keep Off");
		UnityHelper.set_active_and_tag(platinum_button.gameObject, (platinum_records != 0), "Untagged", "Keep Off");
		
		if(!was_gold_button_active)
		{
			NGUITools.SetActive(gold_button.gameObject, was_gold_button_active);
		}
		if(!was_platinum_button_active)
		{
			NGUITools.SetActive(platinum_button.gameObject, was_platinum_button_active);
		}
	}

	/////////////////////////////////////////////////////
	// Update the button to show either the locked or
	// completed banner.
	/////////////////////////////////////////////////////
	public virtual void set_show_completed_banners()
	{
		for(int i = 0; i < m_puzzle_group_buttons.Length; i++)
		{
			if (m_puzzle_group_buttons[i] != null && m_puzzle_group_buttons[i].PuzzleGroup != null)
			{
				m_puzzle_group_buttons[i].set_show_completed_banner();
			}
		}
	}

	/////////////////////////////////////////////////////
	// Callbacks from the PuzzleGroupManager.
	/////////////////////////////////////////////////////
	protected void puzzle_group_unlocked_listener(PuzzleGroup puzzle_group)
	{
		if (puzzle_group == null)
		{
			return;
		}

		for (int i = 0; i < m_puzzle_group_buttons.Length; i++)
		{
			if (m_puzzle_group_buttons[i].IntValue == puzzle_group.PuzzleGroupIdentifier)
			{
				if(PuzzleMain.CurrentGame == PuzzleMain.CurrentGameType.Moviez)
				{
					m_puzzle_group_buttons[i].ProgressBarActive = true;
				}

				if(m_unlock_particle_effect && gameObject.activeInHierarchy)
				{
					// The single particle effect is moved under the unlocked button, so only one
					// unlock can play at a time.
					UnityHelper.add_child_to_parent(m_unlock_particle_effect.gameObject, m_puzzle_group_buttons[i].gameObject, false);
					m_unlock_particle_effect.Emit(30);
						
					// Clears the burst after 3 seconds; a second unlock within that time shares
					// the same timer.
					Invoke("clear_particles", 3f);
				}

				if (m_puzzle_group_buttons[i] != null && m_puzzle_group_buttons[i].PuzzleGroup != null)
				{
					m_puzzle_group_buttons[i].set_show_locked_banner();
				}

				SoundManager.play_sound_static(SoundItem.SoundEnum.UNLOCK_GROUP, 0);
				break;
			}
		}
	}

	private void clear_particles()
	{
		m_unlock_particle_effect.Clear();
	}

	protected void puzzle_group_completed_listener(PuzzleGroup puzzle_group)
	{
		// Hidden rows skip the update, so their banners stay stale until they are set up again.
		if(puzzle_group == null || gameObject.activeInHierarchy == false)
		{
			return;
		}

		set_show_completed_banners();
	}

	protected void puzzle_group_timer_started_listener(PuzzleGroup puzzle_group)
	{
		if (puzzle_group == null)
		{
			return;
		}

		if (puzzle_group.IsLockedTimerActive)
		{
			for (int i = 0; i < m_puzzle_group_buttons.Length; i++)
			{
				if (m_puzzle_group_buttons[i].IntValue == puzzle_group.PuzzleGroupIdentifier)
				{
					m_puzzle_group_buttons[i].set_show_locked_banner();
					break;
				}
			}
		}
	}
}
