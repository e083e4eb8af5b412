/// <summary>
/// Quality levels by graphics vendor, on the scale of GfxQualitySettings.GfxQuality.
/// </summary>
public static class GfxVendorConfig
{
	public static class QualityLevel
	{
		public const GfxQualitySettings.GfxQuality Low = GfxQualitySettings.GfxQuality.Low;
	}
}
