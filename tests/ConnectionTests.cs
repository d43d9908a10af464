using System.Text;
using System.Threading;
using Xunit;

public class ConnectionTests
{
	[Fact]
	public void SaysHelloAndReportsTheLevelOnConnectAndOnALevelChange()
	{
		using (Driver driver = Harness.Connect())
		{
			ExampleGame.LoadLevel("Game");
			// Connect has already taken hello and the Menu report, so the next message is the one
			// for the new level.
			Assert.Equal("17 4 257 {Level=Game}", Harness.Answer(driver));
		}
	}

	[Fact]
	public void ConnectsWhenTheDriverStartsAfterTheGame()
	{
		Harness.NewGame();
		Harness.RunFor(1500);
		using (Driver driver = new Driver())
		{
			Assert.Equal(Harness.Hello, Harness.Answer(driver));
			Assert.Equal("17 4 257 {Level=Menu}", Harness.Answer(driver));
		}
	}

	[Fact]
	public void ConnectsAgainAndSaysHelloAfterTheDriverDrops()
	{
		Harness.Connect().Dispose();
		Assert.True(Harness.RunUntil(() => !SOLRARO_Socket.GetInstance().isConnected()));
		using (Driver driver = new Driver())
		{
			Assert.Equal(Harness.Hello, Harness.Answer(driver));
			Assert.Equal("17 4 257 {Level=Menu}", Harness.Answer(driver));
		}
	}

	[Fact]
	public void ClosedEndsTheLinkForGood()
	{
		using (Driver driver = new Driver())
		{
			SOLRARO_Socket link = new SOLRARO_Socket();
			Assert.True(Harness.RunUntil(link.isConnected));
			link.Closed();
			Assert.False(link.isConnected());
			link.SendMessage(new byte[8], 8);
			Thread.Sleep(1500);
			Assert.False(link.isConnected());
		}
	}

	[Fact]
	public void AReplyNamingANonAsciiObjectComesBackWhole()
	{
		using (Driver driver = Harness.Connect())
		{
			Assert.Equal("5 4 464 240 {Level=Menu,tag=2/1,name=开始,X=0.5,Y=0.5}", Harness.Ask(driver, "18 464 240"));
		}
	}

	[Fact]
	public void UtilsPacksFieldsInBothByteOrdersAndTheWholeUtf8Text()
	{
		byte[] buf = new byte[32];
		int at = UTILS.SetShort_C(buf, 0, 0x0102);
		at = UTILS.SetLong_C(buf, at, 0x03040506);
		at = UTILS.SetShort(buf, at, 0x0708);
		at = UTILS.SetLong(buf, at, 0x090A0B0C);
		at = UTILS.SetByte(buf, at, 0x0D);
		// The _C setters write big-endian and the plain ones little-endian; each returns the next
		// offset, 2 + 4 + 2 + 4 + 1 = 13.
		Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 8, 7, 0x0C, 0x0B, 0x0A, 9, 0x0D }, buf[..at]);
		Assert.Equal(0x0102, UTILS.GetShort_C(buf, 0));
		Assert.Equal(0x03040506, UTILS.GetLong_C(buf, 2));
		Assert.Equal(0x0708, UTILS.GetShort(buf, 6));
		Assert.Equal(0x090A0B0C, UTILS.GetLong(buf, 8));
		// Nine UTF-8 bytes: three for each of the two characters, then a space and two letters.
		int end = UTILS.SetString(buf, at, "开始 ok");
		Assert.Equal("开始 ok", Encoding.UTF8.GetString(buf, at, end - at));
	}
}
