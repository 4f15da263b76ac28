// Stand-in for the Unity engine's UI components (not Unity's code): they only keep their state.
namespace UnityEngine.UI
{
	public class Text : Behaviour
	{
		public string text { get; set; }
	}

	public class Image : Behaviour
	{
		private float fill = 1f;

		public Sprite sprite { get; set; }

		// Held to 0..1 as in Unity.
		public float fillAmount
		{
			get => fill;
			set => fill = System.Math.Clamp(value, 0f, 1f);
		}
	}

	public class Button : Behaviour
	{
		public bool interactable { get; set; } = true;
	}
}
