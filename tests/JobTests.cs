using UnityEngine;
using Xunit;

// The driver's commands on the example's Menu: UI with Button (176, 240), Button (320, 240) and
// 开始 (464, 240), each 96x48 pixels, and the GUIElement Logo at (320, 70); Game has Player and
// two Enemy.
public class JobTests
{
	[Fact]
	public void ClickTagPosAnswersThePathOfWhatIsAtThePoint()
	{
		using (Driver driver = Harness.Connect())
		{
			// The second Button is seen first, and still gets an address of its own.
			Assert.Equal("5 4 320 240 {Level=Menu,tag=1/0_1,name=Button,index=0,X=0.5,Y=0.5}", Harness.Ask(driver, "18 320 240"));
			// The Button at x = −3 spans 128 to 224 across and 216 to 264 up; driver y 252 is
			// screen y 228, and (228 − 216) / 48 = 0.25.
			Assert.Equal("5 4 176 252 {Level=Menu,tag=1/0,name=Button,index=1,X=0.5,Y=0.25}", Harness.Ask(driver, "18 176 252"));
			// Driver y 70 is screen y 410, inside Logo's rect from 380 to 440; a GUIElement
			// answers with no X and Y.
			Assert.Equal("5 4 320 70 {Level=Menu,tag=Untagged,name=Logo}", Harness.Ask(driver, "18 320 70"));
			// Nothing there: no answer, so the next one is the frame rate's.
			driver.Send("18 10 10");
			Assert.StartsWith("31 1 RecvFrameRate:", Harness.Ask(driver, "31 1"));
		}
	}

	[Fact]
	public void TestModeGivesLocalPointsThatClickNodeMapsBack()
	{
		using (Driver driver = Harness.Connect())
		{
			driver.Send("127 1");
			// In test mode X and Y are offsets from the box centre in units, 24 / 48 = 0.5 and 12
			// / 48 = 0.25, and Z = −0.5 is the near face the ray enters.
			Assert.Equal("5 4 344 228 {Level=Menu,tag=1/0_1,name=Button,index=0,X=0.5,Y=0.25,Z=-0.5}", Harness.Ask(driver, "18 344 228"));
			Assert.Equal("11 3 1 344 228 1 1", Harness.Ask(driver, "10 3 {Level=Menu,name=Button,index=0,X=0.5,Y=0.25,Z=-0.5}"));
			driver.Send("127 0");
			// Back in normal mode the same point is a fraction of the box: (344 − 272) / 96 = 0.75
			// across and (252 − 216) / 48 = 0.75 up.
			Assert.Equal("5 4 344 228 {Level=Menu,tag=1/0_1,name=Button,index=0,X=0.75,Y=0.75}", Harness.Ask(driver, "18 344 228"));
		}
	}

	[Fact]
	public void ClickNodeAnswersTheScreenPointOfTheNode()
	{
		using (Driver driver = Harness.Connect())
		{
			Assert.Equal("11 3 1 464 240 1 1", Harness.Ask(driver, "10 3 {Level=Menu,name=开始}"));
			// X = 0.75 of 128 to 224 is 200; Y = 0.75 up from 216 is screen 252, driver y 480 −
			// 252 = 228.
			Assert.Equal("11 4 1 200 228 1 1", Harness.Ask(driver, "10 4 {Level=Menu,name=Button,index=1,X=0.75,Y=0.75}"));
			Assert.Equal("11 5 0 0 0 0 0", Harness.Ask(driver, "10 5 {Level=Menu,name=Ghost}"));
			// Logo exists but has no collider; it gets the same all-zero answer as a missing node.
			Assert.Equal("11 7 0 0 0 0 0", Harness.Ask(driver, "10 7 {Level=Menu,name=Logo}"));
			// Another level: no answer.
			driver.Send("10 6 {Level=Game,name=Player}");
			Assert.StartsWith("31 1 RecvFrameRate:", Harness.Ask(driver, "31 1"));
		}
	}

	[Fact]
	public void WatchFiresOnceWhenTheNodeAppearsAndRefusesEmptyOrWatchedPaths()
	{
		using (Driver driver = Harness.Connect())
		{
			Assert.Equal("22 1 1 [Success]", Harness.Ask(driver, "21 1 {Level=Game,name=Player}"));
			Assert.Equal("22 1 0 [Failed!WatchNode::Path already watched by msgid:1", Harness.Ask(driver, "21 1 {Level=Game,name=Player}"));
			Assert.Equal("22 2 0 [Failed!WatchNode::Empty Not Accepted.]", Harness.Ask(driver, "21 2 {name=Player}"));
			// One message id may watch two paths; once both nodes appear they come back together
			// in one message.
			Assert.Equal("22 3 1 [Success]", Harness.Ask(driver, "21 3 {Level=AllLevels,name=Enemy,index=0}"));
			Assert.Equal("22 3 1 [Success]", Harness.Ask(driver, "21 3 {Level=AllLevels,name=Enemy,index=1}"));
			Harness.RunFor(100);
			ExampleGame.LoadLevel("Game");
			Assert.Equal(new[] { "17 4 257 {Level=Game}", "23 1 {Level=Game,tag=,name=Player}",
				"23 3 {Level=Game,tag=,name=Enemy,index=0}{tag=,name=Enemy,index=1}" }, Harness.Answers(driver, 3));
			Harness.RunFor(100);
			// After 100 more milliseconds the next message is the frame-rate reply, so no watch
			// fired a second time.
			Assert.StartsWith("31 1 RecvFrameRate:", Harness.Ask(driver, "31 1"));
		}
	}

