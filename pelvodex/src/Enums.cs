namespace pelvodex
{
	/// <summary>
	/// 描画の中心位置
	/// </summary>
	public enum CenterPosition
	{
		UpperLeft,
		MiddleMiddle,
	}

	/// <summary>
	/// 透明度の合成方式
	/// </summary>
	public enum AlphaBlend
	{
		Opacity,
		Blend,
	}

	/// <summary>
	/// マウスボタンの状態
	/// </summary>
	public enum MouseState
	{
		Free,
		Push,
		Hold,
		Pull,
	}

	/// <summary>
	/// キーの状態
	/// </summary>
	public enum KeyState
	{
		Free,
		Push,
		Hold,
		Pull,
	}

	/// <summary>
	/// 入力中の文字の属性。値はswig.eImCursorAttributeと同じです。
	/// </summary>
	public enum InputMethodCursorAttribute
	{
		Input,
		Converted,
		NotConverted,
		TargetConverted,
	}

	/// <summary>
	/// 円同士の包含関係
	/// </summary>
	public enum ContainingState
	{
		NoContaining,
		Containing,
		Contained,
	}

	/// <summary>
	/// アクターが消えた理由
	/// </summary>
	public enum Actor2DReasonForVanished
	{
		CallBeVanished,
	}
}
