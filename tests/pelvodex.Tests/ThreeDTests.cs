/*
 * Checks that 3D scenes, terrain, shallow fog and effects push their state into the native objects
 * Stand tracks. Each test builds managed objects and runs frames with Engine.Frames. It then finds
 * the matching native object by the handle from getCPtr and compares its fields.
 */
using System.Linq;
using pelvodex;
using Stand = pelvodex.swig.pelvodexUnmanagedPINVOKE;
using Xunit;

public class ThreeDTests
{
	[Fact]
	public void AScene3DPlacesItsModelsAndSetsItsCameraEachFrame()
	{
		Engine.Start();
		Engine.Files("m.model");
		var scene = new Scene3D();
		Core.AddScene(scene);
		var modelObject = GraphicsManager.CreateModelObject3D(GraphicsManager.CreateModel3D("m.model"));
		var model = new Actor3DModel { Object = modelObject, Position = new Vector3D { X = 1, Y = 2, Z = 3 } };
		var viewport = new RectI(0, 0, 320, 240);
		var camera = new Actor3DCamera { Index = 1, Position = new Vector3D { Z = -10 }, Up = new Vector3D { Y = 1 }, Viewpoint = viewport };
		var order = new System.Collections.Generic.List<byte>();
		var late = new Actor3D { Priority = 5 };
		var early = new Actor3D();
		// Each handler records its actor's Priority, so the list shows update order: 0 comes
		// before 5 in each of the 2 frames, even though late was added first.
		late.Update += a => order.Add(a.Priority);
		early.Update += a => order.Add(a.Priority);
		scene.AddActor(late);
		scene.AddActor(model);
		scene.AddActor(camera);
		scene.AddActor(early);
		camera.SetPerspectiveProjection(1, 4 / 3f, 1, 100);
		Engine.Frames(2);
		Assert.Equal(new byte[] { 0, 5, 0, 5 }, order);

		// getCPtr exposes the native pointer, which serves as the key for Stand.ObjectAt and for
		// the scene's Objects list.
		var handle = pelvodex.swig.ModelObject3D.getCPtr(modelObject.SwigObject).Handle;
		var native = Stand.LiveObjects<Stand.Scene3DObject>().Single(s => s.Objects.Contains(handle));
		Assert.Equal(model.Position, ((Stand.ModelObject3DObject)Stand.ObjectAt(handle)).Position);
		// Viewpoint slot 1 matches the camera's Index and holds the eye, up, viewport and the four
		// projection arguments as given.
		var view = native.Viewpoints[1];
		Assert.True(view.Enable);
		Assert.Equal(-10, view.Eye.Z);
		Assert.Equal(1, view.Up.Y);
		Assert.Equal(viewport, view.Viewport);
		Assert.Equal(new[] { 1, 4 / 3f, 1, 100 }, view.Projection);
		Assert.Equal(2, model.Time);

		var terrain = GraphicsManager.CreateTerrainObject3D();
		var fog = GraphicsManager.CreateShallowFogObject3D();
		scene.AddObject(terrain);
		scene.AddObject(fog);
		var placed = new[] { pelvodex.swig.TerrainObject3D.getCPtr(terrain.SwigObject).Handle, pelvodex.swig.ShallowFogObject3D.getCPtr(fog.SwigObject).Handle };
		// Objects added directly come after the model in the native list, in the order they were
		// added.
		Assert.Equal(placed, native.Objects.Skip(1));
		scene.RemoveObject(terrain);
		scene.RemoveObject(fog);

		// Once the model loses its object, the moved position is no longer pushed: the native
		// object keeps X 1 and the scene holds no objects.
		model.Position.X = 7;
		model.Object = null;
		Engine.Frames(1);
		Assert.Empty(native.Objects);
		Assert.Equal(1, ((Stand.ModelObject3DObject)Stand.ObjectAt(handle)).Position.X);
		scene.BeVanished();
		// Vanishing the scene also ends its actors.
		Assert.False(model.IsAlive);
	}

