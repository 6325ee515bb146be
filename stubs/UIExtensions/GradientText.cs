// Stand-in for Unity UI Extensions' GradientText (UnityEngine.UI.Extensions), a text colour effect: it holds the
// two colours set on it and draws nothing.
namespace UnityEngine.UI.Extensions
{
	public class GradientText : MonoBehaviour
	{
		public Color vertex1 = Color.white;
		public Color vertex2 = Color.black;
	}
}
