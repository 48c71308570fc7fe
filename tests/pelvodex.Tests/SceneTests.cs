/*
 * Checks how Core orders, updates and removes scenes and how a scene guards its actor list.
 * RecordingScene appends its name and each callback to a shared log, so a test can assert the
 * exact order of updates, vanish and destruct across several scenes.
 */
using System.Collections.Generic;
using System.Linq;
using pelvodex;
using Stand = pelvodex.swig.pelvodexUnmanagedPINVOKE;
using Xunit;

public class SceneTests
{
	class RecordingScene : Scene2D
	{
		public List<string> Log;
		public string Name;
		public override void OnUpdated() { Log.Add(Name + ".Updated"); }
		public override void OnVanish() { Log.Add(Name + ".Vanish"); }
		public override void OnDestruct() { Log.Add(Name + ".Destruct"); }
	}

	[Fact]
	public void ScenesUpdateInPriorityOrder()
	{
		Engine.Start();
		var log = new List<string>();
		var late = new RecordingScene { Log = log, Name = "late", Priority = 5 };
		var early = new RecordingScene { Log = log, Name = "early", Priority = 1 };
		var top = new RecordingScene { Log = log, Name = "top", Priority = 255 };
		Core.AddScene(top);
		Core.AddScene(late);
		Core.AddScene(early);
		Engine.Frames(1);

		// The scenes were added as top, late, early, yet they update in ascending Priority, and
		// AllScenes lists them in that same order.
		Assert.Equal(new[] { "early.Updated", "late.Updated", "top.Updated" }, log);
		Assert.Equal(new[] { early, late, top }, Core.AllScenes.OfType<RecordingScene>());
		// Vanishing every scene and then running a frame takes them out of Core's static scene
		// list again.
		late.BeVanished();
		early.BeVanished();
		top.BeVanished();
		Engine.Frames(1);
	}

	[Fact]
	public void AVanishedSceneIsDroppedAndDestroyed()
	{
		Engine.Start();
		var log = new List<string>();
		var scene = new RecordingScene { Log = log, Name = "s" };
		var other = new Scene2D();
		Core.AddScene(scene);
		Core.AddScene(other);
		Engine.Frames(1);
		Assert.Contains(scene, Core.AllScenes);
		// The native renderer handle is kept before vanishing, so that its release can be checked
		// afterwards.
		var renderer = pelvodex.swig.SpriteRenderer.getCPtr(scene.Renderer).Handle;

		scene.BeVanished();
		scene.BeVanished();
		// Vanish and Destruct are logged at once, before any frame runs, and the second BeVanished
		// adds nothing.
		Assert.Equal(new[] { "s.Updated", "s.Vanish", "s.Destruct" }, log);
		Engine.Frames(4);

		Assert.DoesNotContain(scene, Core.AllScenes);
		Assert.Contains(other, Core.AllScenes);
		Assert.Null(Stand.ObjectAt(renderer));
		// The vanished scene got no further updates during the four frames.
		Assert.Single(log, l => l == "s.Updated");
		other.BeVanished();
		Engine.Frames(1);
	}

	[Fact]
	public void AddingAnActorTwiceOrToAVanishedSceneThrows()
	{
		Engine.Start();
		var scene = new Scene2D();
		var actor = new Actor2DSprite();
		scene.AddActor(actor);
		// Adding the same actor twice throws, and so does adding any actor to a vanished scene.
		Assert.ThrowsAny<System.Exception>(() => scene.AddActor(actor));
		scene.BeVanished();
		Assert.ThrowsAny<System.Exception>(() => scene.AddActor(new Actor2DSprite()));
	}
}
