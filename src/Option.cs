/*
 * Pauses the game while the option panel is open by saving and zeroing Time.timeScale, then
 * restores the saved value on close. The lobby button closes the panel before changing scene.
 */
using UnityEngine;

public class Option : MonoBehaviour
{
	[HideInInspector]
	public GameObject overlay;

	private Transform thisTr;

	private float timeScale;

	private void Awake()
	{
		thisTr = transform;
	}

	private void Start()
	{
		timeScale = Time.timeScale;
		Time.timeScale = 0f;
	}

	private void CloseOption()
	{
		CloseOverlay();
		PrefabControl.RemoveObject(gameObject);
		Time.timeScale = timeScale;
	}

	private void CloseOverlay()
	{
		if (overlay != null)
		{
			PrefabControl.RemoveObject(overlay);
		}
	}

	public void OnClickCloseButton()
	{
		CloseOption();
	}

	public void OnClickLobbyButton()
	{
		CloseOption();
		SceneControl.MoveMainScene(thisTr.parent);
	}
}
