using UnityEngine;

/// <summary>
/// Makes the persistent manager objects and loads sprites from Resources.
/// </summary>
public class Factory {

	public static AdControl MakeAdControlDontDestroy() {
		return MakeDontDestroy<AdControl> ();
	}
	public static BgmControl MakeBgmControlDontDestroy() {
		return MakeDontDestroy<BgmControl> ();
	}
	public static SfxControl MakeSfxControlDontDestroy() {
		return MakeDontDestroy<SfxControl> ();
	}
	public static DataControl MakeDataControlDontDestroy() {
		return MakeDontDestroy<DataControl> ();
	}
	public static NetworkControl MakeNetworkControlDontDestroy() {
		return MakeDontDestroy<NetworkControl> ();
	}
	public static IapControl MakeIapControlDontDestroy() {
		return MakeDontDestroy<IapControl> ();
	}

	public static Sprite CreateSprite(string path) {
		return Resources.Load<Sprite> (path);
	}

	// One object named after the class, kept across scene loads.
	private static T MakeDontDestroy<T>() where T : Component, new() {
		GameObject go = new GameObject (typeof(T).Name);
		Object.DontDestroyOnLoad (go);
		return go.AddComponent<T> ();
	}
}
