namespace Core
{
	/// <summary>
	/// Shadow and FX quality, from none to full.
	/// </summary>
	public enum VisualQuality
	{
		Off,
		FastShadow,
		FastShadowFX,
		ShadowFX
	}
}