	[Fact]
	public void TerrainLayersRampsHeightsCollisionsAndASaveLoadRoundTrip()
	{
		Engine.Start();
		var terrain = GraphicsManager.CreateTerrainObject3D();
		// A zero width is refused. A 4 by 3 terrain gives 12 cells, listed row by row in the
		// heights below, so cell (1, 1) is index 5 and (2, 1) is index 6.
		Assert.False(terrain.Initialize(0, 3));
		Assert.True(terrain.Initialize(4, 3));
		Assert.True(terrain.IncreaseLayer(1, 1, 2));
		Assert.True(terrain.IncreaseLayer(1, 1, 2));
		Assert.True(terrain.SetLayer(2, 1, 1, 0));
		Assert.True(terrain.SetRamp(2, 1));
		// Cell (0, 0) is still at height 0 and will not go lower, and x 4 lies past the last
		// column.
		Assert.False(terrain.DecreaseLayer(0, 0, 0));
		Assert.False(terrain.IncreaseLayer(4, 0, 0));
		Assert.Equal(2, terrain.GetLayer(1, 1));

		Assert.Equal(new[] { 0, 0, 0, 0, 0, 2, 1, 0, 0, 0, 0, 0 }, terrain.GetLayerHeights());
		// Only (1, 1) gives a collision point while (2, 1) carries a ramp; removing that ramp on
		// the copy adds (80, 48), 32 units further along.
		Assert.Equal(new[] { new Vector2D(48, 48) }, terrain.GetCollisionPositions());

		var copy = GraphicsManager.CreateTerrainObject3D();
		// Save and Load carry both heights and ramps across to a fresh terrain.
		copy.Load(terrain.Save());
		Assert.Equal(terrain.GetLayerHeights(), copy.GetLayerHeights());
		Assert.Equal(new[] { new Vector2D(48, 48) }, copy.GetCollisionPositions());
		Assert.True(copy.RemoveRamp(2, 1));
		Assert.Equal(new[] { new Vector2D(48, 48), new Vector2D(80, 48) }, copy.GetCollisionPositions());
	}

	[Fact]
	public void ShallowFogTakesItsSettings()
	{
		Engine.Start();
		var fog = GraphicsManager.CreateShallowFogObject3D();
		var color = new Color { R = 0.5f, A = 1 };
		fog.Height = 3;
		fog.Density = 0.25f;
		fog.Color = color;
		fog.Scale = new Vector2D(2, 3);
		fog.AddArea(new RectF(0, 0, 10, 10));
		fog.AddArea(new RectF(5, 5, 10, 10));
		fog.SetTexture(GraphicsManager.CreateTexture(new Point2D(2, 2)));

		var native = (Stand.ShallowFogObject)Stand.ObjectAt(pelvodex.swig.ShallowFogObject3D.getCPtr(fog.SwigObject).Handle);
		Assert.Equal(3, native.Height);
		Assert.Equal(0.25f, native.Density);
		Assert.Equal(color, native.Color);
		Assert.Equal(new Vector2D(2, 3), native.Scale);
		// Both overlapping areas are kept as two entries.
		Assert.Equal(2, native.Areas.Count);
		Assert.NotEqual(System.IntPtr.Zero, native.Texture);
		fog.ClearArea();
		Assert.Empty(native.Areas);
		// ClearArea empties only the areas, and Height stays as it was set.
		Assert.Equal(3, fog.Height);
	}

	[Fact]
	public void AnEffectFromAFileIsPlayedByTheScenesEffectManager()
	{
		Engine.Start();
		Engine.Files("e.efk");
		var scene = new Scene2D(true);
		Core.AddScene(scene);
		var effect = scene.EffectManager.CreateEffect("e.efk");
		Assert.Null(scene.EffectManager.CreateEffect("missing.efk"));
		var handle = scene.EffectManager.PlayEffect(effect, 1, 2, 3);
		Engine.Frames(2);

		var native = (Stand.EffectManagerObject)Stand.ObjectAt(pelvodex.swig.EffectManager.getCPtr(scene.EffectManager.Manager).Handle);
		// Playing is keyed by the handle that PlayEffect returned, and the third coordinate is
		// stored as Z.
		Assert.Equal(3, native.Playing[handle.Handle].Z);
		Assert.Equal(2, native.UpdateCount);
		Assert.Equal(1, native.DrawCount);
		scene.EffectManager.StopAllEffects();
		// StopAllEffects empties the playing set at once, without waiting for a frame.
		Assert.Empty(native.Playing);
		scene.BeVanished();
	}
}
