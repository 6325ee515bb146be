// Stand-in for MovementEffects (More Effective Coroutines): src only imports the namespace (TutorialManager.CompleteSteps.cs)
// and calls nothing from it, so the namespace is all that is here.
namespace MovementEffects
{
	internal static class Timing
	{
	}
}
