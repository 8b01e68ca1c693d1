/*
 * Runs the game through Host's scene and frames in xUnit tests, reading results from the captured
 * console lines and from object state. Play stores the stage, clears touch input and reloads the
 * scene, then hands its steps to Then. Then splits a step string and passes each word pair to
 * Host.Step. FrameUntil advances single frames up to a cap. Time.time and PlayerPrefs are static
 * and never reset between tests, so assertions measure time relative to a start and set any saved
 * value they depend on.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Drives the game through the example's scene and frames, reading what a player sees or hears from the
// printed lines. The engine's state is static, so every test stays in this one class and runs alone.
public class GameTests {
	/// <summary>
	/// Glide starts the run, waits 3.5 s until the player is airborne, then holds a touch for 2 s;
	/// the goal test relies on this reaching the goal.
	/// </summary>
	const string Glide = "touch 0.1 wait 3.5 touch 2";

	static Transform Player => Host.player.transform;

	static GameObject Find (string name) => GameObject.scene.Find(g => g.name == name);

	static string Distance => Find("LengthText").GetComponent<TextMesh>().text;

	// Loads the game at the stage and runs the steps as the example's arguments do.
	static string Play (int stage, string steps) {
		PlayerPrefs.SetInt("selectStage", stage);
		// A touch still held by an earlier test's FrameUntil would otherwise count from the first
		// frame.
		Input.touchCount = 0;
		Host.LoadGame();
		return Then(steps);
	}

	// Runs the steps; returns what they printed.
	static string Then (string steps) {
		var output = new StringWriter();
		// A fresh writer per call means the result holds only this call's lines; it stays as
		// Console.Out afterwards.
		Console.SetOut(output);
		var words = steps.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		// The result of Step is ignored, so the steps go on even after the stage select opens.
		for (int i = 0; i < words.Length; i++) Host.Step(words[i], words[i] == "back" ? null : words[++i]);
		return output.ToString();
	}

	static void FrameUntil (Func<bool> condition) {
		// The cap is 500 frames, 10 s of game time, so a condition that never comes true fails at
		// the caller's assert instead of hanging.
		for (int i = 0; i < 500 && !condition(); i++) Host.Frame();
	}

	[Fact]
	public void AwakeLoadsTheSavedStageOnly () {
		Play(5, "");
		// The stage prefab is the placeholder named after the path's last part, cloned as
		// "Stage5(Clone)"; stage 0 loads none.
		Assert.Equal(new[] { "Stage5(Clone)" }, GameObject.scene.Select(g => g.name).Where(n => n.StartsWith("Stage")));
		Play(0, "");
		Assert.DoesNotContain(GameObject.scene, g => g.name.StartsWith("Stage"));
	}

	[Fact]
	public void TheFirstTouchStartsTheRun () {
		Play(1, "wait 1");
		Assert.Equal(0, Player.position.x);
		Assert.NotNull(Find("GameStartText"));
		Assert.Contains("ad icon hidden", Then("touch 0.1 wait 1"));
		Assert.Null(Find("GameStartText"));
		Assert.True(Player.position.x < -4);
		Assert.Equal(Player.position.x, Find("Main Camera").transform.position.x, 0.5);
	}

	[Fact]
	public void ANewTouchOnTheGroundJumps () {
		Play(1, "touch 0.1 wait 1");
		Assert.Equal(0, Player.position.y);
		Input.touchCount = 1;
		FrameUntil(() => Player.position.y > 0);
		Assert.True(Player.position.y > 0);
	}

	[Fact]
	public void ATouchInTheAirGlidesUntilLetGo () {
		Play(1, "touch 0.1 wait 3.5");
		Assert.Contains("Player animation kakkuu", Then("touch 0.5"));
		Assert.True(Find("Mant").activeSelf);
		float y = Player.position.y;
		Then("wait 0.1");
		Assert.False(Find("Mant").activeSelf);
		Assert.True(Player.position.y < y);
		Then("wait 3");
		Assert.Equal(-8, Player.position.y);
	}

	[Theory]
	[InlineData("Obj_Bird", "se_damage", 1)]
	[InlineData("Obj_Tatumaki", "se_wind", 2)]
	[InlineData("Obj_Thander", "se_thunder", 3)]
	public void AnObstacleRefusesTheGlideForAWhile (string obstacle, string sound, float seconds) {
		var output = new StringWriter();
		Play(1, "touch 0.1 wait 1 put " + obstacle);
		Console.SetOut(output);
		FrameUntil(() => Host.player.speed == 13);
		Assert.Contains("sound " + sound, output.ToString());
		// High in the air, with the goal moved out of the way: passing it would end the glide.
		Player.position = new Vector3(Player.position.x, 2000, 0);
		Find("Goal").transform.position = new Vector3(-1000, 2, 0);
		Host.Frame();
		Input.touchCount = 1;
		// InRange allows 0.1 s, five frames, past the expected refusal time.
		float hit = Time.time;
		FrameUntil(() => Find("Mant").activeSelf);
		Assert.InRange(Time.time - hit, seconds, seconds + 0.1f);
	}

	[Fact]
	public void TheDistanceTextCountsDownToTheGoal () {
		Play(1, "touch 0.1 wait 1");
		string last = Distance;
		FrameUntil(() => Distance != last);
		// The text is (int)(x + 60) with the goal at x −60; e.g. x −10.3 gives 49. Moving the goal
		// behind the player then yields 0.
		Assert.Equal("goal : " + (int)(Player.position.x + 60), Distance);
		Find("Goal").transform.position = new Vector3(10, 2, 0);
		Then("wait 0.1");
		Assert.Equal("goal : 0", Distance);
	}

	[Theory]
	[InlineData(1, 0, true, 1)]
	[InlineData(40, 0, false, 40)]
	[InlineData(3, 5, true, 5)]
	public void TheGoalShowsTheClearScreenAfterTurningAndLanding (int stage, int cleared, bool next, int saved) {
		PlayerPrefs.SetInt("clearStage", cleared);
		string said = Play(stage, Glide);
		Assert.Contains("sound se_goal", said);
		Assert.True(Find("GoalText").activeSelf && Find("Particle_goal").activeSelf);
		Assert.Equal("goal : 0", Distance);
		Assert.True(Player.position.y > -8);
		FrameUntil(() => Find("Bt_other").activeSelf);
		Assert.Equal(-8, Player.position.y);
		// Yaw wraps into 0–360, so a turn that settles just short of 0 reads 350 or more.
		Assert.True(Player.localEulerAngles.y >= 350 || Player.localEulerAngles.y == 0);
		Assert.Equal(next, Find("Bt_next").activeSelf);
		Assert.Equal(saved, PlayerPrefs.GetInt("clearStage", 0));
	}

	[Fact]
	public void FallingIntoTheSeaEndsTheGameOnce () {
		string said = Play(1, "touch 0.1 wait 6");
		Assert.Equal("game over", Distance);
		Assert.Equal(new[] { true, true, true, false }, new[] { "Bt_other", "Bt_return", "Bt_retry", "Bt_next" }.Select(n => Find(n).activeSelf));
		// Trim drops a trailing carriage return, in case the platform ends lines with "\r\n".
		Assert.Single(said.Split('\n'), line => line.Trim() == "sound se_foll");
		Assert.Single(GameObject.scene, g => g.name == "Particle_water(Clone)");
	}

	[Fact]
	public void TheButtonsLeadOn () {
		Play(1, Glide + " wait 5");
		Assert.Contains("sound se_select", Then("tap Bt_next"));
		Assert.Equal(2, PlayerPrefs.GetInt("selectStage", 0));
		Assert.NotNull(Find("Stage2(Clone)"));

		Play(7, "touch 0.1 wait 6");
		// After a game over Bt_next is hidden, so the tap's ray meets no active collider and the
		// touch does nothing either: nothing is printed.
		Assert.Equal("", Then("tap Bt_next touch 0.1 wait 1"));
		Assert.Contains("android jp.basicinc.gamefeat.android.sdk.controller.GameFeatAppController.show", Then("tap Bt_other"));
		Assert.Contains("load level game", Then("tap Bt_retry"));
		Assert.Equal(0, Player.position.x);
		Assert.NotNull(Find("Stage7(Clone)"));

		Play(1, "touch 0.1 wait 6");
		Assert.Contains("ad icon hidden", Then("tap Bt_select"));
		Assert.Equal("select", Application.levelToLoad);
		Play(1, "touch 0.1 wait 6");
		Assert.Contains("ad dialog shown", Then("tap Bt_return"));
		Assert.Equal("select", Application.levelToLoad);
	}

	[Fact]
	public void TheBackKeyOpensTheStageSelect () {
		Play(1, "touch 0.1 back");
		Assert.Equal("select", Application.levelToLoad);
	}

	[Fact]
	public void TheCountDownStartsTheRunThenHidesTheReadySigns () {
		Play(1, "");
		var ready = new GameObject("Ready") { tag = "ready" };
		Host.player.StartCoroutine(Host.player.countDown());
		// se_start has not played by 0.98 s, and has played by 1.08 s.
		Assert.DoesNotContain("se_start", Then("wait 0.98"));
		Assert.Contains("sound se_start", Then("wait 0.1"));
		Then("wait 0.5");
		Assert.True(Player.position.x < 0 && ready.activeSelf);
		Then("wait 1");
		Assert.False(ready.activeSelf);
	}

	[Fact]
	public void OnEndGameStopsThePlayer () {
		Play(1, "touch 0.1 wait 1");
		Host.player.OnEndGame();
		float x = Player.position.x;
		Then("wait 0.5");
		Assert.False(Host.player.enabled);
		Assert.Equal(x, Player.position.x);
	}

	[Fact]
	public void TheSeaMovesOnOncePerBoundary () {
		Play(1, "touch 0.1 wait 1");
		foreach (float boundary in new[] { -4500f, -9000f }) {
			// The player is placed one unit past each boundary on the −x side.
			Player.position = new Vector3(boundary - 1, 0, 0);
			Then("wait 0.1");
			Assert.Equal(boundary, Find("Sea").transform.position.x);
		}
	}

	[Fact]
	public void TheBackgroundOffsetWrapsToZeroAtOne () {
		Play(1, "");
		var material = Find("Bg_near").GetComponent<Renderer>().material;
		foreach (float speed in new[] { 1f, -1f }) {
			// The offset 0.99 × speed moves past ±1 and must wrap to 0; from 0, a speed of 1 is
			// expected to give 0.02, one Time.deltaTime.
			material.mainTextureOffset = new Vector2(0.99f * speed, 0);
			Host.player.bgMove(material, speed);
			Assert.Equal(0, material.mainTextureOffset.x);
		}
		Host.player.bgMove(material, 1);
		Assert.Equal(0.02f, material.mainTextureOffset.x);
	}
}
