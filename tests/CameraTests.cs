/*
 * Checks OverviewCamera framing. Three objects tagged ControlBoard are spawned. After each input
 * burst and four seconds of settling, all three must lie inside the viewport, and at least one
 * must sit more than 0.3 from the centre on some axis, so the view does not lose them and is not
 * far too wide.
 */
using UnityEngine;
using Xunit;

public class CameraTests
{
	[Fact]
	public void OverviewCamera()
	{
		World.Load();
		var c = new GameObject("Camera");
		c.SetActive(false);
		c.transform.position = new Vector3(0, 5, -8);
		var cam = c.AddComponent<Camera>();
		c.AddComponent<OverviewCamera>().maxXAngle = 60;
		c.SetActive(true);
		Player.Frame();
		// A frame with no tagged objects leaves the camera where it was placed.
		World.Near(new Vector3(0, 5, -8), c.transform.position);
		var b = new[] { new Vector3(-30, 0, -20), new Vector3(30, 0, -20), new Vector3(0, 1, 30) };
		foreach (var p in b)
		{
			new GameObject("Board") { tag = "ControlBoard" }.transform.position = p;
		}
		var t = c.transform;
		void Run(string axis, float value)
		{
			Input.SetAxis(axis, value);
			Player.Run(0.5f);
			Input.SetAxis(axis, 0);
			Player.Run(4);
			float f = 0;
			foreach (var p in b)
			{
				var v = cam.WorldToViewportPoint(p);
				Assert.True(v.x > 0 && v.x < 1 && v.y > 0 && v.y < 1 && v.z > 0);
				f = Mathf.Max(f, Mathf.Abs(v.x - 0.5f), Mathf.Abs(v.y - 0.5f));
			}
			Assert.True(f > 0.3f);
		}
		// With no input the pitch settles at 45°. Yaw input turns the view by 30 to 70 degrees,
		// and a large pitch input stops at maxXAngle 60.
		Run("Camera Yaw", 0);
		Assert.Equal(45, t.eulerAngles.x, 1);
		float y = t.eulerAngles.y;
		Run("Camera Yaw", 1);
		Assert.InRange(Mathf.DeltaAngle(y, t.eulerAngles.y), 30, 70);
		Run("Camera Pitch", 2);
		Assert.Equal(60, t.eulerAngles.x, 1);
	}
}
