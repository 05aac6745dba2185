/*
 * Registers a builder for the Test scene, loads it and runs one frame so tests start in a built
 * scene.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

static class World
{
	public static void Load(Action build = null)
	{
		SceneManager.builders["Test"] = build ?? delegate { };
		SceneManager.LoadScene("Test");
		Player.Frame();
	}

	public static void Near(Vector3 a, Vector3 b) => Assert.True(Vector3.Distance(a, b) < 1e-4f, $"{a} != {b}");
}
