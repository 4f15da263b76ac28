/*
 * Stops this UI element from catching raycasts, so touches pass through.
 */
using UnityEngine;

public class IgnoreTouch : MonoBehaviour, ICanvasRaycastFilter
{
	public bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
	{
		return false;
	}
}
