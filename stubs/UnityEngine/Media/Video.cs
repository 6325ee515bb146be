// Stand-in for the Unity engine's UnityEngine.Video: the game names the namespace in using lines only, so
// only the player type is here, and it plays nothing.
namespace UnityEngine.Video
{
	public sealed class VideoPlayer : Behaviour
	{
	}
}
