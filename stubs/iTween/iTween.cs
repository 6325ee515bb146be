// Stand-in for iTween (the tweening library): nothing is animated here; a tween ends at once in its end state.
using UnityEngine;

public class iTween : MonoBehaviour
{
	/// <summary>Moves the object by that amount in its own space (where the tween would end).</summary>
	public static void MoveAdd(GameObject target, Vector3 amount, float time)
	{
		if (target == null) return;
		Transform t = target.transform;
		t.position = t.position + t.rotation * amount;
	}

	/// <summary>Scales from that scale back to the current one: the object ends as it is.</summary>
	public static void ScaleFrom(GameObject target, Vector3 scale, float time)
	{
	}
}
