/*
 * Geometry tests for points, circles and rectangles, written as extension methods so either
 * operand can come first; the swapped overloads forward to the point-first versions. Distance
 * tests compare squared lengths with squared radii, so no square root is needed. Every comparison
 * is inclusive, so touching shapes count as hitting.
 */
namespace pelvodex
{
    public static class Collision
    {
        /// <summary>
        /// 指定した2点が交差しているかどうか
        /// ※精度は小数点以下で異なっても当たり判定になるので注意
        /// </summary>
        /// <param name="point1"></param>
        /// <param name="point2"></param>
        /// <returns></returns>
        public static bool IsHit(this Vector2D point1, Vector2D point2)
        {
            // Both coordinates are truncated toward zero before comparing, so (1.2, 3.9) hits
            // (1.8, 3.1). Because truncation goes toward zero, -0.5 and 0.5 both become 0 and also
            // match.
            return (int)point1.X == (int)point2.X && (int)point1.Y == (int)point2.Y;
        }

        /// <summary>
        /// 指定した点と円が交差しているかどうか
        /// </summary>
        /// <param name="point"></param>
        /// <param name="circle"></param>
        /// <returns></returns>
        public static bool IsHit(this Vector2D point, Circle circle)
        {
            // With center (0,0), radius 5 and point (3,4), this gives 25 <= 25, so a point exactly
            // on the rim is a hit.
            return (circle.Center - point).LengthSquared <= circle.Radius * circle.Radius;
        }

        public static bool IsHit(this Vector2D point, RectF rectangle)
        {
            return point.X >= rectangle.Left &&
                point.X <= rectangle.Right &&
                point.Y >= rectangle.Top &&
                point.Y <= rectangle.Bottom;
        }

        /// <summary>
        /// 指定した円と点が交差しているかどうか
        /// </summary>
        /// <param name="point"></param>
        /// <param name="circle"></param>
        /// <returns></returns>
        public static bool IsHit(this Circle circle, Vector2D point)
        {
            return IsHit(point, circle);
        }

        /// <summary>
        /// 指定した2つの円が交差しているかどうか
        /// </summary>
        /// <param name="circle1"></param>
        /// <param name="circle2"></param>
        /// <returns></returns>
        public static bool IsHit(this Circle circle1, Circle circle2)
        {
            var len_ = circle1.Radius + circle2.Radius;

            // Radii 2 and 3 with centers 5 apart give 25 <= 25, so circles that only touch still
            // count as hitting.
            return (circle1.Center - circle2.Center).LengthSquared <= len_ * len_;
        }

        /// <summary>
        /// 指定した2つの円が包含関係にあるかどうか
        /// </summary>
        /// <param name="circle1"></param>
        /// <param name="circle2"></param>
        /// <returns></returns>
        public static ContainingState GetContainingState(this Circle circle1, Circle circle2)
        {
            var len_ = circle1.Radius - circle2.Radius;

            // Squaring drops the sign of the radius difference, and len_ then picks the direction.
            // Radii 5 and 2 with centers 2 apart give 4 <= 9 and len_ 3, so the result is
            // Containing; swapping the circles gives len_ -3 and Contained. Equal circles at the
            // same center report Containing.
            if ((circle1.Center - circle2.Center).LengthSquared <= len_ * len_)
                return len_ >= 0 ? ContainingState.Containing : ContainingState.Contained;

            return ContainingState.NoContaining;
        }

        /// <summary>
        /// 指定した円が指定した矩形と包含関係にあるかどうか
        /// </summary>
        /// <param name="circle"></param>
        /// <param name="rect"></param>
        /// <returns></returns>
        public static bool IsContained(this Circle circle, RectF rect)
        {
            if (circle.Center.X + circle.Radius <= rect.X + rect.Width &&
                circle.Center.X - circle.Radius >= rect.X &&
                circle.Center.Y + circle.Radius <= rect.Y + rect.Height &&
                circle.Center.Y - circle.Radius >= rect.Y)
                return true;
            return false;
        }

        public static bool IsHit(this RectF rectangle, Vector2D point)
        {
            return IsHit(point, rectangle);
        }
    }
}
