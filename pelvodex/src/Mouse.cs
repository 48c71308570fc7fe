/*
 * Tracks the three mouse buttons, the cursor, the wheel and double clicks as static per-frame
 * state read from a native mouse object. Initialize creates that object, Update must run once per
 * frame to sample it, and FinalizeMouse destroys it. Each Update moves the current button array
 * into the previous one, so GetState derives Push, Hold, Pull or Free from two consecutive
 * samples. The double-click countdowns are measured in Update calls rather than in time.
 */
using System;

namespace pelvodex
{
	public class Mouse
	{
		/// <summary>
		/// Seconds; converted to a frame count with Core.TargetFPS, e.g. 0.25 × 60 gives 15.
		/// </summary>
		private const double DoubleClickTime = 0.25;

		/// <summary>
		/// Indexed 0 left, 1 wheel, 2 right.
		/// </summary>
		private static bool[] previousMouseStates = new bool[3];
		private static bool[] currentMouseStates = new bool[3];
		/// <summary>
		/// Frames remaining in which a new push counts as a double click.
		/// </summary>
		private static int beforeLeftClicked = 0;
		private static int beforeRightClicked = 0;
		private static pelvodex.swig.Mouse mouse = null;

		private static Point2D mousePosition;
		private static Point2D pushLeftPosition;

		#region 初期化・終了

		internal static void Initialize(pelvodex.swig.Core core)
		{
			mouse = pelvodex.swig.Mouse.Create(core);
			for (int i = 0; i < 3; i++)
			{
				previousMouseStates[i] = false;
				currentMouseStates[i] = false;
			}
		}

		internal static void FinalizeMouse()
		{
			if (mouse != null)
			{
				mouse.Destroy();
				mouse = null;
			}
		}
		#endregion

		#region 更新

		internal static void Update()
		{
			int fps = Core.TargetFPS;
			DoubleClickedLeft = false;
			DoubleClickedRight = false;

			// Countdowns drop before the new push is checked, so with 15 frames a second push on
			// any of the next 14 updates counts; below 4 fps the window truncates to 0 and no
			// double click is ever reported.
			if (beforeRightClicked > 0)
			{
				beforeRightClicked--;
			}
			if (beforeLeftClicked > 0)
			{
				beforeLeftClicked--;
			}

			if (mouse != null)
			{
				mousePosition.X = mouse.GetPositionX();
				mousePosition.Y = mouse.GetPositionY();
				WheelRotate = mouse.GetWheelRotate();

				// Copying before overwriting is what keeps a one-frame history; an inactive window
				// reads as released, so a held button turns to Pull on losing focus.
				currentMouseStates.CopyTo(previousMouseStates, 0);
				currentMouseStates[0] = IsPressed(mouse.GetStateL()) && Core.IsWindowActive;
				currentMouseStates[1] = IsPressed(mouse.GetStateW()) && Core.IsWindowActive;
				currentMouseStates[2] = IsPressed(mouse.GetStateR()) && Core.IsWindowActive;
			}

			if (LeftState == MouseState.Push)
			{
				if (beforeLeftClicked > 0)
				{
					DoubleClickedLeft = true;
				}
				beforeLeftClicked = (int)(DoubleClickTime * fps);
				pushLeftPosition.X = mousePosition.X;
				pushLeftPosition.Y = mousePosition.Y;
			}

			if (RightState == MouseState.Push)
			{
				if (beforeRightClicked > 0)
				{
					DoubleClickedRight = true;
				}
				beforeRightClicked = (int)(DoubleClickTime * fps);
			}
		}

		private static bool IsPressed(pelvodex.swig.eMouseState state)
		{
			return state == pelvodex.swig.eMouseState.MS_Hold || state == pelvodex.swig.eMouseState.MS_Push;
		}
		#endregion

		#region ボタンの状態

		private static MouseState GetState(int index)
		{
			bool before = previousMouseStates[index];
			bool now = currentMouseStates[index];
			if (before && now) return MouseState.Hold;
			if (!before && now) return MouseState.Push;
			if (before && !now) return MouseState.Pull;
			return MouseState.Free;
		}

		public static MouseState LeftState
		{
			get { return GetState(0); }
		}

		public static MouseState WheelState
		{
			get { return GetState(1); }
		}

		public static MouseState RightState
		{
			get { return GetState(2); }
		}
		#endregion

		private static float wheelRotate;
		public static float WheelRotate
		{
			get { return wheelRotate; }
			private set { wheelRotate = value; }
		}

		private static bool doubleClickedLeft;
		public static bool DoubleClickedLeft
		{
			get { return doubleClickedLeft; }
			private set { doubleClickedLeft = value; }
		}

		private static bool doubleClickedRight;
		public static bool DoubleClickedRight
		{
			get { return doubleClickedRight; }
			private set { doubleClickedRight = value; }
		}

		[Obsolete]
		public static bool ClickedLeft
		{
			get { return LeftState == MouseState.Hold || LeftState == MouseState.Push; }
		}

		[Obsolete]
		public static bool ClickedWheel
		{
			get { return WheelState == MouseState.Hold || WheelState == MouseState.Push; }
		}

		[Obsolete]
		public static bool ClickedRight
		{
			get { return RightState == MouseState.Hold || RightState == MouseState.Push; }
		}

		#region 座標

		public static Point2D Position
		{
			get { return mousePosition; }
			set
			{
				// Only moves the native cursor; the getter keeps returning the position read by
				// the last Update.
				if (mouse != null)
				{
					mouse.SetPosition(value.X, value.Y);
				}
			}
		}

		public static Point2D PushLeftPosition
		{
			get { return pushLeftPosition; }
		}
		#endregion
	}
}
