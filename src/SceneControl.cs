using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneControl {

	/// <summary>
	/// Loads the Main scene, with an overlay under parentTr while it loads.
	/// </summary>
	public static void MoveMainScene(Transform parentTr) {
		PrefabControl.MakeOverlay (parentTr);
		SceneManager.LoadScene ("Main");
	}
}
