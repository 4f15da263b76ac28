using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BuildTests : GameTest
{
	[Fact]
	public void StartRegistersThePlayerAndQuitSavesIt()
	{
		SceneManager.sceneLoaded += Build;
		SceneManager.LoadScene("Main");
		SceneManager.sceneLoaded -= Build;
		Until(() => DataControl.GetUID() != 0, 2f);
		Assert.True(Server.BestScore(DataControl.GetUID()) >= 0);
		EngineHost.Quit();
		Assert.Contains("uid_2_1", File.ReadAllText(System.Environment.GetEnvironmentVariable("PLAYERPREFS_FILE")));
	}

	private static void Build(Scene scene, LoadSceneMode mode) => new GameObject("MainScene").AddComponent<MainScene>();
}
