using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Single manager that maps each sound event to one child SoundItem.
/// </summary>
public class SoundManager : MonoBehaviour
{
	private static SoundManager s_instance = null;
	private static bool s_suppress_sounds;
	private SoundItem[] m_sound_array;
	
	[SerializeField]
	private AudioSource m_music_source;

	public static bool SuppressSounds
	{
		get
		{
			return s_suppress_sounds;
		}
		set
		{
			s_suppress_sounds = value;
		}
	}

	private void Awake()
	{
		if (s_instance == null)
		{
			s_instance = this;
			// Sounds start suppressed, and nothing plays until SuppressSounds is cleared.
			s_suppress_sounds = true;
		}
		else
		{
			Debug.LogError("More than one SoundManager in scene");
		}
	}
	
	private void Start()
	{
		// 13 matches SOUNDS_SIZE. If several children share an event, the one found later wins.
		this.m_sound_array = new SoundItem[13];
		SoundItem[] componentsInChildren = base.gameObject.GetComponentsInChildren<SoundItem>();
		SoundItem[] array = componentsInChildren;
		
	    foreach (SoundItem soundItem in array)
	    {
			if (soundItem.play_event != SoundItem.SoundEnum.SOUND_NONE && soundItem.play_event != SoundItem.SoundEnum.SOUNDS_SIZE)
			{
				this.m_sound_array[(int)soundItem.play_event] = soundItem;
			}
		}
	}

	public static void play_sound_static(SoundItem.SoundEnum play_event, float delay = 0)
	{
		if (s_instance)
		{
			SoundManager.s_instance.play_sound(play_event, delay);
		}
	}

	public void play_sound(SoundItem.SoundEnum play_event, float delay)
	{
		if (delay > 0)
		{
			SoundManager.DelayedSound delayed_sound = new SoundManager.DelayedSound
			{
				m_play_event = play_event,
				m_delay = delay
			};
			// The string form of StartCoroutine is used, which passes a single argument object.
			StartCoroutine("delay_coroutine", delayed_sound);
		}
		else
		{
			this.play_sound(play_event);
		}
	}

	public void play_sound(SoundItem.SoundEnum play_event)
	{
		// Events outside the table's range, SOUND_NONE included, are ignored, as are all sounds
		// while suppression is on.
		if (this.m_sound_array.Length == 0 || !MathHelper.within((int)play_event, 0, 13) || SuppressSounds)
		{
			return;
		}
		SoundItem soundItem = this.m_sound_array[(int)play_event];
		if (soundItem)
		{
			AudioClip sound_file = soundItem.sound_file;
			if (sound_file)
			{
				NGUITools.PlaySound(sound_file, soundItem.volume);
			}
			else
			{
				Debug.LogWarning("No audio clip attached to sound item: " + soundItem);
			}
		}
	}

	private IEnumerator delay_coroutine(SoundManager.DelayedSound delayed_sound)
	{
		if(delayed_sound == null)
			yield break;
		// Suppression is checked when the delayed sound plays, not when it is queued.
		yield return new WaitForSeconds(delayed_sound.m_delay);
		this.play_sound(delayed_sound.m_play_event);
	}

	private class DelayedSound
	{
		public float m_delay;
		public SoundItem.SoundEnum m_play_event = SoundItem.SoundEnum.SOUND_NONE;
	}

}
