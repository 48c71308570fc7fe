/*
 * Runs a 2D scene: it owns actors grouped into 256 priority lists, a sprite renderer and an
 * optional effect manager, and turns draw calls in world coordinates into renderer requests.
 * Actors added through AddActor wait in a queue and join their priority list at the next
 * InternalFrameBegin, which also moves actors whose enabled state changed and unlinks dead ones.
 * InternalStart must run before the frame methods, because it creates the sprite renderer they
 * use. The viewpoint fields form a camera that ChangeDrawValues uses to move and cull draw
 * positions.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace pelvodex
{
	/// <summary>
	/// シーン関係の初期化/終期化処理・挙動等を決定します。2D専用です。
	/// </summary>
	public class Scene2D : Scene
	{
		//描画優先度別の管理型
		private LinkedList<Actor2D>[] actors = null;

		//無効アクター
		private HashSet<Actor2D> disableActors = new HashSet<Actor2D>();

		//生成されたがまだ追加されていないアクター
		private Queue<Actor2D> newActors = new Queue<Actor2D>();

		//変化したアクター
		internal Queue<Actor2D> changedActors = new Queue<Actor2D>();

		//描画管理クラス
		private swig.SpriteRenderer spriteRenderer = null;

		//このシーンの最初の更新か否か
		private bool firstUpdate = true;

		/// <summary>
		/// Screen rectangle the scene draws into. It is also the scissor rectangle and the bounds
		/// used for culling in ChangeDrawValues.
		/// </summary>
		private RectI viewpointTarget;
		/// <summary>
		/// World point that appears at the middle of viewpointTarget.
		/// </summary>
		private Vector2D viewpointForcus;
		/// <summary>
		/// Zoom factor applied to world distances on the way to screen coordinates.
		/// </summary>
		private float viewpointMagnification;
		/// <summary>
		/// Half the width and height of viewpointTarget, kept in step by the ViewpointTarget
		/// setter. ChangeDrawValues adds it so the focus lands in the middle of the target.
		/// </summary>
		private Vector2D viewpointOffset;

		//全てのアクターを簡単に列挙できるIEnumerable系クラス
		public System.Collections.Generic.IEnumerable<Actor2D> AllActors
		{
			// Each call returns a new view over the live containers. It yields queued new actors
			// first, then priority lists 0 to 255, and leaves out disabled actors.
			get { return new Scene2D.ActorCollection(this); }
		}

		public RectI ViewpointTarget
		{
			get { return viewpointTarget; }
			set
			{
				// Setting the target recomputes the offset. Before InternalStart creates the
				// renderer only the fields change, and InternalStart applies the scissor later.
				viewpointTarget = value;
				viewpointOffset = new Vector2D(viewpointTarget.Width / 2f, viewpointTarget.Height / 2f);
				if (spriteRenderer != null)
				{
					spriteRenderer.SetScissorRect(ref viewpointTarget);
				}
			}
		}

		public Vector2D ViewpointForcus
		{
			get { return viewpointForcus; }
			set { viewpointForcus = value; }
		}

		public float ViewpointMagnification
		{
			get { return viewpointMagnification; }
			set { viewpointMagnification = value; }
		}


		/// <summary>
		/// Null unless the constructor flag was true and InternalStart has run. Destroy sets it
		/// back to null.
		/// </summary>
		public EffectManager EffectManager { get; private set; }

		private int nextEventID = 0;
		private List<int> eventRemoving = new List<int>();
		/// <summary>
		/// Read only in InternalStart, which decides there whether to create the effect manager.
		/// </summary>
		private bool createEffectManager = false;

		/// <summary>
		/// シーンのインスタンスを生成します。
		/// </summary>
		/// <param name="createEffectManager">エフェクト管理用クラスの生成を行うかのフラグです。</param>
		public Scene2D(bool createEffectManager = false)
		{
			// The list index is the actor's Priority, so a priority outside 0..255 fails when
			// InternalFrameBegin inserts the actor.
			actors = new LinkedList<Actor2D>[256];
			for (int i = 0; i < 256; ++i) { actors[i] = new LinkedList<Actor2D>(); }

			// Assigned through the property so viewpointOffset gets computed. With a 640x480
			// display the focus and the offset are both (320,240), so world and screen coordinates
			// match at magnification 1. With an odd width such as 641, the integer-divided focus
			// (320) and the offset (320.5) differ by half a pixel.
			ViewpointTarget = new RectI(0, 0, Core.DisplaySize.X, Core.DisplaySize.Y);
			viewpointForcus = new Vector2D(Core.DisplaySize.X / 2, Core.DisplaySize.Y / 2);
			viewpointMagnification = 1f;

			this.createEffectManager = createEffectManager;
		}


		// 派生クラスでオーバーライドして使う

		/// <summary>
		/// シーンが生成された際に呼ばれます。派生クラスでオーバーライドしてください。
		/// </summary>
		public virtual void OnStart() { }

		/// <summary>
		/// 最初の更新時に呼ばれます。派生クラスでオーバーライドしてください。
		/// </summary>
		public virtual void OnFirstUpdate() { }

		/// <summary>
		/// 描画処理時に呼ばれます。派生クラスでオーバーライドしてください。
		/// </summary>
		public virtual void OnDraw() { }


		// 外部クラスから使う

		/// <summary>
		/// シーンにアクターを追加します。<br/>
		/// 既にシーンに所属している場合と、既に破棄されたシーンに追加しようとした場合に例外を起こします。
		/// </summary>
		/// <param name="actor">追加するアクターです。</param>
		public void AddActor(Actor2D actor)
		{
			// The actor's start logic runs at once, but an enabled actor is only queued. It joins
			// a priority list, and so gets updated and drawn, at the next InternalFrameBegin. A
			// disabled actor goes straight into the disabled set.
			if (!IsAlive) { throw new Exception("既に削除されたシーンにアクターを追加しようとしました。"); }
			if (actor.Scene != null) { throw new Exception("既にシーンに所属しています。"); }
			actor.Scene = this;
			actor.InternalStart();
			if (actor.Enable) { newActors.Enqueue(actor); }
			else { disableActors.Add(actor); }
		}

		/// <summary>
		/// シーンを破棄します。破棄したシーンは使用しないようにしてください。
		/// </summary>
		public override void BeVanished()
		{
			// Repeated calls do nothing. IsAlive is cleared before the actor callbacks, so
			// AddActor rejects actors added from within them.
			if (!IsAlive) { return; }

			IsAlive = false;

			for (int i = 0; i < 256; ++i)
			{
				// Vanishes actors in every container, including disabled and still-queued ones.
				// Unlike Release, it leaves the priority lists filled and also calls OnVanish
				// before OnDestruct.
				foreach (Actor2D actor in actors[i])
				{
					actor.BeVanished();
				}
			}

			foreach (Actor2D disableActor in disableActors)
			{
				disableActor.BeVanished();
			}

			while (newActors.Count > 0) { newActors.Dequeue().BeVanished(); }

			OnVanish();
			OnDestruct();
		}


		public override void Release()
		{
			if (!IsAlive) { return; }

			IsAlive = false;

			// Releases the actors and clears each priority list. Only OnDestruct is called
			// afterwards, not OnVanish.
			for (int i = 0; i < 256; ++i)
			{
				foreach (Actor2D actor in actors[i])
				{
					actor.Release();
				}
				actors[i].Clear();
			}

			foreach (Actor2D disableActor in disableActors)
			{
				disableActor.Release();
			}

			while (newActors.Count > 0) { newActors.Dequeue().Release(); }

			OnDestruct();
		}


		// シーンの中でのみ使う

		/// <summary>
		/// 矩形を描画キューに送ります。
		/// </summary>
		/// <param name="position">表示位置。</param>
		/// <param name="centerOffset">中心位置からのオフセット。</param>
		/// <param name="centerPosition">中心位置。</param>
		/// <param name="angle">角度（radian）。</param>
		/// <param name="scale">拡大率。</param>
		/// <param name="src">矩形範囲。</param>
		/// <param name="texture">テクスチャ。</param>
		/// <param name="colors">頂点カラー。左上、右上、右下、左下の順に指定します。</param>
		/// <param name="alphaBlend">透明度の合成方式。</param>
		/// <param name="drawingPriority">描画優先度。</param>
		public void DrawRectangle(
			Vector2D position,
			Vector2D centerOffset,
			CenterPosition centerPosition,
			float angle,
			Vector2D scale,
			RectF src,
			Texture texture,
			Color[] colors,
			AlphaBlend alphaBlend,
			int drawingPriority)
		{
			// Returns early outside the drawing phase or while the scene is hidden. actualSize is
			// the scaled source size and is used only for culling.
			if (!SceneManager.Drawing) { return; }
			if (!IsShown) { return; }

			Vector2D actualSize = new Vector2D(src.Width * scale.X, src.Height * scale.Y);

			// ChangeDrawValues rewrites position into screen coordinates in place. It returns
			// false when the rectangle cannot overlap the target, and then nothing is queued.
			if (!ChangeDrawValues(ref position, ref drawingPriority, actualSize))
			{
				return;
			}

			// colors needs at least four entries, read upper-left, upper-right, lower-right,
			// lower-left. DrawPolygon and DrawRectPolygon read them upper-left, upper-right,
			// lower-left, lower-right instead.
			SpriteRendererRectangleParamater sr = new SpriteRendererRectangleParamater
			{
				Position = position,
				CenterOffset = centerOffset,
				CenterPosition = centerPosition,
				Scale = scale,
				Src = src,
				AlphaBlend = alphaBlend,
				Priority = drawingPriority,
				Angle = angle,
				ColorUL = colors[0], //uper left
				ColorUR = colors[1], //upper right
				ColorLR = colors[2], //lower right
				ColorLL = colors[3], //lower left
			};
			if (texture != null) { sr.TexturePtr = texture.Pointer; }
			else { sr.TexturePtr = IntPtr.Zero; }

			Renderer.RequestRectangle(ref sr);
		}


		/// <summary>
		/// 矩形を描画キューに送ります。
		/// </summary>
		/// <param name="position">表示位置。</param>
		/// <param name="centerOffset">中心位置からのオフセット。</param>
		/// <param name="centerPosition">中心位置。</param>
		/// <param name="angle">角度（radian）。</param>
		/// <param name="scale">拡大率。</param>
		/// <param name="src">矩形範囲。</param>
		/// <param name="texture">テクスチャ。</param>
		/// <param name="color">四つの頂点に乗算するカラー。</param>
		/// <param name="alphaBlend">透明度の合成方式。</param>
		/// <param name="drawingPriority">描画優先度。</param>
		public void DrawRectangle(
			Vector2D position,
			Vector2D centerOffset,
			CenterPosition centerPosition,
			float angle,
			Vector2D scale,
			RectF src,
			Texture texture,
			Color color,
			AlphaBlend alphaBlend,
			int drawingPriority)
		{
			if (!SceneManager.Drawing) { return; }
			if (!IsShown) { return; }

			Vector2D actualSize = new Vector2D(src.Width * scale.X, src.Height * scale.Y);

			if (!ChangeDrawValues(ref position, ref drawingPriority, actualSize))
			{
				return;
			}

			// The single color is multiplied into all four vertices.
			SpriteRendererRectangleParamaterEx1 sr = new SpriteRendererRectangleParamaterEx1
			{
				Position = position,
				CenterOffset = centerOffset,
				CenterPosition = centerPosition,
				Scale = scale,
				Src = src,
				AlphaBlend = alphaBlend,
				Priority = drawingPriority,
				Angle = angle,
				RectangleColor = color
			};
			if (texture != null) { sr.TexturePtr = texture.Pointer; }
			else { sr.TexturePtr = IntPtr.Zero; }

			Renderer.RequestRectangle(ref sr);
		}


		public void DrawRectangle(
			Vector2D position,
			Texture texture,
			int drawingPriority,
			Vector2D? centerOffset = null,
			CenterPosition centerPosition = CenterPosition.MiddleMiddle,
			float angle = 0,
			Vector2D? scale = null,
			RectF? src = null,
			Color[] colors = null,
			AlphaBlend alphaBlend = AlphaBlend.Opacity
		)
		{
			// src defaults to the whole texture, so texture may be null only when src is given.
			// colors default to four whites and blending defaults to Opacity.
			DrawRectangle(
				position,
				centerOffset ?? Vector2D.Zero,
				centerPosition,
				angle,
				scale ?? new Vector2D(1f),
				src ?? new RectF(Vector2D.Zero, texture.Size.AsVector2D()),
				texture,
				colors ?? Enumerable.Repeat(Color.White, 4).ToArray(),
				alphaBlend,
				drawingPriority
			);
		}

		public void DrawRectPolygon(
			Vector2D position,
			Texture texture,
			int drawingPriority,
			Vector2D? centerOffset = null,
			CenterPosition centerPosition = CenterPosition.MiddleMiddle,
			float angle = 0,
			Vector2D? scale = null,
			RectF? src = null,
			Color[] colors = null,
			AlphaBlend alphaBlend = AlphaBlend.Blend,
			bool turnLR = false,
			bool turnUL = false)
		{
			// The corners are computed here and sent as a polygon. position is used as given,
			// without ChangeDrawValues, so no viewpoint transform or culling applies. The texture
			// is always set to repeat.
			if (!SceneManager.Drawing) { return; }
			if (!IsShown) { return; }

			Polygon2DParamater p = new Polygon2DParamater();

			centerOffset = centerOffset ?? Vector2D.Zero;

			scale = scale ?? new Vector2D(1f);

			// As in the shorter DrawRectangle, texture may be null only if src is given.
			RectF source = src ?? new RectF(Vector2D.Zero, texture.Size.AsVector2D());
			// Pivot measured from the source rectangle's own corner: the point chosen by
			// centerPosition relative to source.Position, shifted by centerOffset.
			Vector2D center = source.GetCenterPosition(centerPosition) - source.Position + centerOffset.Value;

			colors = colors ?? Enumerable.Repeat(Color.White, 4).ToArray();
			// Colors are read upper-left, upper-right, lower-left, lower-right, matching the order
			// of the corners below.
			p.ColorUL = colors[0];
			p.ColorUR = colors[1];
			p.ColorLL = colors[2];
			p.ColorLR = colors[3];

			p.TexturePtr = texture != null ? texture.Pointer : IntPtr.Zero;

			p.Priority = drawingPriority;

			p.IsRepeating = 1;
			p.AlphaBlend = alphaBlend;

			// Corner offsets in upper-left, upper-right, lower-left, lower-right order.
			var corners = new Vector2D[] { Vector2D.Zero, new Vector2D(source.Width, 0f), new Vector2D(0f, source.Height), source.Size };

			var srcv = corners.Select(x => source.Position + x).ToArray();
			// Each corner is shifted so the pivot sits at the origin, scaled, rotated by angle,
			// then moved to position. Example: a 64x32 source with pivot (32,16), scale 2, angle 0
			// and position (100,100). The upper-right corner (64,0) becomes (32,-16), then
			// (64,-32), then (164,68).
			var dstv = corners.Select(x => x - center).Select(x => new Vector2D(x.X * scale.Value.X, x.Y * scale.Value.Y)).Select(x => x.GetRotatedVector(angle) + position).ToArray();

			p.DstUL = dstv[0];
			p.DstUR = dstv[1];
			p.DstLL = dstv[2];
			p.DstLR = dstv[3];
			p.SrcUL = srcv[0];
			p.SrcUR = srcv[1];
			p.SrcLL = srcv[2];
			p.SrcLR = srcv[3];

			// turnLR swaps the left and right destination corners, mirroring the image
			// horizontally. turnUL swaps the upper and lower source corners, flipping the sampled
			// texture vertically.
			if (turnLR)
			{
				Helper.Swap(ref p.DstUL, ref p.DstUR);
				Helper.Swap(ref p.DstLL, ref p.DstLR);
			}

			if (turnUL)
			{
				Helper.Swap(ref p.SrcUL, ref p.SrcLL);
				Helper.Swap(ref p.SrcLR, ref p.SrcUR);
			}

			Renderer.RequestPolygon(ref p);
		}

		/// <summary>
		/// 文章を描画キューに送ります。<br/>
		/// 描画には別途フォントが必要です。
		/// </summary>
		/// <param name="position">表示位置。</param>
		/// <param name="centerOffset">中心位置からのオフセット。</param>
		/// <param name="centerPosition">中心位置。</param>
		/// <param name="text">描画するテキスト。</param>
		/// <param name="fontSize">フォントのサイズ。</param>
		/// <param name="color">四つの頂点に乗算するカラー。</param>
		/// <param name="font">フォント。</param>
		/// <param name="drawingPriority">描画優先度。</param>
		public void DrawText(
			Vector2D position,
			Vector2D centerOffset,
			CenterPosition centerPosition,
			string text,
			int fontSize,
			Color color,
			Font font,
			int drawingPriority)
		{
			// The size is a rough box of two font sizes per character, used only for culling. For
			// example, "Hello" at size 16 gives 160x32. font must not be null because GetFont is
			// called on it.
			if (!SceneManager.Drawing) { return; }
			if (!IsShown) { return; }

			Vector2D actualSize = new Vector2D(fontSize * 2 * text.Length, fontSize * 2);

			if (!ChangeDrawValues(ref position, ref drawingPriority, actualSize))
			{
				return;
			}

			SpriteRendererTextParamater sr = new SpriteRendererTextParamater
			{
				Position = position,
				CenterOffset = centerOffset,
				CenterPosition = centerPosition,
				FontSize = fontSize,
				TextColor = color,
				Priority = drawingPriority,
			};

			Renderer.RequestText(text, ref sr, font.GetFont());
		}

		public void DrawText(Vector2D position, string text, Font font, CenterPosition centerPosition, int drawingPriority, Vector2D? centerOffset = null, int? fontSize = null, Color? color = null)
		{
			// Font size defaults to the font's own size, and color defaults to white.
			DrawText(position, centerOffset ?? Vector2D.Zero, centerPosition, text, fontSize ?? font.FontSize, color ?? Color.White, font, drawingPriority);
		}

		/// <summary>
		/// 線を描画キューに送ります。
		/// </summary>
		/// <param name="startPos">始点。</param>
		/// <param name="endPos">終点。</param>
		/// <param name="startColor">始端のカラー。</param>
		/// <param name="endColor">終端のカラー。</param>
		/// <param name="size">幅。</param>
		/// <param name="alphaBlend">透明度の合成方式。</param>
		/// <param name="drawingPriority">描画優先度。</param>
		public void DrawLine(
			Vector2D startPos,
			Vector2D endPos,
			Color startColor,
			Color endColor,
			float size,
			AlphaBlend alphaBlend,
			int drawingPriority)
		{
			if (!SceneManager.Drawing) { return; }
			if (!IsShown) { return; }

			// The extent is the absolute span between the ends. Both ends are converted separately
			// with the same extent, and if either call returns false the line is not queued.
			Vector2D size2D = new Vector2D();
			size2D.X = Math.Abs(endPos.X - startPos.X);
			size2D.Y = Math.Abs(endPos.Y - startPos.Y);
			if (!ChangeDrawValues(ref startPos, ref drawingPriority, size2D))
			{
				return;
			}
			if (!ChangeDrawValues(ref endPos, ref drawingPriority, size2D))
			{
				return;
			}

			SpriteRendererLineParamater sr = new SpriteRendererLineParamater()
			{
				StartPosition = startPos,
				EndPosition = endPos,
				StartColor = startColor,
				EndColor = endColor,
				Size = size,
				AlphaBlend = alphaBlend,
				Priority = drawingPriority,
			};

			Renderer.RequestLine(ref sr);
		}

		/// <summary>
		/// 多角形を描画キューに送ります。
		/// </summary>
		/// <param name="dst">描画先の頂点の位置。</param>
		/// <param name="src">テクスチャの頂点に対応する位置。</param>
		/// <param name="texture">テクスチャ。</param>
		/// <param name="colors">四つの頂点に乗算するカラー。左上、右上、左下、右下の順に指定します。</param>
		/// <param name="alphaBlend">透明度の合成方式。</param>
		/// <param name="isRepeating">テクスチャを繰り返す指定か否か。</param>
		/// <param name="drawingPriority">描画優先度。</param>
		public void DrawPolygon(
			Vector2D[] dst,
			Vector2D[] src,
			Texture texture,
			Color[] colors,
			AlphaBlend alphaBlend,
			bool isRepeating,
			int drawingPriority)
		{
			// dst, src and colors each need at least four entries in upper-left, upper-right,
			// lower-left, lower-right order. dst is used as screen coordinates without viewpoint
			// transform or culling.
			if (!SceneManager.Drawing) { return; }
			if (!IsShown) { return; }

			Polygon2DParamater polygon = new Polygon2DParamater();

			polygon.DstUL = dst[0];
			polygon.DstUR = dst[1];
			polygon.DstLL = dst[2];
			polygon.DstLR = dst[3];
			polygon.SrcUL = src[0];
			polygon.SrcUR = src[1];
			polygon.SrcLL = src[2];
			polygon.SrcLR = src[3];
			if (texture != null) { polygon.TexturePtr = texture.Pointer; }
			else { polygon.TexturePtr = IntPtr.Zero; }
			polygon.ColorUL = colors[0];
			polygon.ColorUR = colors[1];
			polygon.ColorLL = colors[2];
			polygon.ColorLR = colors[3];
			polygon.AlphaBlend = alphaBlend;
			polygon.Priority = drawingPriority;
			if (isRepeating) { polygon.IsRepeating = 1; }
			else { polygon.IsRepeating = 0; }

			Renderer.RequestPolygon(ref polygon);
		}

		/// <summary>
		/// 多角形を描画キューに送ります。
		/// </summary>
		/// <param name="polygons">多角形のパラメータ。描画したい多角形の数以上の要素数の配列を渡します。</param>
		/// <param name="count">多角形の個数。１以上を指定します。</param>
		public void DrawPolygons(Polygon2DParamater[] polygons, int count)
		{
			if (!SceneManager.Drawing) { return; }
			if (!IsShown) { return; }

			// count must not exceed the array length, otherwise the renderer would read past it.
			if (polygons.Length < count)
			{
				throw new Exception();
			}

			Renderer.RequestPolygons(polygons, count);
		}

		/// <summary>
		/// 円形を描画キューに送ります。
		/// </summary>
		/// <param name="circle">円形のパラメータ。</param>
		/// <param name="texture">テクスチャ。</param>
		/// <param name="vertexNum">この数値にした角形に近似し、ポリゴンを送信して描画を行う。</param>
		/// <param name="centerOffset">中心位置からのオフセット。</param>
		/// <param name="centerPosition">中心位置。</param>
		/// <param name="angle">角度（radian）。</param>
		/// <param name="scale">拡大率。</param>
		/// <param name="color">四つの頂点に乗算するカラー。</param>
		/// <param name="alphaBlend">透明度の合成方式。</param>
		/// <param name="drawingPriority">描画優先度。</param>
		/// <param name="isRepeating">テクスチャを繰り返す指定か否か。</param>
		public void DrawCircle(
			Circle circle,
			Texture texture,
			int vertexNum,
			int drawingPriority,
			Vector2D? centerOffset = null,
			CenterPosition centerPosition = CenterPosition.MiddleMiddle,
			float angle = 0,
			Vector2D? scale = null,
			Color? color = null,
			AlphaBlend alphaBlend = AlphaBlend.Blend,
			bool isRepeating = true)
		{

			// Builds one polygon per segment: the two upper corners lie on the rim and both lower
			// corners sit at the centre, so each quad collapses to a triangle. A vertexNum of 0
			// produces an empty array.
			Polygon2DParamater[] polygons = new Polygon2DParamater[vertexNum];
			for (int i = 0; i < vertexNum; ++i)
			{
				// Segment angles use integer division. With vertexNum 7 the boundaries fall at 0,
				// 51, 102, 154, 205, 257, 308 and 360 degrees, so segments differ by up to one
				// degree.
				Vector2D startPos = Vector2D.FromDegree(i * 360 / vertexNum, circle.Radius);
				Vector2D endPos = Vector2D.FromDegree((i + 1) * 360 / vertexNum, circle.Radius);

				Vector2D center = circle.Center;

				// Pivot in texture space: the point for centerPosition in a rectangle covering the
				// whole texture (zero-sized when texture is null), plus centerOffset.
				Vector2D textureCenter = new RectF(Vector2D.Zero, texture != null ? texture.Size.AsVector2D() : Vector2D.Zero).GetCenterPosition(centerPosition) + (centerOffset ?? Vector2D.Zero);
				polygons[i] = new Polygon2DParamater();
				polygons[i].DstUL = center + startPos;
				polygons[i].DstUR = center + endPos;
				polygons[i].DstLL = center;
				polygons[i].DstLR = center;

				// Texture coordinates use the rim offsets rotated by -angle and divided by scale.
				// So angle turns the sampled image rather than the outline, and a larger scale
				// samples a smaller area, enlarging the texture.
				Vector2D startVec = startPos.GetRotatedVector(-angle);
				Vector2D endVec = endPos.GetRotatedVector(-angle);
				Vector2D scaleV = scale ?? new Vector2D(1f);

				polygons[i].SrcUL = textureCenter + new Vector2D(startVec.X / scaleV.X, startVec.Y / scaleV.Y);
				polygons[i].SrcUR = textureCenter + new Vector2D(endVec.X / scaleV.X, endVec.Y / scaleV.Y);
				polygons[i].SrcLL = textureCenter;
				polygons[i].SrcLR = textureCenter;

				polygons[i].ColorUL = polygons[i].ColorUR = polygons[i].ColorLL = polygons[i].ColorLR = color ?? Color.White;

				polygons[i].AlphaBlend = alphaBlend;
				polygons[i].IsRepeating = isRepeating ? 1 : 0;
				polygons[i].TexturePtr = texture != null ? texture.Pointer : IntPtr.Zero;
				polygons[i].Priority = drawingPriority;
			}

			// The drawing-phase and visibility checks happen inside DrawPolygons, after the
			// polygons are built.
			DrawPolygons(polygons, polygons.Length);
		}

		/// <summary>
		/// 深度バッファを有効にするか否か。
		/// </summary>
		public bool DepthBufferTest
		{
			// These depth accessors work only after InternalStart has created the sprite renderer;
			// before that, every getter and setter throws.
			get
			{
				if (spriteRenderer != null)
				{
					return spriteRenderer.GetDepthTest();
				}
				else
				{
					throw new Exception("AddSceneされた後のみ利用可能です。");
				}
			}
			set
			{
				if (spriteRenderer != null)
				{
					spriteRenderer.SetDepthTest(value);
				}
				else
				{
					throw new Exception("AddSceneされた後のみ利用可能です。");
				}
			}
		}

		/// <summary>
		/// 深度バッファの書き込みを有効にするか否か。
		/// </summary>
		public bool DepthBufferWrite
		{
			get
			{
				if (spriteRenderer != null)
				{
					return spriteRenderer.GetDepthWrite();
				}
				else
				{
					throw new Exception("AddSceneされた後のみ利用可能です。");
				}
			}
			set
			{
				if (spriteRenderer != null)
				{
					spriteRenderer.SetDepthWrite(value);
				}
				else
				{
					throw new Exception("AddSceneされた後のみ利用可能です。");
				}
			}
		}


		/// <summary>
		/// 深度値
		/// </summary>
		public float Depth
		{
			get
			{
				if (spriteRenderer != null)
				{
					return spriteRenderer.GetDepth();
				}
				else
				{
					throw new Exception("AddSceneされた後のみ利用可能です。");
				}
			}
			set
			{
				if (spriteRenderer != null)
				{
					spriteRenderer.SetDepth(value);
				}
				else
				{
					throw new Exception("AddSceneされた後のみ利用可能です。");
				}
			}
		}

		//描画範囲内ならば描画要求を許可する。
		protected internal virtual bool ChangeDrawValues(ref Vector2D position, ref int DrawingPriority, Vector2D size)
		{
			// Maps a world position to the screen: subtract the focus, multiply by the
			// magnification, then add half the target size. Example: target 640x480, focus
			// (320,240), magnification 2, position (400,240). The difference (80,0) becomes
			// (160,0), then (480,240).
			float centerX = position.X - viewpointForcus.X;
			float centerY = position.Y - viewpointForcus.Y;

			float screenX = centerX * viewpointMagnification + viewpointOffset.X;
			float screenY = centerY * viewpointMagnification + viewpointOffset.Y;

			float screenWidth = size.X * viewpointMagnification;
			float screenHeight = size.Y * viewpointMagnification;

			// Each test allows the full scaled size on both sides of the position. With size 100
			// at magnification 2, a point is kept while its screen x lies between -200 and the
			// target width plus 200.
			if (screenX + screenWidth < 0) { return false; }
			else if (screenY + screenHeight < 0) { return false; }
			else if (screenX - screenWidth > viewpointTarget.Width) { return false; }
			else if (screenY - screenHeight > viewpointTarget.Height) { return false; }
			else
			{
				// position is rewritten only when the draw is kept. The priority is left unchanged
				// here but is passed by reference so an override can alter it.
				position.X = screenX;
				position.Y = screenY;
				return true;
			}
		}

		/// <summary>
		/// アクターを簡単に列挙するクラス。
		/// </summary>
		public class ActorCollection : IEnumerable<Actor2D>
		{

			private Scene2D scene = null;
			internal ActorCollection(Scene2D s) { scene = s; }

			public IEnumerator<Actor2D> GetEnumerator()
			{
				return new Enumerator(scene);
			}
			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			public class Enumerator : IEnumerator<Actor2D>
			{

				private Scene2D scene = null;

				private Queue<Actor2D>.Enumerator enumeratorNew;
				private LinkedList<Actor2D>.Enumerator enumerator;

				private bool enumeratorNewNow = false;
				private int priority = 0;

				/// <summary>
				/// The enumerators come from the live collections, so adding or removing actors
				/// during enumeration makes MoveNext throw, as with any Queue or LinkedList
				/// enumerator. Enumeration starts on the queue only if actors are waiting in it.
				/// </summary>
				internal Enumerator(Scene2D s)
				{
					enumeratorNewNow = s.newActors.Count > 0;

					scene = s;
					enumeratorNew = s.newActors.GetEnumerator();
					enumerator = s.actors[0].GetEnumerator();
				}

				public Actor2D Current
				{
					get
					{
						if (enumeratorNewNow)
						{
							return enumeratorNew.Current;
						}
						else
						{
							return enumerator.Current;
						}
					}
				}
				object System.Collections.IEnumerator.Current
				{
					get
					{
						if (enumeratorNewNow)
						{
							return enumeratorNew.Current;
						}
						else
						{
							return enumerator.Current;
						}
					}
				}

				/// <summary>
				/// Queued new actors come first. After that the walk goes through the priority
				/// lists, moving to the next priority whenever a list runs out, and priority 256
				/// marks the end. Current reads whichever enumerator is active.
				/// </summary>
				public bool MoveNext()
				{
					if (enumeratorNewNow)
					{
						if (enumeratorNew.MoveNext())
						{
							return true;
						}
						else
						{
							enumeratorNewNow = false;
						}
					}

					if (priority == 256)
					{
						return false;
					}
					else
					{
						while (!enumerator.MoveNext())
						{
							++priority;
							if (priority < 256)
							{
								enumerator = scene.actors[priority].GetEnumerator();
							}
							else if (priority == 256)
							{
								return false;
							}
						}

						return priority < 256;
					}
				}

				public void Reset()
				{
					// Restarts the priority walk at list 0.
					priority = 0;
					enumerator = scene.actors[0].GetEnumerator();
				}

				public void Dispose()
				{
					enumerator.Dispose();
				}
			}
		}


		// 派生クラスの内部から使う

		internal override void InternalStart()
		{
			// The renderer is created and given the scissor rectangle before OnStart, so OnStart
			// can already use the depth properties.
			if (createEffectManager)
			{
				this.EffectManager = new EffectManager(Core.GraphicsManager);
			}

			spriteRenderer = swig.SpriteRenderer.Create(Core.GraphicsManager);
			spriteRenderer.SetScissorRect(ref viewpointTarget);

			OnStart();
		}

		// 変更要素の調整
		// 遅延生成等
		internal override void InternalFrameBegin()
		{
			// Resets the renderer's cache at the start of the frame. InternalRendering later draws
			// what was queued since then.
			spriteRenderer.ResetCache();

			//追加要素の調整
			while (newActors.Count > 0)
			{
				// Each queued actor is appended to the list for its current Priority.
				Actor2D actor = newActors.Dequeue();
				actors[actor.Priority].AddLast(actor);
			}

			while (changedActors.Count > 0)
			{
				// Only changes to the enabled state are acted on, and other queued entries are
				// simply dropped. The actor leaves the container matching its previous state,
				// ResetChange is called, and Enable then decides where it goes.
				Actor2D actor = changedActors.Dequeue();
				if (actor.enable != actor.enableBefore)
				{
					if (actor.enableBefore) { actors[actor.Priority].Remove(actor); }
					else { disableActors.Remove(actor); }
					actor.ResetChange();
					if (actor.Enable) { actors[actor.Priority].AddLast(actor); }
					else { disableActors.Add(actor); }
				}
			}

			for (int i = 0; i < 256; ++i)
			{
				// The nodes are walked by hand so dead actors can be unlinked during the walk.
				// Next is saved before Remove detaches the node, and live actors get
				// InternalBegin.
				var node = actors[i].First;

				while (node != null)
				{
					if (node.Value.IsAlive)
					{
						node.Value.InternalBegin();
						node = node.Next;
					}
					else
					{
						LinkedListNode<Actor2D> next = node.Next;
						actors[i].Remove(node);
						node = next;
					}
				}
			}

			//初回限定で、OnFirstUpdateの実行。
			if (IsUpdated)
			{
				// Runs on the first frame the scene is actually updated, not the first frame it
				// exists, and before the actors' sync updates.
				if (firstUpdate)
				{
					OnFirstUpdate();
					firstUpdate = false;
				}

				for (int i = 0; i < 256; ++i)
				{
					foreach (Actor2D actor in actors[i])
					{
						if (!actor.IsAlive) { continue; }
						actor.InternalUpdateSync();
					}
				}
			}
		}

		internal override void InternalUpdate()
		{
			for (int i = 0; i < 256; ++i)
			{
				if (IsUpdated)
				{
					foreach (Actor2D actor in actors[i])
					{
						if (!actor.IsAlive) { continue; }
						actor.InternalUpdate();
					}
				}
			}
		}

		internal override void InternalUpdated()
		{
			if (IsUpdated)
			{
				// OnUpdated runs before the effect manager advances, and only on frames when the
				// scene is updated.
				OnUpdated();

				if (EffectManager != null)
				{
					EffectManager.Manager.Update();
				}
			}
		}
		internal override void InternalDraw()
		{
			if (IsShown)
			{
				// The scene's own OnDraw queues its requests before any actor draws.
				OnDraw();

				for (int i = 0; i < 256; ++i)
				{
					foreach (Actor2D actor in actors[i])
					{
						if (!actor.IsAlive) { continue; }
						actor.InternalDraw();
					}
				}
			}

			// Records visibility for InternalRendering, which runs later and draws effects only if
			// the scene was shown here.
			drawEffect = IsShown;
		}

		internal override void InternalFrameEnd()
		{
		}


		bool drawEffect = false;

		internal override void InternalRendering()
		{
			// Flushes the queued sprite requests first, then draws the effects after them.
			spriteRenderer.DrawCache();

			if (drawEffect)
			{
				if (this.EffectManager != null)
				{
					this.EffectManager.Manager.Draw();
				}
			}
		}

		internal override void Destroy()
		{
			// Must follow BeVanished or Release, because a live scene throws. The renderer goes to
			// Collector for delayed destruction, while the effect manager is destroyed at once and
			// its reference is cleared.
			if (IsAlive) { throw new Exception(); }

			if (spriteRenderer != null) { Collector.Push(spriteRenderer); }

			if (this.EffectManager != null)
			{
				this.EffectManager.Destroy();
				this.EffectManager = null;
			}
		}


		/// <summary>
		/// Only the effect manager is told about device loss and reset; the sprite renderer is not.
		/// </summary>
		internal override void OnLostDevice()
		{
			if (this.EffectManager != null) this.EffectManager.Manager.OnLostDevice();
		}

		internal override void OnResetDevice()
		{
			if (this.EffectManager != null) this.EffectManager.Manager.OnResetDevice();
		}


		internal swig.SpriteRenderer Renderer
		{
			// Null until InternalStart runs.
			get { return spriteRenderer; }
		}


	}
}
