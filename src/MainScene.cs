using UnityEngine;

/// <summary>
/// The Main scene's script: it starts the managers.
/// </summary>
public class MainScene : MonoBehaviour {

	void Start () {
		DataControl.Init ();
		IapControl.Init ();
		AdControl.Init ();
		BgmControl.Init ();
	}
}
