using System;

namespace pelvodex
{
	public class Easing
	{
		/// <summary>
		/// 入力したパラメーターからイージング関数を取得する
		/// </summary>
		/// <param name="a1">始点の角度\nここに与えられた角度の接線から動き始めます</param>
		/// <param name="a2">終点の角度\nここに与えられた角度の接線に収束するように値が遷移します</param>
		/// <returns></returns>
		public static float[] GetEasingFunction(float a1, float a2)
		{
			float wa1 = (float)Math.Tan((45.0 - a1) / 180.0 * Math.PI);
			float wa2 = (float)Math.Tan((45.0 - a2) / 180.0 * Math.PI);
			float w1 = wa1;
			float w2 = wa2 - wa1 - (1.0f - w1) * 2.0f;
			float w0 = (wa2 - wa1 - w2 * 3.0f) / 2.0f;

			return new float[] { w2, w0, w1 };
		}

		/// <summary>
		/// 入力したパラメーターからイージング関数を取得する
		/// </summary>
		/// <param name="s">始点の方向</param>
		/// <param name="e">終点の方向</param>
		/// <returns></returns>
		public static float[] GetEasingFunction(EasingStart s, EasingEnd e)
		{
			return GetEasingFunction((float)s, (float)e);
		}

		/// <summary>
		/// イージングの次の値を取得する
		/// </summary>
		/// <param name="value">初期値</param>
		/// <param name="lastValue">最終値</param>
		/// <param name="count">現在の位置</param>
		/// <param name="max">最大値</param>
		/// <param name="easing">イージング関数</param>
		/// <returns></returns>
		public static float GetNextValue(float value, float lastValue, int count, int max, float[] easing)
		{
			if (count == max) return lastValue;

			float jc = (float)(count) / max;
			float jlc = (float)(count - 1) / max;

			float ajc = jc * jc;
			float ajlc = jlc * jlc;

			float ajjc = ajc * jc;
			float ajjlc = ajlc * jlc;

			float value2 = easing[0] * ajjc + easing[1] * ajc + easing[2] * jc;
			float last2 = easing[0] * ajjlc + easing[1] * ajlc + easing[2] * jlc;

			return (lastValue - value) / (1 - last2) * (value2 - last2) + value;
		}

		/// <summary>
		/// イージングの次の値を取得する
		/// </summary>
		/// <param name="value">初期値</param>
		/// <param name="lastValue">最終値</param>
		/// <param name="count">現在の位置</param>
		/// <param name="max">最大値</param>
		/// <param name="easing">イージング関数</param>
		/// <returns></returns>
		public static Vector2D GetNextValue(Vector2D value, Vector2D lastValue, int count, int max, float[] easing)
		{
			if (count == max) return lastValue;

			float jc = (float)(count) / max;
			float jlc = (float)(count - 1) / max;

			float ajc = jc * jc;
			float ajlc = jlc * jlc;

			float ajjc = ajc * jc;
			float ajjlc = ajlc * jlc;

			float value2 = easing[0] * ajjc + easing[1] * ajc + easing[2] * jc;
			float last2 = easing[0] * ajjlc + easing[1] * ajlc + easing[2] * jlc;

			Vector2D ret;
			ret.X = (lastValue.X - value.X) / (1 - last2) * (value2 - last2) + value.X;
			ret.Y = (lastValue.Y - value.Y) / (1 - last2) * (value2 - last2) + value.Y;

			return ret;
		}
	}

	/// <summary>
	/// イージング開始地点のパラメーター
	/// </summary>
	public enum EasingStart
	{
		/// <summary>
		/// 開始から変化する
		/// </summary>
		Soon = 90,
		/// <summary>
		/// 開始時に移動開始する
		/// </summary>
		Normal = 45,
		/// <summary>
		/// 停滞する感じ
		/// </summary>
		Late = 0,
	}

	/// <summary>
	/// イージング終了地点のパラメーター
	/// </summary>
	public enum EasingEnd
	{
		/// <summary>
		/// 少し最終値を超える
		/// </summary>
		Over = 90,
		/// <summary>
		/// ここでストップ
		/// </summary>
		Normal = 45,
		/// <summary>
		/// 終点まで向より
		/// </summary>
		Bound = 0,
	}
}
