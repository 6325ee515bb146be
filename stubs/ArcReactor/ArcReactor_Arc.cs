// Stand-in for ArcReactor's arc component (ArcReactor_Arc), a beam renderer: it holds the camera and the end
// points set on it and draws nothing.
using UnityEngine;

public class ArcReactor_Arc : MonoBehaviour
{
	public Camera cameraRef;

	/// <summary>The beam's points: [0] one end, [1] the other.</summary>
	public Vector3[] shapePoints = new Vector3[2];
}
