using System;
using UnityEngine;
using UnityEngine.SceneManagement;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

static class World
{
	public static void Load(Action build = null)
	{
		SceneManager.builders["Test"] = build ?? delegate { };
		SceneManager.LoadScene("Test");
		Player.Frame();
	}
}
