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
			float startSlope = (float)Math.Tan((45.0 - a1) / 180.0 * Math.PI);
			float endSlope = (float)Math.Tan((45.0 - a2) / 180.0 * Math.PI);
			float cubic = endSlope - startSlope - (1.0f - startSlope) * 2.0f;
			float quadratic = (endSlope - startSlope - cubic * 3.0f) / 2.0f;

			return new float[] { cubic, quadratic, startSlope };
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

			float rate = (float)(count) / max;
			float lastRate = (float)(count - 1) / max;

			float rateSquared = rate * rate;
			float lastRateSquared = lastRate * lastRate;

			float rateCubed = rateSquared * rate;
			float lastRateCubed = lastRateSquared * lastRate;

			float eased = easing[0] * rateCubed + easing[1] * rateSquared + easing[2] * rate;
			float lastEased = easing[0] * lastRateCubed + easing[1] * lastRateSquared + easing[2] * lastRate;

			return (lastValue - value) / (1 - lastEased) * (eased - lastEased) + value;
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

			float rate = (float)(count) / max;
			float lastRate = (float)(count - 1) / max;

			float rateSquared = rate * rate;
			float lastRateSquared = lastRate * lastRate;

			float rateCubed = rateSquared * rate;
			float lastRateCubed = lastRateSquared * lastRate;

			float eased = easing[0] * rateCubed + easing[1] * rateSquared + easing[2] * rate;
			float lastEased = easing[0] * lastRateCubed + easing[1] * lastRateSquared + easing[2] * lastRate;

			Vector2D ret;
			ret.X = (lastValue.X - value.X) / (1 - lastEased) * (eased - lastEased) + value.X;
			ret.Y = (lastValue.Y - value.Y) / (1 - lastEased) * (eased - lastEased) + value.Y;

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
