using Plugins;

/// <summary>
/// The device's native plugins: the advertising id and AdWords conversion reports.
/// </summary>
public class PluginsControl {

	/// <summary>
	/// Empty when the device has no advertising id.
	/// </summary>
	public static string GetAdId() {
		return DevicePlugin.GetAdvertisingId () ?? string.Empty;
	}

	public static void SendAdwordsPurchase() {
		DevicePlugin.ReportAdwordsConversion ();
	}
}
