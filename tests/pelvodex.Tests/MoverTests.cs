/*
 * Tests of actor movers. A function added with AddMover(func, start, count, end) runs once a frame
 * while its count lasts. The tests check where the built-in easing and acceleration movers leave
 * an actor and how alpha is clamped. They also check how removing, clearing and a false return
 * stop movers.
 */
using System.Collections.Generic;
using pelvodex;
using Xunit;

public class MoverTests
{
	static Actor2DSprite NewActor(out Scene2D scene)
	{
		Engine.Start();
		scene = new Scene2D();
		Core.AddScene(scene);
		var actor = new Actor2DSprite();
		scene.AddActor(actor);
		return actor;
	}

	[Fact]
	public void EasePositionToEndsExactlyAtTheTargetOnItsLastCount()
	{
		Scene2D scene;
		var actor = NewActor(out scene);
		var target = new Vector2D(100, 50);
		// Both movers start at once and last 4 counts with different easings; after 2 frames both
		// must be strictly between the start and the target.
		actor.AddMover(Actor2DMover.EasePositionTo(target, EasingStart.Late, EasingEnd.Bound), 0, 4);
		var normal = new Actor2DSprite();
		scene.AddActor(normal);
		normal.AddMover(Actor2DMover.EasePositionTo(target, EasingStart.Normal, EasingEnd.Normal), 0, 4);

		Engine.Frames(2);
		Assert.InRange(actor.Position.X, 1, 99);
		Assert.InRange(normal.Position.X, 1, 99);
		Engine.Frames(2);
		// After the fourth count both sit exactly on the target, and a position set afterwards is
		// left alone because the movers have ended.
		Assert.Equal(target, actor.Position);
		Assert.Equal(target, normal.Position);
		actor.Position = Vector2D.Zero;
		Engine.Frames(1);
		Assert.Equal(Vector2D.Zero, actor.Position);
		scene.BeVanished();
	}

	[Fact]
	public void MoveAccelerateStartsFromThePositionAtItsFirstCount()
	{
		Scene2D scene;
		var actor = NewActor(out scene);
		actor.Position = new Vector2D(10, 10);
		// Velocity (1, 0) with acceleration (0, 1) over three frames lands on (13, 19): x gains 1
		// per frame and y gains 9 = 2 + 3 + 4.
		actor.AddMover(Actor2DMover.MoveAccelerate(new Vector2D(1, 0), new Vector2D(0, 1)), 0, 10);

		Engine.Frames(3);
		Assert.Equal(new Vector2D(13, 19), actor.Position);
		scene.BeVanished();
	}

	[Fact]
	public void EaseAlphaToStaysWithinZeroAndOne()
	{
		Scene2D scene;
		var up = NewActor(out scene);
		var down = new Actor2DSprite();
		scene.AddActor(down);
		up.Color.A = 0.5f;
		// Targets of 3 and -3 lie outside 0 to 1; alpha must stay in range on every frame and end
		// exactly at 1 and 0.
		up.AddMover(Actor2DMover.EaseAlphaTo(3, EasingStart.Late, EasingEnd.Bound), 0, 2);
		down.AddMover(Actor2DMover.EaseAlphaTo(-3, EasingStart.Late, EasingEnd.Bound), 0, 2);

		for (int i = 0; i < 2; i++)
		{
			Engine.Frames(1);
			Assert.InRange(up.Color.A, 0.5f, 1);
			Assert.InRange(down.Color.A, 0, 1);
		}
		Assert.Equal(1, up.Color.A);
		Assert.Equal(0, down.Color.A);
		scene.BeVanished();
	}

	[Fact]
	public void RemoveMoverOrAFalseCallbackStopsAMoverAndAStartTimeDelaysIt()
	{
		Scene2D scene;
		var actor = NewActor(out scene);
		var counts = new List<string>();
		int removed = actor.AddMover((a, c, m) => { counts.Add("removed" + c); return true; }, 0, 10);
		actor.AddMover((a, c, m) => { counts.Add("false" + c); return false; }, 0, 10);
		// This mover waits 2 counts, runs once and then calls its end action.
		actor.AddMover((a, c, m) => { counts.Add("late" + c); return true; }, 2, 1, a => counts.Add("end"));

		Engine.Frames(1);
		Assert.True(actor.RemoveMover(removed));
		Engine.Frames(3);

		// removed runs once before RemoveMover stops it, the false-returning mover stops after its
		// first call, and late runs once before end fires.
		Assert.Equal(new[] { "removed1", "false1", "late1", "end" }, counts);

		// Movers not yet started can be removed or cleared, and a callback may remove movers.
		counts.Clear();
		// The id that AddMover returns can remove a mover before its first count.
		Assert.True(actor.RemoveMover(actor.AddMover((a, c, m) => { counts.Add("pending" + c); return true; }, 0, 10)));
		actor.AddMover((a, c, m) => { counts.Add("cleared" + c); return true; }, 0, 10);
		actor.ClearMover();
		int other = -1;
		// other is assigned after this mover is added and the lambda reads it when it runs; it
		// removes other before other runs and clears the rest when it ends, so only remover1 and
		// remover2 are logged.
		actor.AddMover((a, c, m) => { counts.Add("remover" + c); a.RemoveMover(other); return true; }, 0, 2, a => a.ClearMover());
		other = actor.AddMover((a, c, m) => { counts.Add("other" + c); return true; }, 0, 10);
		Engine.Frames(3);
		Assert.Equal(new[] { "remover1", "remover2" }, counts);
		// A null mover is refused with the id -1.
		Assert.Equal(-1, actor.AddMover(null, 0, 1));
		scene.BeVanished();
	}
}
