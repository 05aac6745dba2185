/*
 * Loads the built arena, holds the Vertical axis for one simulated second, then checks the
 * three-line report sent through the bot's status text event.
 */
using UnityEngine;
using Xunit;

public class ArenaTests
{
	[Fact]
	public void Start()
	{
		World.Load(Arena.Build);
		string status = null;
		Object.FindObjectOfType<BotStatusText>().statusTextEvent.AddListener(text => status = text);
		Input.SetAxis("Vertical", 1);
		Player.Run(1);
		Input.SetAxis("Vertical", 0);
		Assert.Matches(@"^Total battery charge: [1-9]\d%\nBattery health: [1-9]\d%\nControl board health: 100%$", status);
	}
}
