/*
 * Holds a named clip and delay; Play hands an assigned clip to App.PlaySound.
 */
using UnityEngine;

namespace Core
{
	[System.Serializable]
	public class AudioEvent
	{
		public string name;
		public AudioClip clip;
		[Range(0,1)] public float delay;

		public void Play()
		{
			if( clip != null)
				App.PlaySound(clip, delay,false);
		}
	}
}
