using System;
using System.Diagnostics;
using System.IO;
using pelvodex;
using Stand = pelvodex.swig.pelvodexUnmanagedPINVOKE;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One engine for the whole test process, as a game has one; cases that end it run in a child.
/// </summary>
static class Engine
{
	static bool started = false;

	public static void Start()
	{
		if (started) return;
		started = true;
		Assert.True(Core.Initialize("pelvodex.Tests", new Point2D(640, 480), false));
		Core.TargetFPS = 1000;
	}

	public static void Frames(int count)
	{
		Start();
		for (int i = 0; i < count; i++)
		{
			Assert.True(Core.DoEvent());
			Core.Update();
		}
	}

	public static string TempDir()
	{
		var dir = Path.Combine(Path.GetTempPath(), "pelvodex-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	/// <summary>
	/// A new folder as the only root, holding the named files (a few bytes each).
	/// </summary>
	public static string Files(params string[] names)
	{
		string dir = TempDir();
		foreach (var name in names)
		{
			File.WriteAllBytes(Path.Combine(dir, name), new byte[] { 1, 2, 3, 4 });
		}
		FileManager.SetRootDirectories(dir);
		return dir;
	}

	public static Stand.SpriteRendererObject Renderer(Scene2D scene)
	{
		return (Stand.SpriteRendererObject)Stand.ObjectAt(pelvodex.swig.SpriteRenderer.getCPtr(scene.Renderer).Handle);
	}

	/// <summary>
	/// Runs a scenario of Program.Main in a child process and returns what it printed.
	/// </summary>
	public static string RunChild(string scenario)
	{
		var info = new ProcessStartInfo("mono", "\"" + typeof(Engine).Assembly.Location + "\" " + scenario)
		{
			UseShellExecute = false,
			RedirectStandardOutput = true,
			RedirectStandardError = true,
		};
		using (var process = Process.Start(info))
		{
			string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
			Assert.True(process.WaitForExit(60000));
			Assert.True(process.ExitCode == 0, output);
			return output;
		}
	}
}
