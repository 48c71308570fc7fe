/*
 * Draws an actor as one textured rectangle using its source rectangle, flip flags and a uniform
 * tint.
 */
namespace pelvodex
{
	public class Actor2DSprite : Actor2D
	{
		#region テクスチャー

		private Texture texture = null;
		public Texture Texture
		{
			get { return texture; }
			set
			{
				// Setting a texture resets Src to the whole texture, so set a custom Src
				// afterwards; null leaves Src unchanged.
				texture = value;
				if (texture != null)
				{
					src = new RectF(0, 0, texture.Size.X, texture.Size.Y);
				}
			}
		}
		#endregion
		#region 矩形

		private RectF src = new RectF(0, 0, 100, 100);
		public RectF Src
		{
			get { return src; }
			set { src = value; }
		}
		#endregion

		private bool turnLR;
		public bool TurnLR
		{
			get { return turnLR; }
			set { turnLR = value; }
		}

		private bool turnUL;
		public bool TurnUL
		{
			get { return turnUL; }
			set { turnUL = value; }
		}

		protected override void DrawActor()
		{
			// One Color fills all four corners, giving a uniform tint.
			DrawRectPolygon(new Vector2D(),
							Texture,
							CenterOffset,
							CenterPosition,
							Angle,
							Scale,
							src,
							new Color[] { Color, Color, Color, Color },
							AlphaBlend,
							DrawingPriority,
							TurnLR,
							TurnUL);
		}
	}
}
