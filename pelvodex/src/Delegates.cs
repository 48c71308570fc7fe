using System;
using System.Runtime.InteropServices;

namespace pelvodex
{
	/// <summary>
	/// ムーバー。falseを返すとムーバーは終了します。
	/// </summary>
	public delegate bool Actor2DMoverCallback(Actor2D actor, int count, int max);

	public delegate void Actor2DCallback(Actor2D actor);

	// FontLoader・EffectLoaderがネイティブ側に渡すファイル読込関数
	internal delegate int LoadFontFunc([MarshalAs(UnmanagedType.LPWStr)]string filename, out IntPtr buffer, out int size, out IntPtr userData);
	internal delegate void ReleaseFontFunc(IntPtr buffer, int size, IntPtr userData);
	internal delegate int LoadEffectFunc([MarshalAs(UnmanagedType.LPWStr)]string filename, out IntPtr buffer, out int size, out IntPtr userData);
	internal delegate void ReleaseEffectFunc(IntPtr buffer, int size, IntPtr userData);
}
