/*
 * Tests of the actor lifecycle in a 2D scene. A recording actor logs each overridden callback.
 * Each test adds it to a new scene, runs frames through the shared Engine helper, and compares the
 * log, Time and AllActors with the expected order. Every test vanishes its scene at the end.
 */
using System.Collections.Generic;
using System.Linq;
using pelvodex;
using Xunit;

public class ActorTests
{
	/// <summary>
	/// Appends a fixed word for each callback to Log so a test can compare the exact call order;
	/// the vanish entry also carries the reason.
	/// </summary>
	class RecordingActor : Actor2D
	{
		public List<string> Log = new List<string>();
		public override void OnStart() { Log.Add("Start"); }
		public override void OnFirstUpdate() { Log.Add("FirstUpdate"); }
		public override void OnUpdate() { Log.Add("Update"); }
		public override void OnDraw() { Log.Add("Draw"); }
		public override void OnVanish(Actor2DReasonForVanished reason) { Log.Add("Vanish:" + reason); }
		public override void OnDestruct() { Log.Add("Destruct"); }
	}

	/// <summary>
	/// Engine.Start returns at once after the first call, so every test shares one initialized
	/// engine and only gets a new scene registered with Core.
	/// </summary>
	static Scene2D NewScene()
	{
		Engine.Start();
		var scene = new Scene2D();
		Core.AddScene(scene);
		return scene;
	}

	[Fact]
	public void CallbacksAndEventsRunInOrderAndTimeCountsUpdates()
	{
		var scene = NewScene();
		var actor = new RecordingActor();
		actor.Update += a => actor.Log.Add("Update event");
		actor.Draw += a => actor.Log.Add("Draw event");
		scene.AddActor(actor);
		// AddActor calls OnStart itself, before any frame runs.
		Assert.Equal(new[] { "Start" }, actor.Log);

		Engine.Frames(2);

		// The first frame adds FirstUpdate, then each frame runs OnUpdate before the Update event
		// and OnDraw before the Draw event, so two frames give ten entries.
		Assert.Equal(new[] { "Start", "FirstUpdate", "Update", "Update event", "Draw", "Draw event", "Update", "Update event", "Draw", "Draw event" }, actor.Log);
		Assert.Equal(2, actor.Time);

		// With IsUpdated off, a frame passes without raising Time, so Time counts updates rather
		// than frames.
		actor.IsUpdated = false;
		Engine.Frames(1);
		Assert.Equal(2, actor.Time);
		scene.BeVanished();
		// Skip(12) passes the ten entries above and two more from the frame with updating off;
		// vanishing the scene vanishes its actor with reason CallBeVanished and then destructs it.
		Assert.Equal(new[] { "Vanish:CallBeVanished", "Destruct" }, actor.Log.Skip(12));
		Assert.False(actor.IsAlive);
	}

	[Fact]
	public void ADisabledActorIsNotUpdatedUntilEnabledAgain()
	{
		var scene = NewScene();
		var actor = new RecordingActor();
		scene.AddActor(actor);
		Engine.Frames(1);
#pragma warning disable 612
		actor.Enable = false;
		Engine.Frames(2);
		Assert.Equal(1, actor.Time);
		actor.Enable = true;
#pragma warning restore 612
		Engine.Frames(2);
		Assert.Equal(3, actor.Time);
		scene.BeVanished();
	}

	[Fact]
	public void AllActorsListsNewAndAddedActors()
	{
		var scene = NewScene();
		var added = new RecordingActor { Priority = 3 };
		scene.AddActor(added);
		Engine.Frames(1);
		var fresh = new RecordingActor();
		scene.AddActor(fresh);

		// The expected order puts fresh, which has not run a frame yet, ahead of added, which has
		// run one and has Priority 3.
		Assert.Equal(new Actor2D[] { fresh, added }, scene.AllActors.ToArray());
		scene.BeVanished();
	}

	[Fact]
	public void AVanishedActorLeavesItsScene()
	{
		var scene = NewScene();
		var actor = new RecordingActor();
		scene.AddActor(actor);
		Engine.Frames(1);
		// A second BeVanished call must not log again: the expected log holds a single Vanish
		// entry.
		actor.BeVanished();
		actor.BeVanished();
		Engine.Frames(1);

		Assert.Empty(scene.AllActors);
		// Skip(4) passes Start, FirstUpdate, Update and Draw from the one frame; Time stays 1
		// because the actor left before it could update again.
		Assert.Equal(new[] { "Vanish:CallBeVanished", "Destruct" }, actor.Log.Skip(4));
		Assert.Equal(1, actor.Time);
		scene.BeVanished();
	}
}
