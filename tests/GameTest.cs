using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Facebook.Unity;
using Server;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Every test starts from no objects and no PlayerPrefs, against one server stand-in on a free
// loopback port.
public abstract class GameTest
{
	protected static readonly GameServer Server;
	protected static readonly string Host;

	static GameTest()
	{
		Host = "127.0.0.1:" + FreePort();
		Server = new GameServer(int.Parse(Host.Split(':')[1]));
		Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", Path.Combine(Path.GetTempPath(), "tests-playerprefs.txt"));
	}

	protected GameTest()
	{
		Environment.SetEnvironmentVariable("WWW_HOST", Host);
		EngineHost.Clear();
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
		Server.TimeEventSeconds = 6 * 60 * 60;
		UnityPurchasing.TestPays = false;
		FB.LogOut();
		AdControl.adType = "FACEBOOK";
		Application.platform = RuntimePlatform.LinuxPlayer;
		typeof(IapControl).GetField("m_StoreController", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
	}

	protected static int FreePort()
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	// Runs frames until the condition holds, failing after the given game seconds.
	protected static void Until(Func<bool> condition, float seconds = 10f)
	{
		for (float t = 0; !condition(); t += EngineHost.FrameSeconds)
		{
			Assert.True(t < seconds, "timed out");
			EngineHost.Frame();
		}
	}

	// A first start: the player is registered with the server stand-in.
	protected static long Registered()
	{
		DataControl.Init();
		Until(() => DataControl.GetUID() != 0);
		return DataControl.GetUID();
	}

	// Restarts the game: quit, then a fresh start reading the saved PlayerPrefs.
	protected static void Restart()
	{
		EngineHost.Quit();
		EngineHost.Clear();
	}

	protected static string Logged(Action action)
	{
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try
		{
			action();
		}
		finally
		{
			Console.SetOut(console);
		}
		return log.ToString();
	}

	protected static GameObject Find(string name) => EngineHost.objects.FirstOrDefault(go => go.name == name);

	protected static T Make<T>(string name = "Panel", GameObject parent = null) where T : Component, new()
	{
		GameObject go = new GameObject(name, typeof(RectTransform));
		go.transform.SetParent(parent?.transform, false);
		return go.AddComponent<T>();
	}
}
