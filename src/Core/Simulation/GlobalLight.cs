using System.Collections;
using UnityEngine;

namespace Core.Simulation
{
	/// <summary>
	/// Scene ambient light of a level: sceneLight is the light set in the inspector, baseLight the
	/// one the level returns to after a fade (e.g. the darkening of a skill's panoramic view).
	/// </summary>
	public class GlobalLight : MonoBehaviour
	{
		[Header("Scene light")]
		[Tooltip("Luz ambiente de la escena")]
		public Color sceneLight = Color.white;

		[HideInInspector]
		public Color baseLight = Color.white;

		IEnumerator mFadeCoroutine = null;

		public void Init()
		{
			baseLight = sceneLight;
			SetSceneLight(sceneLight);
		}

		public void SetSceneLight(Color light)
		{
			RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Flat;
			RenderSettings.ambientLight = light;
			RenderSettings.ambientSkyColor = light;
		}

		/// <summary>
		/// Fades the scene light from the current one to the given one in time seconds. A new fade
		/// replaces a running one.
		/// </summary>
		public void FadeLight(Color light, float time)
		{
			if(mFadeCoroutine != null)
			{
				StopCoroutine(mFadeCoroutine);
			}
			mFadeCoroutine = iFadeLight(light, time);
			StartCoroutine(mFadeCoroutine);
		}

		IEnumerator iFadeLight(Color light, float time)
		{
			Color from = RenderSettings.ambientLight;
			float t = 0f;
			while(t < time)
			{
				SetSceneLight(Color.Lerp(from, light, t / time));
				yield return null;
				t += Time.deltaTime;
			}
			SetSceneLight(light);
			mFadeCoroutine = null;
		}
	}
}
