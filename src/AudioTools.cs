/*
 * Static helpers that load a clip into an AudioSource and play it, either one picked at random
 * from an array or a single given clip.
 */
using UnityEngine;

public class AudioTools  {

	public static void PlayRandomSound(AudioSource audioSource, AudioClip[] clips, bool stopBeforePlay = false)
	{
		if (clips == null) return;
		if (clips.Length == 0) return;
		if (audioSource == null) return;

		// Integer Random.Range excludes its upper bound, so any index from 0 to Length-1 can be
		// picked.
		if (clips.Length > 1)
			audioSource.clip = clips[Random.Range(0, clips.Length)];
		else
			audioSource.clip = clips[0];

		audioSource.Play();
	}

	public static void PlaySound(AudioSource audioSource, AudioClip clip){
		if (clip == null) return;
		audioSource.clip = clip;
		audioSource.Play();
		
	}
}
