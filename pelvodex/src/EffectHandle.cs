namespace pelvodex
{
	/// <summary>
	/// 再生中のエフェクトを指すハンドル
	/// </summary>
	public class EffectHandle
	{
		internal EffectManager Manager { get; private set; }
		internal int Handle { get; private set; }

		internal EffectHandle(EffectManager manager, int handle)
		{
			Manager = manager;
			Handle = handle;
		}
	}
}
