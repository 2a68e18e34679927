/*
 * Plays a short sound for each SoundEnum event through NGUITools.PlaySound. The first instance to
 * wake becomes the static instance and turns sound suppression on, so nothing plays until
 * SuppressSounds is set to false. Start indexes child SoundItem components by event, and
 * play_sound looks up that slot, either at once or after a delay run as a named coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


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
			// Suppression starts on, so callers must clear SuppressSounds before any sound can
			// play.
			s_suppress_sounds = true;
		}
		else
		{
			Debug.LogError("More than one SoundManager in scene");
		}
	}
	
	private void Start()
	{
		// One slot per sound event. If several children share an event, the one found later wins.
		this.m_sound_array = new SoundItem[(int)SoundItem.SoundEnum.SOUNDS_SIZE];
		
	    foreach (SoundItem sound_item in base.gameObject.GetComponentsInChildren<SoundItem>())
	    {
			if (sound_item.play_event != SoundItem.SoundEnum.SOUND_NONE && sound_item.play_event != SoundItem.SoundEnum.SOUNDS_SIZE)
			{
				this.m_sound_array[(int)sound_item.play_event] = sound_item;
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
			// The string form of StartCoroutine passes a single argument, so the delay and the
			// event travel together in a DelayedSound.
			StartCoroutine("delay_coroutine", delayed_sound);
		}
		else
		{
			this.play_sound(play_event);
		}
	}

	public void play_sound(SoundItem.SoundEnum play_event)
	{
		// Suppression is checked at play time, so a delayed sound is dropped if sounds were
		// suppressed during the wait.
		if (this.m_sound_array.Length == 0 || !MathHelper.within((int)play_event, 0, (int)SoundItem.SoundEnum.SOUNDS_SIZE) || SuppressSounds)
		{
			return;
		}
		SoundItem sound_item = this.m_sound_array[(int)play_event];
		if (sound_item)
		{
			// Reading sound_file lets random and sequential items choose their next clip, so each
			// play advances them.
			AudioClip sound_file = sound_item.sound_file;
			if (sound_file)
			{
				NGUITools.PlaySound(sound_file, sound_item.volume);
			}
			else
			{
				Debug.LogWarning("No audio clip attached to sound item: " + sound_item);
			}
		}
	}

	private IEnumerator delay_coroutine(SoundManager.DelayedSound delayed_sound)
	{
		if(delayed_sound == null)
			yield break;
		yield return new WaitForSeconds(delayed_sound.m_delay);
		this.play_sound(delayed_sound.m_play_event);
	}

	private class DelayedSound
	{
		public float m_delay;
		public SoundItem.SoundEnum m_play_event = SoundItem.SoundEnum.SOUND_NONE;
	}

}
