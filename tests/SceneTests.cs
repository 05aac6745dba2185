/*
 * Checks spawner timing and the quit and reload controls through simulated time, counting scene
 * builds with a callback.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SceneTests
{
	[Fact]
	public void PeriodicSpawner()
	{
		World.Load();
		var o = new GameObject("Crate") { tag = "Crate" };
		o.SetActive(false);
		var g = new GameObject("Spawner");
		g.SetActive(false);
		g.transform.position = new Vector3(5, 0, 0);
		var s = g.AddComponent<PeriodicSpawner>();
		s.objectToSpawn = o;
		s.period = 0.5f;
		g.SetActive(true);
		// Activating spawns one crate immediately; over 1.2 s the 0.5 s period adds two more, at
		// 0.5 and 1.0.
		Assert.Equal(1, s.count);
		Player.Run(1.2f);
		Assert.Equal(3, s.count);
		s.enabled = false;
		Player.Run(1);
		// The inactive template crate is not returned by the tag search, so only spawned crates
		// count.
		var all = GameObject.FindGameObjectsWithTag("Crate");
		Assert.Equal(3, all.Length);
		foreach (var c in all)
		{
			Assert.True(Vector3.Distance(c.transform.position, g.transform.position) <= 1);
		}
	}

	[Fact]
	public void QuitAndReload()
	{
		int n = 0;
		World.Load(() =>
		{
			n++;
			var g = new GameObject("Controls");
			g.AddComponent<QuitGame>().key = KeyCode.Escape;
			g.AddComponent<ReloadScene>().key = KeyCode.R;
		});
		var q = Object.FindObjectOfType<QuitGame>();
		float t = Time.time;
		Input.PressKey(KeyCode.Escape);
		Player.Run(1);
		// Escape should halt time after a single 0.02 s step.
		Assert.Equal(t + 0.02f, Time.time, 4);
		Input.PressKey(KeyCode.R);
		Player.Frame();
		Assert.Equal(2, n);
		Assert.True(q == null);
		Object.FindObjectOfType<ReloadScene>().Reload();
		Player.Frame();
		Assert.Equal(3, n);
		Assert.Equal("Test", SceneManager.GetActiveScene().name);
	}
}
