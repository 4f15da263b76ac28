// Stand-in for the device's native plugins (not their code): no phone here. It gives an
// advertising id made once for this install and records the AdWords conversions it is sent.
using System;

namespace Plugins
{
	public static class DevicePlugin
	{
		private static readonly string advertisingId = Guid.NewGuid().ToString();

		public static int AdwordsConversions { get; private set; }

		public static string GetAdvertisingId() => advertisingId;

		public static void ReportAdwordsConversion() => AdwordsConversions++;
	}
}
