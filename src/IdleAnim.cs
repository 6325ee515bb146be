/*
 * Animator state behaviour holding a 0.1–0.9 tunable and an Idle hash; entry does nothing.
 */
using UnityEngine;

public class IdleAnim : StateMachineBehaviour
{
	[Range(0.1f, 0.9f)]
	public float maxRand = 0.75f;

	int IdleHash = Animator.StringToHash("Idle");

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
	}
}
