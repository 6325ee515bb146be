// Stand-in for the Spine runtime (namespaces Spine and Spine.Unity), which the game imports but does not call:
// nothing of it is drawn or used here.
namespace Spine
{
	/// <summary>Spine's animation state; no member is used by the game.</summary>
	internal class AnimationState
	{
	}
}

namespace Spine.Unity
{
	/// <summary>Spine's skeleton animation component; no member is used by the game.</summary>
	internal class SkeletonAnimation
	{
	}
}