	[Fact]
	public void WatchOneMessageFiresOnceTheNodeIsThere()
	{
		using (Driver driver = Harness.Connect())
		{
			Assert.Equal("22 7 1 [Success]", Harness.Ask(driver, "19 7 {Level=Game,name=Player}"));
			ExampleGame.LoadLevel("Game");
			Assert.Equal(new[] { "17 4 257 {Level=Game}", "23 7 {Level=Game,tag=,name=Player}" }, Harness.Answers(driver, 2));
		}
	}

	[Fact]
	public void UnwatchRemovesAWatchAndRefusesUnknownLevelsAndPaths()
	{
		using (Driver driver = Harness.Connect())
		{
			Assert.Equal("22 1 1 [Success]", Harness.Ask(driver, "21 1 {Level=Game,name=Player}"));
			Assert.Equal("25 1 1 [Success]", Harness.Ask(driver, "24 1 {Level=Game,name=Player}"));
			Assert.Equal("25 2 0 [Failed!UnwatchNode::Path not exist,can not remove!]", Harness.Ask(driver, "24 2 {Level=Game,name=Player}"));
			Assert.Equal("25 3 0 [Failed!UnwatchNode::Level not exist,can not remove!]", Harness.Ask(driver, "24 3 {Level=Nowhere,name=Player}"));
			ExampleGame.LoadLevel("Game");
			// Only the level report comes; the removed watch sends nothing.
			Assert.Equal("17 4 257 {Level=Game}", Harness.Answer(driver));
			Harness.RunFor(100);
			Assert.StartsWith("31 1 RecvFrameRate:", Harness.Ask(driver, "31 1"));
		}
	}

	[Fact]
	public void DescribeListsAllObjectsOrOneNodeAndRefusesOtherLevelsAndMissingNodes()
	{
		using (Driver driver = Harness.Connect())
		{
			// Objects come in creation order: LoadLevel builds the camera, UI, boxes and Logo, and
			// Harness adds the agent after them.
			Assert.Equal("15 1 1 {Level=Menu}{tag=MainCamera,name=Main Camera}{tag=Untagged,name=UI}{tag=Untagged,name=Button}"
				+ "{tag=Untagged,name=Button}{tag=Untagged,name=开始}{tag=Untagged,name=Logo}{tag=Untagged,name=ObveRia}",
				Harness.Ask(driver, "14 1 {Level=AllLevels}"));
			Assert.Equal("15 2 1 {Level=Menu}{tag=Untagged,name=Button}", Harness.Ask(driver, "14 2 {Level=Menu,name=Button,index=1}"));
			// The Menu has only two Buttons, so index 2 names none.
			Assert.Equal("15 3 0 [GameObject not found:{Level=Menu,name=Button,index=2}]", Harness.Ask(driver, "14 3 {Level=Menu,name=Button,index=2}"));
			Assert.Equal("15 4 0 [Visual Objects are not match the current loaded level:{Level=Game,name=Player}]",
				Harness.Ask(driver, "14 4 {Level=Game,name=Player}"));
		}
	}

	[Fact]
	public void QueryAnswersObjectsFrameRateColliderRectsAndKnownNames()
	{
		using (Driver driver = Harness.Connect())
		{
			GameObject.Find("Logo").SetActive(false);
			// With Logo inactive the total still counts it as 7, but its slot [5] is left out of
			// the list.
			Assert.Equal("126 1 Total Object:7\n[0]Main Camera#MainCamera\n[1]UI#Untagged\n[2]Button#Untagged\n[3]Button#Untagged\n"
				+ "[4]开始#Untagged\n[6]ObveRia#Untagged\n\nActive:6 Inactive:1", Harness.Ask(driver, "126 1"));
			Assert.Matches(@"^126 4 RecvFrameRate:\d+\.\d$", Harness.Ask(driver, "126 4"));
			// Each rect is a box at 48 pixels a unit: the one at x = −3 runs from 176 − 48 = 128
			// to 224, and from 240 − 24 to 240 + 24 up.
			Assert.Equal("126 5 {1/0,128,216,224,264}{1/0_1,272,216,368,264}{1/2,416,216,512,264}", Harness.Ask(driver, "126 5"));
			Assert.Equal("126 10 {1,UI,开始}", Harness.Ask(driver, "126 10 0"));
			Assert.Equal("126 9 ", Harness.Ask(driver, "126 9"));
		}
	}

	[Fact]
	public void FrameRateIsAnsweredEvenAfterAWatchWithABadIndex()
	{
		using (Driver driver = Harness.Connect())
		{
			Assert.Equal("22 4 1 [Success]", Harness.Ask(driver, "21 4 {Level=Menu,name=Button,index=x}"));
			Harness.RunFor(100);
			// This pattern allows any number of decimals, unlike the one-digit form expected for
			// 126 4.
			Assert.Matches(@"^31 5 RecvFrameRate:\d+(\.\d+)?$", Harness.Ask(driver, "31 5"));
		}
	}
}
