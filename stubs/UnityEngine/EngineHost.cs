// Not a Unity class: the host's handle on the engine stand-in. It runs frames (Start once, then
// Update, coroutines and OnGUI on active, enabled objects, then the destroys that are due), quits
// and, for tests, clears every object.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

namespace UnityEngine
{
	public static class EngineHost
	{
		public const float FrameSeconds = 1f / 30f;

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<(Object obj, float at)> doomed = new List<(Object, float)>();
		private static readonly List<Action> later = new List<Action>();
		internal static int frameCount;

		// Runs the action at the start of the next frame (an answer that arrives later).
		internal static void Later(Action action) => later.Add(action);

		public static void Frame(float seconds = FrameSeconds)
		{
			WWW.WaitInFlight();
			frameCount++;
			Time.deltaTime = seconds * Time.timeScale;
			Time.time += Time.deltaTime;
			List<Action> due = later.ToList();
			later.Clear();
			due.ForEach(action => action());
			foreach (MonoBehaviour behaviour in Live())
			{
				if (!behaviour.started)
				{
					behaviour.started = true;
					behaviour.Call("Start");
				}
				if (!behaviour.destroyed) behaviour.Call("Update");
			}
			foreach (Coroutine coroutine in coroutines.ToList())
			{
				if (coroutine.owner.destroyed || coroutine.Due && !coroutine.Step())
				{
					coroutines.Remove(coroutine);
				}
			}
			Live().ForEach(behaviour => behaviour.Call("OnGUI"));
			foreach ((Object obj, float at) item in doomed.Where(d => d.at <= Time.time).ToList())
			{
				doomed.Remove(item);
				item.obj.Kill();
			}
		}

		// Runs frames for that many seconds: stepping at once, or in real time.
		public static void Run(float seconds, bool realTime = false)
		{
			for (int i = 0; i < Math.Round(seconds / FrameSeconds); i++)
			{
				Stopwatch watch = Stopwatch.StartNew();
				Frame();
				if (realTime) Thread.Sleep(Math.Max(0, (int)(FrameSeconds * 1000 - watch.ElapsedMilliseconds)));
			}
		}

		public static void Quit()
		{
			foreach (MonoBehaviour behaviour in Live())
			{
				behaviour.Call("OnApplicationFocus", false);
				behaviour.Call("OnApplicationPause", true);
				behaviour.Call("OnApplicationQuit");
			}
			PlayerPrefs.Save();
		}

		// Destroys every object and forgets the PlayerPrefs in memory, as a fresh start would.
		public static void Clear()
		{
			objects.ToList().ForEach(go => go.Kill());
			coroutines.Clear();
			doomed.Clear();
			later.Clear();
			Time.timeScale = 1f;
			PlayerPrefs.Unload();
		}

		private static List<MonoBehaviour> Live() => objects.Where(go => go.activeInHierarchy)
			.SelectMany(go => go.components.OfType<MonoBehaviour>()).Where(b => b.enabled && !b.destroyed).ToList();
	}
}
