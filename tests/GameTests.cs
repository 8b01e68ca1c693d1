using System.Linq;
using UnityEngine;
using Xunit;

public class GameTests {
	[Fact]
	public void AwakeLoadsTheSavedStageOnly () {
		foreach (int stage in new[] { 5, 0 }) {
			GameObject.scene.Clear();
			PlayerPrefs.SetInt("selectStage", stage);
			new GameObject("Player").AddComponent<CameraRelativeControl>().Awake();
			Assert.Equal(stage == 5 ? new[] { "Stage5(Clone)" } : new string[0], GameObject.scene.Select(g => g.name).Where(n => n.StartsWith("Stage")));
		}
	}
}
