// Stand-in for the Unity engine (not Unity's code): values, assets, small components, time,
// screen, application, log and coroutines, only the members that the game's scripts call.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public record struct Vector2(float x, float y);

	public record struct Vector3(float x, float y, float z);

	public record struct Rect(float x, float y, float width, float height);

	public class Sprite : Object
	{
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { name = texture.name };
	}

	public class Texture2D : Object
	{
		public int width { get; }
		public int height { get; }

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}
	}

	public class AudioClip : Object
	{
	}

	// No sound device here: the source only keeps its state, and a one-shot is logged.
	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public float pitch { get; set; } = 1f;
		public bool isPlaying { get; private set; }

		public void Play() => isPlaying = clip != null;

		public void Stop() => isPlaying = false;

		public void PlayOneShot(AudioClip oneShot) => Debug.Log("AudioSource.PlayOneShot " + oneShot.name);
	}

	public class SpriteRenderer : Component
	{
		public Sprite sprite { get; set; }
	}

	public class Camera : Behaviour
	{
	}

	public class Collider2D : Behaviour
	{
	}

	public class CanvasRenderer : Component
	{
	}

	public interface ICanvasRaycastFilter
	{
		bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera);
	}

	public class HideInInspector : Attribute
	{
	}

	public class HeaderAttribute : Attribute
	{
		public HeaderAttribute(string header)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute
	{
		public RequireComponent(Type type)
		{
		}
	}

	public enum RuntimePlatform
	{
		OSXPlayer,
		IPhonePlayer,
		LinuxPlayer
	}

	public static class Time
	{
		public static float deltaTime { get; internal set; }
		public static float timeScale { get; set; } = 1f;
		public static float time { get; internal set; }
	}

	// The host may set the screen it stands for.
	public static class Screen
	{
		public static int height { get; set; } = 1280;
		public static float dpi { get; set; } = 320f;
	}

	public static class Application
	{
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;

		// No browser here: the address is logged.
		public static void OpenURL(string url) => Debug.Log("Application.OpenURL " + url);
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);

		public static void LogError(object message) => Console.Error.WriteLine(message);
	}

	public class WaitForSeconds
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	// A running coroutine: a stack of enumerators, a yielded IEnumerator runs nested.
	public class Coroutine
	{
		internal readonly MonoBehaviour owner;
		private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		private int resumeFrame;
		private float resumeTime;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			stack.Push(routine);
		}

		internal bool Due => EngineHost.frameCount >= resumeFrame && Time.time >= resumeTime;

		// Runs up to the next yield; false once the routine has ended.
		internal bool Step()
		{
			while (stack.Count > 0)
			{
				IEnumerator top = stack.Peek();
				if (!MoveNext(top))
				{
					stack.Pop();
					continue;
				}
				if (top.Current is IEnumerator nested)
				{
					stack.Push(nested);
					continue;
				}
				resumeFrame = EngineHost.frameCount + 1;
				resumeTime = Time.time + (top.Current is WaitForSeconds wait ? wait.seconds : 0f);
				return true;
			}
			return false;
		}

		private static bool MoveNext(IEnumerator routine)
		{
			try
			{
				return routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogError(e.ToString());
				return false;
			}
		}
	}
}
