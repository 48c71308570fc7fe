/*
 * Tests of 2D drawing. Scenes and actors forward the draw calls they make in OnDraw, and the tests
 * read back the requests that reached the scene's renderer object through Engine.Renderer to check
 * positions, culling and polygon corners. The later tests check the shape helpers of Drawing and
 * the hit tests of points, circles and rectangles without running any frames.
 */
using System;
using System.Linq;
using pelvodex;
using Xunit;

public class DrawingTests
{
	/// <summary>
	/// Runs whatever Drawing delegate is set, so one scene or actor can draw different things from
	/// frame to frame.
	/// </summary>
	class DrawingScene : Scene2D
	{
		public Action<DrawingScene> Drawing;
		public override void OnDraw() { if (Drawing != null) Drawing(this); }
	}

	class DrawingActor : Actor2D
	{
		public Action<DrawingActor> Drawing;
		public override void OnDraw() { if (Drawing != null) Drawing(this); }
	}

	/// <summary>
	/// A 10 by 10 white rectangle anchored at its upper left, with no rotation and scale 1; the two
	/// overloads differ only in who draws it.
	/// </summary>
	static void Rectangle(Scene2D scene, float x, float y)
	{
		scene.DrawRectangle(new Vector2D(x, y), Vector2D.Zero, CenterPosition.UpperLeft, 0, new Vector2D(1), new RectF(0, 0, 10, 10), null, Color.White, AlphaBlend.Blend, 0);
	}

	static void Rectangle(Actor2D actor, float x, float y)
	{
		actor.DrawRectangle(new Vector2D(x, y), Vector2D.Zero, CenterPosition.UpperLeft, 0, new Vector2D(1), new RectF(0, 0, 10, 10), null, Color.White, AlphaBlend.Blend, 0);
	}

