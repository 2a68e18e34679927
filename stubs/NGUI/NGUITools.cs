// Stand-in for NGUI's NGUITools (not NGUI): activation helpers, and PlaySound, which is not heard
// but goes through AudioSource.PlayOneShot so the clip is recorded with the other played sounds.
using UnityEngine;

public static class NGUITools
{
	private static readonly AudioSource s_audio_source = new AudioSource();

	public static void SetActive(GameObject go, bool state)
	{
		if (go != null)
		{
			go.SetActive(state);
		}
	}

	public static void SetActiveChildren(GameObject go, bool state)
	{
		foreach (Transform child in go.transform)
		{
			child.gameObject.SetActive(state);
		}
	}

	public static void PlaySound(AudioClip clip, float volume)
	{
		if (clip != null)
		{
			s_audio_source.PlayOneShot(clip, volume);
		}
	}
}
