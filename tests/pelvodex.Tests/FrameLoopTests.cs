/*
 * Tests of the frame loop and the display. Cases that end or replace the engine run in a child
 * process through Engine.RunChild and are checked against the text it prints. The resize case runs
 * in this process against the shared engine and the objects that pelvodexUnmanagedPINVOKE exposes.
 */
using System.Linq;
using pelvodex;
using Stand = pelvodex.swig.pelvodexUnmanagedPINVOKE;
using Xunit;

public class FrameLoopTests
{
	[Fact]
	public void ExitEndsDoEventAfterThatFrame()
	{
		string output = Engine.RunChild("exit");
		Assert.Contains("frames=3 updated=3 active=True initialized=True", output);
		Assert.Contains("default root serves pelvodex.dll: True", output);
	}

	[Fact]
	public void FinalizeCoreLeavesNoObjectAndASecondCallThrows()
	{
		string output = Engine.RunChild("finalize");
		Assert.Contains("live=0", output);
		Assert.Contains("second=threw", output);
	}

	[Fact]
	public void InitializeWithAWinFormsControl()
	{
		Assert.Contains("size=300x200 active=True initialized=True", Engine.RunChild("winforms"));
	}

	[Fact]
	public void ResizeReachesTheScenesAsDeviceLostAndReset()
	{
		Engine.Start();
		var scene2D = new Scene2D(true);
		var scene3D = new Scene3D();
		var others = Stand.LiveObjects<Stand.Scene3DObject>();
		Core.AddScene(scene2D);
		Core.AddScene(scene3D);
		Engine.Frames(1);
		var native3D = Stand.LiveObjects<Stand.Scene3DObject>().Except(others).Single();
		var effects = (Stand.EffectManagerObject)Stand.ObjectAt(pelvodex.swig.EffectManager.getCPtr(scene2D.EffectManager.Manager).Handle);

		// Resize takes effect on the next frame: DisplaySize stays 640 until then, and that frame
		// gives one device reset to both the effect manager and the 3D scene, which is not left
		// lost.
		Core.Resize(new Point2D(800, 600));
		Assert.Equal(640, Core.DisplaySize.X);
		Engine.Frames(1);

		Assert.Equal(800, Core.DisplaySize.X);
		Assert.Equal(600, Core.DisplaySize.Y);
		Assert.Equal(1, effects.DeviceResets);
		Assert.Equal(1, native3D.DeviceResets);
		Assert.False(native3D.DeviceLost);

		bool fullScreen = Core.IsFullScreenMode;
		// Changing the screen mode resets the device again at once, without waiting for a frame.
		Core.ChangeScreenMode();
		Assert.NotEqual(fullScreen, Core.IsFullScreenMode);
		Assert.Equal(2, effects.DeviceResets);
		scene2D.BeVanished();
		scene3D.BeVanished();
		// Restores the 640 by 480 display for the other tests that share this engine.
		Core.Resize(new Point2D(640, 480));
		Engine.Frames(3);
	}
}
