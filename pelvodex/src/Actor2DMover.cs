/*
 * Builds Actor2DMoverCallback delegates that take an actor, a step count and a step total, update
 * the actor's position or alpha, and return true. The easing movers read the actor's current value
 * on each call and pass it to Easing.GetNextValue, which moves it by this step's share of the
 * remaining distance. Because of this, count is expected to rise by one from 1 up to max.
 */
using System;

namespace pelvodex
{
	/// <summary>
	/// デフォルトのムーバー
	/// </summary>
	/// <seealso cref="Actor2DMover"/>
	public class Actor2DMover
	{
		static Actor2DMoverCallback fo;
		
		/// <summary>
		/// 何もしないムーバー
		/// </summary>
		/// <returns>ムーバー</returns>
		public static Actor2DMoverCallback None()
		{
			return (actor,count,max) => { return true; };
		}

		/// <summary>
		/// ある座標に向かうムーバー
		/// </summary>
		/// <param name="target">目標地点</param>
		/// <param name="start">始点の方向</param>
		/// <param name="end">終点の方向</param>
		/// <returns>ムーバー</returns>
		public static Actor2DMoverCallback EasePositionTo(Vector2D target, EasingStart start, EasingEnd end)
		{
			// The coefficients are computed once here and captured, so every call reuses them.
			// With Normal and Normal the curve is 3r² − 2r³ for r = count/max.
			float[] easing = Easing.GetEasingFunction(start, end);
			// When count equals max, the position is set exactly to target, whatever the earlier
			// steps produced.
			Actor2DMoverCallback func = (actor, count, max) =>
			{
				// 場所への移動
				actor.Position = Easing.GetNextValue(actor.Position, target, count, max, easing);
			
				return true;
			};

			return func;
		}

		/// <summary>
		/// 加速度運動するムーバー
		/// </summary>
		/// <param name="first">初期地点</param>
		/// <param name="velocity">初速</param>
		/// <param name="accel">加速度</param>
		/// <returns>ムーバー</returns>
		[Obsolete]
		public static Actor2DMoverCallback MoveAccelerate(Vector2D first, Vector2D velocity, Vector2D accel)
		{
			return (a, c, t) => 
					{
						// Position is a closed form of c and is not accumulated: with velocity
						// (1,0), accel (0,1) and c = 2 it becomes first + (2,4).
						a.Position = first + velocity * c + accel * c * c;
						return true;
					};
		}

        /// <summary>
        /// 加速度運動するムーバー
        /// </summary>
        /// <param name="velocity">初速</param>
        /// <param name="accel">加速度</param>
        /// <returns>ムーバー</returns>
        public static Actor2DMoverCallback MoveAccelerate(Vector2D velocity, Vector2D accel)
        {
            Vector2D first = Vector2D.Zero;

            return (a, c, t) =>
                    {
                        // Each returned callback captures its own first. The call with c == 1
                        // records the actor's position before moving it, and if no call ever
                        // passes 1, first stays Zero.
                        if (c == 1)
                        {
                            first = a.Position;
                        }

                        a.Position = first + velocity * c + accel * c * c;
                        return true;
                    };
        }

        /// <summary>
        /// 透過度マスクを目標地点から到達するように動かす
        /// </summary>
        /// <param name="target">透過度</param>
        /// <param name="start">始点の方向</param>
        /// <param name="end">終点の方向</param>
        /// <returns>ムーバー</returns>
        public static Actor2DMoverCallback EaseAlphaTo(float target, EasingStart start, EasingEnd end)
        {
            float[] easing = Easing.GetEasingFunction(start, end);
            Actor2DMoverCallback func = (actor, count, max) =>
            {
                // 透過度の変化
                actor.Color.A = Easing.GetNextValue(actor.Color.A, target, count, max, easing);

                // The clamp keeps A within 0..1 even when the curve or the target would carry it
                // outside.
                actor.Color.A = Math.Max(actor.Color.A, 0);
                actor.Color.A = Math.Min(actor.Color.A, 1);

                return true;
            };

            return func;
        }   
	}
}
