/*
 * Tests of keyboard, mouse and input-method state. Each step writes key, button or cursor values
 * into the Devices of pelvodexUnmanagedPINVOKE, runs one frame, and then reads the state. States
 * move through Free, Push, Hold and Pull across frames. The double-press checks depend on how many
 * frames pass between presses at the TargetFPS of 1000 that Engine sets.
 */
using pelvodex;
using Stand = pelvodex.swig.pelvodexUnmanagedPINVOKE;
using Xunit;

public class InputTests
{
	/// <summary>
	/// Each call samples exactly one state of key A by running one frame after setting it.
	/// </summary>
	static void Key(bool down)
	{
		Stand.Devices.Keys[(int)KeyCode.A] = down;
		Engine.Frames(1);
	}

	static void Button(bool down, int x = 0, int y = 0)
	{
		Stand.Devices.MouseX = x;
		Stand.Devices.MouseY = y;
		Stand.Devices.MouseButtons[0] = down;
		Engine.Frames(1);
	}

	[Fact]
	public void KeyboardReportsPushHoldPullFreeAndADoublePress()
	{
		Engine.Start();
		Key(false);
		Assert.Equal(KeyState.Free, Keyborad.GetState(KeyCode.A));
		Key(true);
		Assert.Equal(KeyState.Push, Keyborad.GetState(KeyCode.A));
		Assert.False(Keyborad.DoubleClicked(KeyCode.A));
		Key(true);
		Assert.Equal(KeyState.Hold, Keyborad.GetState(KeyCode.A));
		Key(false);
		Assert.Equal(KeyState.Pull, Keyborad.GetState(KeyCode.A));
		Assert.Equal(KeyState.Free, Keyborad.GetState(KeyCode.B));
		// A push one frame after a pull counts as a double press, and the hold frame after it does
		// not.
		Key(true);
		Assert.True(Keyborad.DoubleClicked(KeyCode.A));
		Key(true);
		Assert.False(Keyborad.DoubleClicked(KeyCode.A));

		Key(false);
		// Waiting TargetFPS / 2 frames (500 at 1000 fps) before the next push is expected to be
		// too long for a double press.
		Engine.Frames(Core.TargetFPS / 2);
		Key(true);
		Assert.False(Keyborad.DoubleClicked(KeyCode.A));
		Key(false);
	}

	[Fact]
	public void MouseReportsPushHoldPullFreeAndADoubleClick()
	{
		Engine.Start();
		Button(false);
		Assert.Equal(MouseState.Free, Mouse.LeftState);
		Button(true, 5, 6);
		Assert.Equal(MouseState.Push, Mouse.LeftState);
		// PushLeftPosition keeps the cursor position from the push, while Position follows the
		// cursor during the hold.
		Assert.Equal(new Point2D(5, 6), Mouse.PushLeftPosition);
		Button(true, 7, 8);
		Assert.Equal(MouseState.Hold, Mouse.LeftState);
		Assert.Equal(new Point2D(7, 8), Mouse.Position);
		Assert.Equal(new Point2D(5, 6), Mouse.PushLeftPosition);
		Button(false);
		Assert.Equal(MouseState.Pull, Mouse.LeftState);
		Assert.Equal(MouseState.Free, Mouse.RightState);
		Button(true);
		Assert.True(Mouse.DoubleClickedLeft);
		Button(false);
		// TargetFPS / 4 frames (250 at 1000 fps) between clicks are already enough to break the
		// double click.
		Engine.Frames(Core.TargetFPS / 4);
		Button(true);
		Assert.False(Mouse.DoubleClickedLeft);
		Button(false);
	}

	[Fact]
	public void AnInputMethodActorEditsAfterAPushInsideItsBoxAndStopsAfterOneOutside()
	{
		Engine.Start();
		var scene = new Scene2D();
		Core.AddScene(scene);
		var actor = new Actor2DInputMethod { Position = new Vector2D(10, 10), TextBoxSize = new Point2D(100, 20), Text = "ab" };
		scene.AddActor(actor);
		// The first live input-method object is taken as the one the actor drives.
		var ime = Stand.LiveObjects<Stand.InputMethodObject>()[0];
		Button(false);

		// Editing starts on a push, not on the release, and only for a push the box accepts; the
		// first position is expected to fall outside it.
		Button(true, 10, 20);
		Assert.False(actor.Editing);
		Button(false);
		Button(true, 50, 20);
		Assert.True(actor.Editing);
		Assert.True(InputMethod.Enable);
		Assert.Equal("ab", InputMethod.Text);

		// Text set on the input-method object reaches actor.Text after the next frame.
		ime.Text = "abc";
		Button(false);
		Assert.Equal("abc", actor.Text);

		ime.Composition = "x";
		ime.Attributes = new[] { pelvodex.swig.eImCursorAttribute.TargetConverted };
		Assert.True(InputMethod.IsComposing);
		Assert.Equal(new[] { InputMethodCursorAttribute.TargetConverted }, InputMethod.CompositionAttributes);
		ime.Composition = "";
		ime.Attributes = new pelvodex.swig.eImCursorAttribute[0];

		// A push far outside the box ends editing and disables the input method, so later
		// input-method text no longer reaches the actor.
		Button(true, 500, 20);
		Assert.False(actor.Editing);
		Assert.False(InputMethod.Enable);
		ime.Text = "changed";
		Button(false);
		Assert.Equal("abc", actor.Text);
		scene.BeVanished();
	}
}
