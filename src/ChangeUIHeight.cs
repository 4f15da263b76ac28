/*
 * Raises this object 20 units when the screen is over 4.5 inches tall; for example, 2400 pixels at
 * 400 dpi is 6 inches.
 */
using UnityEngine;

public class ChangeUIHeight : MonoBehaviour {

	// Use this for initialization
	void Start () {

	Transform tr = this.gameObject.transform;

	float retinaScreenHeight = Screen.height / Screen.dpi;

	if( retinaScreenHeight > 4.5f ) {
			tr.localPosition = new Vector3(0.0f, 20.0f, 0.0f);
	}
	else {
			tr.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
	}

	}
}
