/*
 * Shows a promotion whose button becomes usable after half a second. Clicking it reports the
 * click, opens the link, runs the callback and destroys the ad and its overlay. Closing does the
 * same without the report or the link.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class JalterenGameAds : MonoBehaviour
{
	public delegate void ResultDelegate();

	public Button gameAdsButton;

	public Image gameAdsImage;

	public string urlLink;

	public string clickGameId;

	public ResultDelegate resultDelegate;

	[HideInInspector]
	public GameObject overlay;

	private void Start()
	{
		StartCoroutine(LoadAds());
	}

	private IEnumerator LoadAds()
	{
		yield return new WaitForSeconds(0.5f);
		gameAdsButton.interactable = true;
	}

	public void OnClickAds()
	{
		ServiceControl.Send_ClickPromotion(clickGameId, null, null);
		Application.OpenURL(urlLink);
		if (resultDelegate != null)
		{
			resultDelegate();
		}
		SelfDestroy();
	}

	public void OnClickClose()
	{
		if (resultDelegate != null)
		{
			resultDelegate();
		}
		SelfDestroy();
	}

	private void SelfDestroy()
	{
		if (overlay != null)
		{
			Object.Destroy(overlay);
		}
		Object.Destroy(gameObject);
	}
}
