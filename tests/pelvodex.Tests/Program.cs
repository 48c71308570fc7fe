/*
 * Runs the single engine scenario named by the first argument and prints what it sees as lines on
 * standard output, then returns 0. Each scenario drives Core's static state from start to end: it
 * initializes, pumps DoEvent and Update until the loop ends, and then reads flags, sizes or the
 * count of live native objects.
 */
using System;
using pelvodex;
using Stand = pelvodex.swig.pelvodexUnmanagedPINVOKE;

/// <summary>
/// Scenarios that end or start the static engine in their own way, run as a child process.
/// </summary>
static class Program
{
	class CountingScene : Scene2D
	{
		/// <summary>
		/// Counts OnUpdated calls, and the third call requests exit, so the printed count shows
		/// whether any later frame still reached the scene.
		/// </summary>
		public int Updated = 0;
		public override void OnUpdated()
		{
			// A game asks to exit from inside a frame; that frame still ends.
			if (++Updated == 3) Core.Exit();
		}
	}

	static int Main(string[] args)
	{
		// A missing argument throws here, while an unknown one runs nothing and still returns 0.
		switch (args[0])
		{
			case "exit": Exit(); break;
			case "finalize": FinalizeCore(); break;
			case "winforms": WinForms(); break;
		}
		return 0;
	}

	static void Exit()
	{
		Core.Initialize(new IntPtr(42), 320, 240);
		var scene = new CountingScene();
		Core.AddScene(scene);
		int frames = 0;
		// DoEvent returns true until a requested exit takes effect, so frames counts every Update
		// that ran, including the one in which Exit was called.
		while (Core.DoEvent())
		{
			Core.Update();
			frames++;
		}
		Console.WriteLine("frames={0} updated={1} active={2} initialized={3}", frames, scene.Updated, Core.IsWindowActive, Core.IsInitialized);
		// With no roots set, files are looked up beside the program.
		Console.WriteLine("default root serves pelvodex.dll: {0}", FileManager.Exists("pelvodex.dll"));
	}

	static void FinalizeCore()
	{
		Engine.Files("a.font", "a.model", "a.wav", "a.ogg", "a.efk");
		Core.Initialize("finalize", new Point2D(320, 240), false);

		var scene = new Scene2D(true);
		Core.AddScene(scene);
		// One resource of each kind is created and left in use, so the shutdown below has sprites,
		// effects, models, fonts, sounds, terrain and fog to release.
		scene.AddActor(new Actor2DSprite { Texture = GraphicsManager.CreateTexture(new Point2D(4, 4)) });
		scene.EffectManager.PlayEffect(scene.EffectManager.CreateEffect("a.efk"), 0, 0, 0);
		var scene3D = new Scene3D();
		Core.AddScene(scene3D);
		scene3D.AddActor(new Actor3DModel { Object = GraphicsManager.CreateModelObject3D(GraphicsManager.CreateModel3D("a.model")) });
		GraphicsManager.CreateFont("a.font");
		SoundManager.CreateStaticSound("a.wav", 2, 1).Play(false);
		SoundManager.CreateStreamSound("a.ogg", 1).Play(-1);
		GraphicsManager.CreateTerrainObject3D().Initialize(4, 4);
		GraphicsManager.CreateShallowFogObject3D().Height = 1;

		int frames = 0;
		while (Core.DoEvent())
		{
			Core.Update();
			if (++frames == 5) Core.Exit();
		}
		Core.FinalizeCore();
		Console.WriteLine("live={0}", Stand.LiveObjectCount);
		try
		{
			// This is a second shutdown of a core that is already finalized, and either way it
			// ends gets printed; an exception of any type counts as thrown.
			Core.FinalizeCore();
			Console.WriteLine("second=returned");
		}
		catch (Exception)
		{
			Console.WriteLine("second=threw");
		}
	}

	static void WinForms()
	{
		var form = new System.Windows.Forms.Form { Width = 300, Height = 200 };
		Core.Initialize(form);
		// One event pump and one frame run before the size and flags of the form-backed display
		// are read.
		Core.DoEvent();
		Core.Update();
		Console.WriteLine("size={0}x{1} active={2} initialized={3}", Core.DisplaySize.X, Core.DisplaySize.Y, Core.IsWindowActive, Core.IsInitialized);
	}
}
