// Stand-in for the Unity engine's Resources (not Unity's code): reads the project's Resources
// folder beside the program. An image file gives a Sprite, a sound file an AudioClip, each named
// after its file without the extension.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Resources
	{
		private static readonly string root = Path.Combine(AppContext.BaseDirectory, "Resources");

		public static T Load<T>(string path) where T : Object
		{
			string dir = Path.GetDirectoryName(Path.Combine(root, path));
			string file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
			return file == null ? null : Asset(file) as T;
		}

		public static Object[] LoadAll(string path)
		{
			string dir = Path.Combine(root, path);
			return Directory.Exists(dir) ? Directory.GetFiles(dir).Select(Asset).Where(a => a != null).ToArray() : new Object[0];
		}

		private static Object Asset(string file)
		{
			string name = Path.GetFileNameWithoutExtension(file);
			switch (Path.GetExtension(file).ToLowerInvariant())
			{
			case ".png":
			case ".jpg":
				return new Sprite { name = name };
			case ".wav":
			case ".ogg":
			case ".mp3":
				return new AudioClip { name = name };
			default:
				return null;
			}
		}
	}
}
