/*
 * Defines sound entries that each supply an AudioClip and a volume for one SoundEnum event.
 * Reading sound_file asks the subclass for a clip to play, which can change its choice, while
 * current_sound_file returns the last choice without changing it. NormalSoundItem always returns
 * its single clip, RandomSoundItem picks one at random on each call, and SequentialSoundItem steps
 * through its array and wraps.
 */
using System;
using UnityEngine;

public class NormalSoundItem : SoundItem
{
	[SerializeField]
	private AudioClip m_sound_file;

	public NormalSoundItem()
	{
	}

	protected override AudioClip get_audio_clip()
	{
		return m_sound_file;
	}

	protected override AudioClip get_current_audio_clip()
	{
		return m_sound_file;
	}
}

public class RandomSoundItem : SoundItem
{
	[SerializeField]
	private AudioClip[] m_sound_files;

	private AudioClip m_current_sound;

	public RandomSoundItem()
	{
	}

	protected override AudioClip get_audio_clip()
	{
		if(m_sound_files.Length>0)
		{
			// Random.Range with ints excludes the upper bound, so every index from 0 to Length-1
			// can be picked; an empty array returns null and leaves the current clip as it was.
			m_current_sound = m_sound_files[UnityEngine.Random.Range(0, m_sound_files.Length)];
			return m_current_sound;
		}
		
		return null;
	}

	protected override AudioClip get_current_audio_clip()
	{
		return m_current_sound;
	}
}

public class SequentialSoundItem : SoundItem
{
	[SerializeField]
	private AudioClip[] m_sound_files;
	
	private AudioClip m_current_sound;
	
	private int m_next_index;

	public SequentialSoundItem()
	{
	}

	protected override AudioClip get_audio_clip()
	{
		// Wrapping before the read keeps the index valid even if the array shrank; for example,
		// with 3 clips, calls return indices 0, 1, 2 and then 0 again.
		if (m_next_index >= m_sound_files.Length)
			m_next_index = 0;
		if(m_sound_files.Length>0)
		{
			m_current_sound = m_sound_files[m_next_index++];
			return m_current_sound;
		}
		
		return null;
	}

	protected override AudioClip get_current_audio_clip()
	{
		return m_current_sound;
	}
}


	public abstract class SoundItem : MonoBehaviour
	{
		/// <summary>
		/// SOUND_NONE is -1, so every real event maps to an array index from 0; SOUNDS_SIZE is the
		/// count of those events and sets the lookup array length.
		/// </summary>
		public enum SoundEnum
		{
			SOUND_NONE = -1,
			BUTTON_CLICK,
			BUTTON_OPEN,
			BUTTON_CLOSE,
			LETTER_SELECT,
			LETTER_SELECT_DRAG_START,
			LETTER_DESELECT,
			GUESS_CORRECT,
			GUESS_INCORRECT,
			GUESS_PERFECT,
			TUTORIAL_TIP_APPEAR,
			USE_POWER,
			IAP_SUCCESSFUL,
			UNLOCK_GROUP,
			SOUNDS_SIZE
		}

		[SerializeField]
		private SoundEnum m_sound_play_event = SoundEnum.SOUND_NONE;
		
		[SerializeField]
		private float m_volume = 1.0f;

		public SoundEnum play_event
		{
			get
			{
				return m_sound_play_event;
			}
		}

		public float volume
		{
			get
			{
				return m_volume;
			}
			set
			{
				m_volume = value;
			}
		}

		public AudioClip sound_file
		{
			get
			{
				return this.get_audio_clip();
			}
		}
		
		public AudioClip current_sound_file
		{
			get
			{
				return this.get_current_audio_clip();
			}
		}

		protected SoundItem()
		{
		}

		protected abstract AudioClip get_audio_clip();

		protected abstract AudioClip get_current_audio_clip();
	}
