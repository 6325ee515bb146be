// Stand-in for Dark Tonic's Master Audio (namespace DarkTonic.MasterAudio), which the game imports but does
// not call: nothing of it plays here.
namespace DarkTonic.MasterAudio
{
	/// <summary>Master Audio's main class; no member is used by the game.</summary>
	internal class MasterAudio
	{
	}
}