	[Fact]
	public void ARequestInsideTheViewpointReachesTheRendererAndOneOutsideIsCulled()
	{
		Engine.Start();
		// x 2000 lies beyond the 640 wide display and the actor's -500 lies before it, so only one
		// request from each should reach the renderer.
		var scene = new DrawingScene { Drawing = s => { Rectangle(s, 100, 50); Rectangle(s, 2000, 50); } };
		var actor = new DrawingActor { Position = new Vector2D(20, 30), Drawing = a => { Rectangle(a, 5, 5); Rectangle(a, -500, 5); } };
		Core.AddScene(scene);
		scene.AddActor(actor);
		Engine.Frames(2);

		var positions = Engine.Renderer(scene).Requests.Cast<SpriteRendererRectangleParamaterEx1>().Select(r => r.Position).ToArray();
		// The actor's request is offset by its position: (5, 5) + (20, 30) = (25, 35).
		Assert.Equal(new[] { new Vector2D(100, 50), new Vector2D(25, 35) }, positions);

		var texture = GraphicsManager.CreateTexture(new Point2D(8, 8));
		scene.Drawing = s => s.DrawCircle(new Circle(100, 100, 10), texture, 6, 0);
		Engine.Frames(1);
		var circle = Engine.Renderer(scene).Requests.OfType<Polygon2DParamater>().ToArray();
		Assert.Equal(6, circle.Length);
		// Six segments of radius 10 around (100, 100) put the first triangle's upper left corner
		// at (110, 100) to three decimals and its lower left corner at the centre; SrcLL (4, 4) is
		// the centre of the 8 by 8 texture.
		Assert.Equal(110, circle[0].DstUL.X, 3);
		Assert.Equal(new Vector2D(100, 100), circle[0].DstLL);
		Assert.Equal(new Vector2D(4, 4), circle[0].SrcLL);
		scene.Drawing = s => s.DrawCircle(new Circle(100, 100, 10), null, 6, 0);
		Engine.Frames(1);
		// A null texture reaches the renderer as a zero pointer.
		Assert.Equal(IntPtr.Zero, Engine.Renderer(scene).Requests.OfType<Polygon2DParamater>().First().TexturePtr);

		scene.Drawing = s => { Rectangle(s, 100, 50); Rectangle(s, 2000, 50); };
		// A focus of (420, 240) is 100 to the right of the 640 by 480 display's centre (320, 240),
		// so the request at x 100 moves to 0 and the one at 2000 stays culled; hiding the actor
		// removes its requests.
		scene.ViewpointForcus = new Vector2D(420, 240);
		scene.IsShown = true;
		actor.IsShown = false;
		Engine.Frames(1);
		Assert.Equal(new Vector2D(0, 50), Engine.Renderer(scene).Requests.Cast<SpriteRendererRectangleParamaterEx1>().Single().Position);

		// Rectangle polygons take the given position, and a sprite's atlas frame is centred on it.
		scene.Drawing = s => s.DrawRectPolygon(new Vector2D(400, 250), texture, 0, src: new RectF(0, 0, 4, 4));
		actor.Drawing = a => a.DrawRectPolygon(new Vector2D(10, 0), texture, src: new RectF(0, 0, 4, 4));
		actor.IsShown = true;
		// The sprite's 16 by 8 frame scaled by (2, 1) covers 32 by 8 around (50, 50), so x spans
		// 34 to 66 and y spans 46 to 54; TurnLR swaps left and right, which puts its UL corner at
		// x 66.
		scene.AddActor(new Actor2DSprite { Texture = texture, Src = new RectF(8, 4, 16, 8), Position = new Vector2D(50, 50), Scale = new Vector2D(2, 1), TurnLR = true });
		Engine.Frames(1);
		var corners = Engine.Renderer(scene).Requests.OfType<Polygon2DParamater>().Select(p => new[] { p.DstUL, p.DstUR, p.DstLL, p.DstLR });
		// The scene's 4 by 4 polygon is centred on (400, 250), and the actor's polygon at (10, 0)
		// plus the actor's (20, 30) is centred on (30, 30).
		Assert.Equal(new[] {
			new[] { new Vector2D(398, 248), new Vector2D(402, 248), new Vector2D(398, 252), new Vector2D(402, 252) },
			new[] { new Vector2D(28, 28), new Vector2D(32, 28), new Vector2D(28, 32), new Vector2D(32, 32) },
			new[] { new Vector2D(66, 46), new Vector2D(34, 46), new Vector2D(66, 54), new Vector2D(34, 54) } }, corners);
		scene.BeVanished();
	}

	[Fact]
	public void DrawPolygonsThrowsOnAShortArray()
	{
		Engine.Start();
		bool once = true;
		// Both delegates pass a one-element array with a count of 2. The once flag hands the call
		// from the scene on the first frame to the actor on the second, so each expected throw
		// comes from a different caller.
		var scene = new DrawingScene { Drawing = s => { if (once) { once = false; s.DrawPolygons(new Polygon2DParamater[1], 2); } } };
		var actor = new DrawingActor { Drawing = a => { if (!once) { once = true; a.DrawPolygons(new Polygon2DParamater[1], 2); } } };
		Core.AddScene(scene);
		Assert.ThrowsAny<Exception>(() => Engine.Frames(1));
		scene.AddActor(actor);
		Assert.ThrowsAny<Exception>(() => Engine.Frames(1));
		scene.BeVanished();
		// One more frame after the vanish must run without throwing.
		Engine.Frames(1);
	}

