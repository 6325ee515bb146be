// Stand-in for FMNativeUtils (a native share-dialog plugin): no native dialog here; it keeps what was last
// offered for sharing.
public class FMNativeUtils
{
	private static FMNativeUtils instance;

	public static FMNativeUtils Instance
	{
		get { return instance ?? (instance = new FMNativeUtils()); }
	}

	public string LastSharedText { get; private set; }
	public string LastSharedTitle { get; private set; }

	public void OpenShareDialog(string text, string title)
	{
		LastSharedText = text;
		LastSharedTitle = title;
	}
}
