// Stand-in for Unity Standard Assets' PostEffectsBase (UnityStandardAssets.ImageEffects), the base of camera
// image effects: a component that is enabled or not and renders nothing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class PostEffectsBase : MonoBehaviour
	{
	}
}
