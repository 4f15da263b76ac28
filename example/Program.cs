// The host: points the game's server address at the server stand-in (WWW_HOST, 127.0.0.1:8642
// unless set), builds the Main scene when it loads, runs frames in real time for the seconds
// given (10 by default), then quits.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
	public static void Main(string[] args)
	{
		if (Environment.GetEnvironmentVariable("WWW_HOST") == null)
		{
			Environment.SetEnvironmentVariable("WWW_HOST", "127.0.0.1:8642");
		}
		SceneManager.sceneLoaded += (scene, mode) => new GameObject("MainScene").AddComponent<MainScene>();
		SceneManager.LoadScene("Main");
		EngineHost.Run(args.Length > 0 ? float.Parse(args[0]) : 10f, realTime: true);
		EngineHost.Quit();
	}
}
