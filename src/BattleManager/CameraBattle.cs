using UnityEngine;

namespace BattleManager
{
	[AddComponentMenu("[ PeltaVex ]/BattleManager/CameraBattle")]
	[RequireComponent(typeof(Camera))]
	public class CameraBattle : MonoBehaviour
	{
		//-------------------------------------
		//-- VARIABLES

		[HideInInspector]
		public Camera cam;

		/// <summary>
		/// Target value that LevelCamera eases its own rotation factor toward while this slot is
		/// active.
		/// </summary>
		[Range(0.001f, 5.0f)]
		public float rotationFactor = 0.15f; //the lower the value, the slower it rotates towards the target

		/// <summary>
		/// Target for LevelCamera's position factor, which lerps at half this rate per 1/120 s
		/// step.
		/// </summary>
		[Range(0.001f, 0.25f)]
		public float positionFactor = 0.15f; //the lower the value, the slower it follows the target around

		/// <summary>
		/// Added to the cinematic target's position to aim the view, so the camera looks beside the
		/// target rather than at it.
		/// </summary>
		public Vector3 targetOffset = new Vector3 (15, 0, 0); //target view offset from target position

		[Range(0.001f, 0.1f)]
		public float smoothFactor = 0.05f; //the lower the value, the smoother and slower the movement is

		/// <summary>
		/// Added to the zoom FOV when this slot is active during a focus; for example 30 + (-5)
		/// gives 25.
		/// </summary>
		[Range(-15.0f, 15f)]
		public float offsetZoomFOV = 0.0f; //offset for custom zoom z stage

		//-------------------------------------
		//-- LIFECYCLE

		//caching variables
		void Start ()
		{
			cam = GetComponent<Camera> ();
			// The slot camera only supplies a pose, so it is hidden at startup and LevelCamera
			// renders instead.
			cam.gameObject.SetActive (false);
		}
	}
}
