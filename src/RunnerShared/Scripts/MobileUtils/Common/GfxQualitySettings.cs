/// <summary>
/// Holds the current graphics quality in a static field, which starts at Good.
/// </summary>
public static class GfxQualitySettings
{
	public enum GfxQuality
	{
		Low,
		Good,
		Beautiful,
		Fantastic
	}

	private static GfxQuality _quality = GfxQuality.Good;

	public static GfxQuality Quality
	{
		get { return _quality; }
		set { _quality = value; }
	}
}
