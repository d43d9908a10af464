using UnityEngine;
using Xunit;

public class ConnectionTests
{
	[Fact]
	public void SaysHelloAndReportsTheLevelOnConnectAndOnALevelChange()
	{
		using (Driver driver = new Driver())
		{
			Harness.NewGame();
			Assert.Equal("1 4 " + Application.unityVersion, Harness.Answer(driver));
			Assert.Equal("17 4 257 {Level=Menu}", Harness.Answer(driver));
			ExampleGame.LoadLevel("Game");
			Assert.Equal("17 4 257 {Level=Game}", Harness.Answer(driver));
		}
	}
}
