// Stand-in for the Unity engine's PlayerPrefs (not Unity's code): kept in memory, read from and
// saved to the file that the environment variable PLAYERPREFS_FILE names (playerprefs.txt in the
// working folder when it is unset), so saved values survive a restart.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		private static Dictionary<string, int> values;

		private static string FilePath => Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? "playerprefs.txt";

		private static Dictionary<string, int> Values => values ??= File.Exists(FilePath)
			? File.ReadAllLines(FilePath).Select(line => line.Split('\t')).ToDictionary(p => p[0], p => int.Parse(p[1]))
			: new Dictionary<string, int>();

		public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out int value) ? value : defaultValue;

		public static void SetInt(string key, int value) => Values[key] = value;

		public static bool HasKey(string key) => Values.ContainsKey(key);

		public static void DeleteAll() => Values.Clear();

		public static void Save() => File.WriteAllLines(FilePath, Values.Select(p => p.Key + "\t" + p.Value));

		// Forgets what is in memory, so the next read comes from the file, as after a restart.
		internal static void Unload() => values = null;
	}
}
