/*
 * Keeps two 256-entry key snapshots. Update runs once a frame: it copies the current snapshot to
 * the previous one, refills it from the native keyboard, then flags double presses. Keys read as
 * up when the window is inactive or no keyboard exists. GetState compares the two snapshots, and
 * double-press flags last one frame.
 */
using System;

namespace pelvodex
{
	public class Keyborad
	{
#region static
		private const double DoubleClickTime = 0.5;
		private static pelvodex.swig.Keyboard keyboard = null;
		private static bool[] previousKeyStates = new bool[256];
		private static bool[] currentKeyStates = new bool[256];
		private static bool[] keyDoubleClicked = new bool[256];
		/// <summary>
		/// Frames left in each key's double-press window; zero means no recent press.
		/// </summary>
		private static int[] beforeKeyClicked = new int[256];

		private readonly static KeyCode[] keyCodeValues = null;
		private readonly static pelvodex.swig.KeyCode[] swigKeyCodeValues = null;
		/// <summary>
		/// Builds parallel arrays of managed and native key codes, relying on both enums sharing
		/// numeric values.
		/// </summary>
		static Keyborad() {
			Array values = Enum.GetValues(typeof(KeyCode));
			keyCodeValues = new KeyCode[values.Length];
			swigKeyCodeValues = new pelvodex.swig.KeyCode[values.Length];
			for(int i = 0; i < values.Length; i++) {
				keyCodeValues[i] = (KeyCode)values.GetValue(i);
				swigKeyCodeValues[i] = (pelvodex.swig.KeyCode)values.GetValue(i);
			}
		}

		internal static void Initialize(pelvodex.swig.Core core) {
			keyboard = pelvodex.swig.Keyboard.Create(core);
		}

		internal static void FinalizeKeyboard()
		{
			if (keyboard != null)
			{
				keyboard.Destroy();
				keyboard = null;
			}
		}

		internal static void Update()
		{
			int fps = Core.TargetFPS;

			for (int i = 0; i < keyDoubleClicked.Length; i++) {
				keyDoubleClicked[i] = false;
			}
			for (int i = 0; i < beforeKeyClicked.Length; i++) {
				if (beforeKeyClicked[i] > 0) {
					beforeKeyClicked[i]--;
				}
			}

			// Copying before reading keeps last frame's snapshot, which GetState needs to tell a
			// push from a hold.
			currentKeyStates.CopyTo(previousKeyStates, 0);
			if (keyboard != null)
			{
				for (int i = 0; i < keyCodeValues.Length; i++) {
					currentKeyStates[(int)swigKeyCodeValues[i]] = keyboard.GetKeyData(swigKeyCodeValues[i]) && Core.IsWindowActive;
				}
			}
			else {
				for(int i = 0; i < keyCodeValues.Length; i++) {
					currentKeyStates[(int)swigKeyCodeValues[i]] = false;
				}
			}

			for (int i = 0; i < keyCodeValues.Length; i++) {
				if (GetState(keyCodeValues[i]) == KeyState.Push) {
					if (beforeKeyClicked[(int)keyCodeValues[i]] > 0) {
						keyDoubleClicked[(int)keyCodeValues[i]] = true;	
					}
					// At 60 FPS the window is 30 frames. Because counters drop before this check,
					// a second push up to 29 frames later counts as a double press.
					beforeKeyClicked[(int)keyCodeValues[i]] = (int)(DoubleClickTime * fps);
				}
			}
		}
#endregion

		/// <summary>
		/// Hold means down both frames, Push newly down, Pull newly up, Free up both.
		/// </summary>
		public static KeyState GetState(KeyCode keyCode)
		{
			if (previousKeyStates[(byte)keyCode] && currentKeyStates[(byte)keyCode])	 return KeyState.Hold;
			if (!previousKeyStates[(byte)keyCode] && currentKeyStates[(byte)keyCode]) return KeyState.Push;
			if (previousKeyStates[(byte)keyCode] && !currentKeyStates[(byte)keyCode]) return KeyState.Pull;
			if (!previousKeyStates[(byte)keyCode] && !currentKeyStates[(byte)keyCode])return KeyState.Free;

			throw new Exception();
		}

		public static bool DoubleClicked(KeyCode keyCode)
		{
			return keyDoubleClicked[(byte)keyCode];
		}
	}
}
