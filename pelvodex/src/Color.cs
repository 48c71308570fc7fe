/*
 * Defines an RGBA colour as four floats in declared order, with opaque grey presets built by one
 * helper.
 */
using System.Runtime.InteropServices;

namespace pelvodex
{
	/// <summary>
	/// 色。各成分は0から1の範囲です。
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct Color
	{
		public float R;
		public float G;
		public float B;
		public float A;

		static Color Gray_(float value)
		{
			return new Color { R = value, G = value, B = value, A = 1 };
		}

		public static Color White { get { return Gray_(1); } }
		public static Color Black { get { return Gray_(0); } }
		/// <summary>
		/// 128/255 is about 0.502; LightGray's 211/255 is about 0.827.
		/// </summary>
		public static Color Gray { get { return Gray_(128 / 255f); } }
		public static Color LightGray { get { return Gray_(211 / 255f); } }
	}
}
