/*
 * Builds 2D shapes as arrays of Polygon2DParamater, reshapes them and hands them to a scene or
 * actor to draw. The Shape methods make rectangles, sectors and circles whose dst points sit
 * around the origin. Each chain method clones its input, changes dst, src, texture or repeat
 * settings on the clone and returns it, so calls can be strung together. Rotate, Extend and
 * ChangeSize work about the origin, so the pivot is chosen first with SetCenter or Offset. A Draw
 * method comes last: it sets priority and blend on a fresh clone and moves every point into place.
 */
using System;
using System.Linq;


namespace pelvodex
{
    /// <summary>
    /// 描画処理局
    /// </summary>
    public static class Drawing
	{
		#region repos
		/// <summary>
		/// Moves every dst point by position alone and draws the clone on the scene, so the stored
		/// shape keeps its origin-relative points and can be drawn again.
		/// </summary>
		public static void Draw(this Polygon2DParamater[] data , Scene2D scene , Vector2D position , int priority , AlphaBlend alphaBlend = AlphaBlend.Blend )
		{
			var cloned = data.Clone() as Polygon2DParamater[];
			for( var i = 0 ; i < cloned.Length ; i++ )
			{
				cloned[i].Priority = priority;
				cloned[i].AlphaBlend = alphaBlend;
				cloned[i].SetDst( cloned[i].GetDst().Select(p => p + position).ToArray() );
			}
			scene.DrawPolygons( cloned , cloned.Length );
		}
		/// <summary>
		/// Moves points by the actor's Position plus position. When priority is null, the actor's
		/// DrawingPriority is used.
		/// </summary>
		public static void Draw(this Polygon2DParamater[] data , Actor2D actor , Vector2D position , int? priority = null , AlphaBlend alphaBlend = AlphaBlend.Blend )
		{
			var cloned = data.Clone() as Polygon2DParamater[];
			for( var i = 0 ; i < cloned.Length ; i++ )
			{
				cloned[i].Priority = priority ?? actor.DrawingPriority;
				cloned[i].AlphaBlend = alphaBlend;
				cloned[i].SetDst( cloned[i].GetDst().Select(p => p + actor.Position + position).ToArray() );
			}
			actor.DrawPolygons( cloned , cloned.Length );
		}
		/// <summary>
		/// Same as the actor overload, but the actor's Position is not added, so position is the
		/// final placement.
		/// </summary>
		public static void DrawAbsolute(this Polygon2DParamater[] data , Actor2D actor , Vector2D position , int? priority = null , AlphaBlend alphaBlend = AlphaBlend.Blend )
		{
			var cloned = data.Clone() as Polygon2DParamater[];
			for( var i = 0 ; i < cloned.Length ; i++ )
			{
				cloned[i].Priority = priority ?? actor.DrawingPriority;
				cloned[i].AlphaBlend = alphaBlend;
				cloned[i].SetDst( cloned[i].GetDst().Select(p => p + position).ToArray() );
			}
			actor.DrawPolygons( cloned , cloned.Length );
		}
		#endregion
		#region statics
		/// <summary>
		/// With src null the area comes from GetArea, which gives a 100x100 area for a null
		/// texture. The same area serves as texture coordinates and, shifted by its MiddleMiddle
		/// point, as dst.
		/// </summary>
		public static Polygon2DParamater[] ShapeRectangle(Texture texture , RectF ? src = null , Color? color = null , bool isRepeating = false )
		{
			var array = new Polygon2DParamater[1];
			var area = src ?? GetArea(texture);
			var center = area.GetCenterPosition( CenterPosition.MiddleMiddle );

			array[0].SetDst( area.Vertexes.Select(p => p - center).ToArray() );
			array[0].SetSrc( area.Vertexes );
			array[0].SetColor( Enumerable.Repeat(color ?? Color.White , 4).ToArray() );
			// A null texture leaves IntPtr.Zero as the pointer.
			array[0].TexturePtr = texture != null ? texture.Pointer : IntPtr.Zero;
			array[0].IsRepeating = isRepeating ? 1 : 0;

			return array;
		}
		/// <summary>
		/// Sets no texture. The color array is passed straight to SetColor, one entry per corner.
		/// </summary>
		public static Polygon2DParamater[] ShapeRectangle(Vector2D size , Color[] color , CenterPosition centerPosition = CenterPosition.MiddleMiddle )
		{
			var array = new Polygon2DParamater[1];
			var area = new RectF( Vector2D.Zero , size );
			var center = area.GetCenterPosition(centerPosition);

			array[0].SetDst( area.Vertexes.Select(p => p - center).ToArray() );
			array[0].SetSrc( area.Vertexes );
			array[0].SetColor( color );

			return array;
		}
		public static Polygon2DParamater[] ShapeRectangle(Vector2D size , Color? color = null , CenterPosition centerPosition = CenterPosition.MiddleMiddle )
		{
			return ShapeRectangle(size , Enumerable.Repeat(color ?? Color.White , 4).ToArray() , centerPosition);
		}
		/// <summary>
		/// Splits the arc into vertexNum slices. For example, 0 to 360 with 8 gives a delta of 45
		/// degrees, and slice 2 spans 90 to 135. When vertexNum is zero the loop never runs and the
		/// array comes back empty.
		/// </summary>
		public static Polygon2DParamater[] ShapeSector(float radius , float startAngle , float endAngle , int vertexNum , Color outerColor , Color innerColor )
		{
			var array = new Polygon2DParamater[vertexNum];
			var delta = (endAngle - startAngle) / vertexNum;
			for( var i = 0 ; i < vertexNum ; i++ )
			{
				array[i].DstUL = Vector2D.FromDegree( startAngle + delta * i , radius );
				array[i].DstUR = Vector2D.FromDegree( startAngle + delta * (i + 1) , radius );
				// Both lower corners sit on the origin, so each quad collapses into a triangle
				// from the center to two rim points.
				array[i].DstLL = Vector2D.Zero;
				array[i].DstLR = Vector2D.Zero;
				// Src copies dst, so a later SetTexture or texture lookup reads the same
				// coordinates as the geometry.
				array[i].SetSrc( array[i].GetDst() );
				// Outer color goes on the rim corners and inner color on the center, which gives a
				// radial gradient.
				array[i].ColorUL = array[i].ColorUR = outerColor;
				array[i].ColorLL = array[i].ColorLR = innerColor;
			}
			return array;
		}
		public static Polygon2DParamater[] ShapeSector(float radius , float startAngle , float endAngle , int vertexNum , Color? color = null )
		{
			return ShapeSector( radius , startAngle , endAngle , vertexNum , color ?? Color.White , color ?? Color.White );
		}
		public static Polygon2DParamater[] ShapeCircle(float radius, int vertexNum, Color outerColor , Color innerColor )
		{
			return ShapeSector( radius , 0 , 360 , vertexNum , outerColor , innerColor );
		}
		public static Polygon2DParamater[] ShapeCircle(float radius, int vertexNum, Color? color = null )
		{
			return ShapeSector( radius , 0 , 360 , vertexNum , color );
		}
		#endregion
		#region chain methods
		/// <summary>
		/// Src becomes dst plus the texture's chosen center point. For a shape centered on the
		/// origin, the origin therefore samples that point of the texture, and the texture keeps
		/// its pixel scale.
		/// </summary>
		public static Polygon2DParamater[] SetTexture(this Polygon2DParamater[] data , Texture texture , CenterPosition centerPosition = CenterPosition.MiddleMiddle , bool isRepeating = false )
		{
			var cloned = data.Clone() as Polygon2DParamater[];
			var center = GetArea( texture ).GetCenterPosition( centerPosition );

			for( var i = 0 ; i < cloned.Length ; i++ )
			{
				cloned[i].TexturePtr = texture.Pointer;
				cloned[i].IsRepeating = isRepeating ? 1 : 0;
				cloned[i].SetSrc( cloned[i].GetDst().Select(x => x + center).ToArray() );
			}

			return cloned;
		}
		/// <summary>
		/// Every polygon gets src set to the whole texture area, so the full texture is stretched
		/// over each polygon, whatever its size.
		/// </summary>
		public static Polygon2DParamater[] SetTexture(this Polygon2DParamater[] data , Texture texture )
		{
			var cloned = data.Clone() as Polygon2DParamater[];

			for( var i = 0 ; i < cloned.Length ; i++ )
			{
				cloned[i].TexturePtr = texture.Pointer;
				cloned[i].IsRepeating = 0;
				cloned[i].SetSrc( GetArea(texture).Vertexes );
			}

			return cloned;
		}
		/// <summary>
		/// Subtracts the offset, so the point at centerOffset becomes the new origin.
		/// </summary>
		public static Polygon2DParamater[] Offset(this Polygon2DParamater[] data , Vector2D centerOffset )
		{
			var cloned = data.Clone() as Polygon2DParamater[];

			for( var i = 0 ; i < cloned.Length ; i++ )
			{
				cloned[i].SetDst( cloned[i].GetDst().Select(d => d - centerOffset).ToArray() );
			}

			return cloned;
		}
		public static Polygon2DParamater[] SetCenter(this Polygon2DParamater[] data , CenterPosition centerPosition )
		{
			var cloned = data.Clone() as Polygon2DParamater[];
			// The bound is read from data, which holds the same dst points as the clone. The
			// chosen point of that bound becomes the origin.
			var center = GetBound( data ).GetCenterPosition( centerPosition );

			for( var i = 0 ; i < cloned.Length ; i++ )
			{
				cloned[i].SetDst( cloned[i].GetDst().Select(d => d - center).ToArray() );
			}

			return cloned;
		}
		public static Polygon2DParamater[] SetCenter(this Polygon2DParamater[] data , CenterPosition centerPosition , Vector2D centerOffset )
		{
			var cloned = data.Clone() as Polygon2DParamater[];
			var center = GetBound( data ).GetCenterPosition( centerPosition );

			for( var i = 0 ; i < cloned.Length ; i++ )
			{
				cloned[i].SetDst( cloned[i].GetDst().Select(d => d - center - centerOffset).ToArray() );
			}

			return cloned;
		}
		/// <summary>
		/// Mirrors each X about the middle of the horizontal extent, so the bound stays in place.
		/// For example, with left -10 and right 30 the middle is 10, so x -10 becomes 30 and x 30
		/// becomes -10. An empty array throws from Min.
		/// </summary>
		public static Polygon2DParamater[] TurnLR(this Polygon2DParamater[] data)
		{
			var cloned = data.Clone() as Polygon2DParamater[];

			var left = cloned.Min(p => p.GetDst().Min(d => d.X));
			var right = cloned.Max(p => p.GetDst().Max(d => d.X));
			var middle = (left + right) / 2f;

			for( var i = 0 ; i < cloned.Length ; i++ )
			{
				cloned[i].SetDst( cloned[i].GetDst().Select(d => new Vector2D(middle + middle - d.X , d.Y)).ToArray() );
			}

			return cloned;
		}
		/// <summary>
		/// Same mirroring as TurnLR, applied to Y between the top and bottom extent.
		/// </summary>
		public static Polygon2DParamater[] TurnUL(this Polygon2DParamater[] data)
		{
			var cloned = data.Clone() as Polygon2DParamater[];

			var up = cloned.Min(p => p.GetDst().Min(d => d.Y));
			var down = cloned.Max(p => p.GetDst().Max(d => d.Y));
			var middle = (up + down) / 2f;

			for( var i = 0 ; i < cloned.Length ; i++ )
			{
				cloned[i].SetDst( cloned[i].GetDst().Select(d => new Vector2D(d.X , middle + middle - d.Y)).ToArray() );
			}

			return cloned;
		}
		/// <summary>
		/// Rotates each point about the origin, not about the shape's bound.
		/// </summary>
		public static Polygon2DParamater[] Rotate(this Polygon2DParamater[] data , float angle )
		{
			var cloned = data.Clone() as Polygon2DParamater[];

			for( var i = 0 ; i < cloned.Length ; i++ )
			{
				cloned[i].SetDst( cloned[i].GetDst().Select(p => p.GetRotatedVector(angle)).ToArray() );
			}

			return cloned;
		}
		/// <summary>
		/// Scales about the origin, so a shape not centered there also moves.
		/// </summary>
		public static Polygon2DParamater[] Extend(this Polygon2DParamater[] data , Vector2D scale )
		{
			var cloned = data.Clone() as Polygon2DParamater[];

			for( var i = 0 ; i < cloned.Length ; i++ )
			{
				cloned[i].SetDst( cloned[i].GetDst().Select(p => new Vector2D(p.X * scale.X , p.Y * scale.Y)).ToArray() );
			}

			return cloned;
		}
		public static Polygon2DParamater[] Extend(this Polygon2DParamater[] data , float scale )
		{
			return Extend( data , new Vector2D( scale ) );
		}
		/// <summary>
		/// Rescales by the ratio of the target size to the current bound size, still about the
		/// origin. For example, a bound of 50x20 resized to 100x40 maps (10,5) to (20,10).
		/// </summary>
		public static Polygon2DParamater[] ChangeSize(this Polygon2DParamater[] data , Vector2D size )
		{
			var cloned = data.Clone() as Polygon2DParamater[];
			var sourceSize = GetBound( cloned ).Size;

			for( var i = 0 ; i < cloned.Length ; i++ )
			{
				cloned[i].SetDst( cloned[i].GetDst().Select(p => new Vector2D(p.X / sourceSize.X * size.X , p.Y / sourceSize.Y * size.Y)).ToArray() );
			}

			return cloned;
		}
		#endregion
		#region modules
		/// <summary>
		/// Runs a custom step inside a chain. The function receives a clone rather than data
		/// itself.
		/// </summary>
		public static Polygon2DParamater[] Modify(this Polygon2DParamater[] data , Func<Polygon2DParamater[] , Polygon2DParamater[]> func )
		{
			var copied = data.Clone() as Polygon2DParamater[];
			return func(copied);
		}
		/// <summary>
		/// When pred is false the clone comes back unchanged.
		/// </summary>
		public static Polygon2DParamater[] Condition(this Polygon2DParamater[] data , Predicate<Polygon2DParamater[]> pred ,Func<Polygon2DParamater[] , Polygon2DParamater[]> func )
		{
			var copied = data.Clone() as Polygon2DParamater[];
			if( pred( copied ) )
			{
				return func( copied );
			}
			else return copied;
		}
		#endregion
		#region utility funcs
		/// <summary>
		/// Takes the extreme X and Y over all dst points of all polygons. An empty array throws
		/// from Min.
		/// </summary>
		public static RectF GetBound(Polygon2DParamater[] data)
		{
			var left =   data.Min(d => d.GetDst().Min(p => p.X));
			var right =  data.Max(d => d.GetDst().Max(p => p.X));
			var up =     data.Min(d => d.GetDst().Min(p => p.Y));
			var bottom = data.Max(d => d.GetDst().Max(p => p.Y));

			return new RectF( left , up , right - left , bottom - up );
		}
		#endregion
		#region misc
		public static RectF GetArea(Texture texture)
		{
			return new RectF(Vector2D.Zero , texture != null ? texture.Size.AsVector2D() : new Vector2D( 100 ) );
		}
		#endregion
	}
}