	[Fact]
	public void ShapesAndTheirTransforms()
	{
		// A shape of size (10, 20) is centred on the origin, spanning -5 to 5 and -10 to 10, while
		// its source corners run from 0 to 10 and 0 to 20.
		var rect = Drawing.ShapeRectangle(new Vector2D(10, 20));
		Assert.Equal(new[] { new Vector2D(-5, -10), new Vector2D(5, -10), new Vector2D(-5, 10), new Vector2D(5, 10) }, rect[0].GetDst());
		Assert.Equal(new Vector2D(10, 20), rect[0].GetSrc()[3]);
		Assert.Equal(new RectF(-5, -10, 10, 20), Drawing.GetBound(rect));

		// UpperLeft moves the bound's corner to the origin and the extra (1, 2) is subtracted from
		// it; Extend(2) doubles both size and offsets; ChangeSize keeps the shape centred.
		Assert.Equal(new RectF(0, 0, 10, 20), Drawing.GetBound(rect.SetCenter(CenterPosition.UpperLeft)));
		Assert.Equal(new RectF(-1, -2, 10, 20), Drawing.GetBound(rect.SetCenter(CenterPosition.UpperLeft, new Vector2D(1, 2))));
		Assert.Equal(new RectF(-10, -20, 20, 40), Drawing.GetBound(rect.Extend(2)));
		Assert.Equal(new RectF(-2, -3, 4, 6), Drawing.GetBound(rect.ChangeSize(new Vector2D(4, 6))));
		Assert.Equal(new Vector2D(5, -10), rect.TurnLR()[0].GetDst()[0]);
		Assert.Equal(new Vector2D(-5, 10), rect.TurnUL()[0].GetDst()[0]);

		// Rotating by 90 takes the upper right corner (5, -10) to (10, 5), so the angle is given
		// in degrees.
		var rotated = rect.Rotate(90)[0].GetDst()[1];
		Assert.Equal(10, rotated.X, 4);
		Assert.Equal(5, rotated.Y, 4);

		// ShapeCircle(10, 4) gives four triangles; each has a lower left corner at the centre, and
		// the second one's upper left corner has Y 10.
		var circle = Drawing.ShapeCircle(10, 4);
		Assert.Equal(4, circle.Length);
		Assert.Equal(10, circle[1].DstUL.Y, 4);
		Assert.Equal(Vector2D.Zero, circle[1].DstLL);
	}

	[Fact]
	public void CollisionsOfPointsCirclesAndRectangles()
	{
		// Point hits are not exact comparisons: (3.1, 4.9) hits, while (4.0, 4.0) does not even
		// though it is nearer.
		var point = new Vector2D(3.7f, 4.2f);
		Assert.True(point.IsHit(new Vector2D(3.1f, 4.9f)));
		Assert.False(point.IsHit(new Vector2D(4.0f, 4.0f)));
		// The point lies about 5.597 from the origin, so it is inside radius 5.6 and outside 5.5.
		Assert.True(point.IsHit(new Circle(0, 0, 5.6f)));
		Assert.False(new Circle(0, 0, 5.5f).IsHit(point));
		// A point on the rectangle's left and lower edges counts as a hit; a rectangle starting
		// 0.1 to its right does not hit it.
		Assert.True(point.IsHit(new RectF(3.7f, 0, 1, 4.2f)));
		Assert.False(new RectF(3.8f, 0, 1, 5).IsHit(point));

		// The centres are 5 apart: radii 1 + 4 = 5 just touch and count as a hit, while 1 + 3.9 do
		// not.
		Assert.True(new Circle(0, 0, 1).IsHit(new Circle(3, 4, 4)));
		Assert.False(new Circle(0, 0, 1).IsHit(new Circle(3, 4, 3.9f)));
		Assert.Equal(ContainingState.Containing, new Circle(0, 0, 10).GetContainingState(new Circle(1, 1, 2)));
		Assert.Equal(ContainingState.Contained, new Circle(1, 1, 2).GetContainingState(new Circle(0, 0, 10)));
		// Two radius-2 circles 3 apart overlap, but neither contains the other.
		Assert.Equal(ContainingState.NoContaining, new Circle(0, 0, 2).GetContainingState(new Circle(3, 0, 2)));
		// A radius of 5 at (5, 5) exactly fills the 10 by 10 rectangle and still counts as
		// contained.
		Assert.True(new Circle(5, 5, 5).IsContained(new RectF(0, 0, 10, 10)));
		Assert.False(new Circle(5, 5, 5.1f).IsContained(new RectF(0, 0, 10, 10)));
		Assert.Equal("(X, Y; R) = (1, 2; 3)", new Circle(1, 2, 3).ToString());
	}
}
