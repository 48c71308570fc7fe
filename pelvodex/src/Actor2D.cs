/*
 * Actor2D is the base for objects that belong to a Scene2D, are updated each frame and queue draw
 * requests with the scene's renderer. The internal entry points InternalStart, InternalUpdateSync,
 * InternalUpdate and InternalDraw run the virtual hooks and the public events in a fixed order,
 * and InternalUpdate also steps the movers. Movers are per-frame callbacks with a start delay and
 * a step limit; new ones are staged and merged at the next update. Most draw helpers add the
 * actor's Position, let Scene.ChangeDrawValues adjust or cancel the request, fill a parameter
 * struct and send it to Scene.Renderer. Every draw helper does nothing unless SceneManager.Drawing
 * is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace pelvodex
{
    public abstract class Actor2D
    {

        /// <summary>
        /// Holds the value enable had at the last ResetChange, so comparing the two shows whether
        /// enable changed since then.
        /// </summary>
        internal bool enableBefore { get; private set; } = false;
        internal bool enable { get; private set; } = false;
        /// <summary>
        /// Raised only from InternalUpdateSync on the first sync with IsUpdated true; the public
        /// wrapper exposes add and remove only, so outside code cannot raise it.
        /// </summary>
        private event Action<Actor2D> firstSync;
        public event Action<Actor2D> FirstSync { add { firstSync += value; } remove { firstSync -= value; } }
        private event Action<Actor2D> update;
        public event Action<Actor2D> Update { add { update += value; } remove { update -= value; } }
        private event Action<Actor2D> draw;
        public event Action<Actor2D> Draw { add { draw += value; } remove { draw -= value; } }
        public byte Priority;
        public Scene2D Scene { get; internal set; }
        /// <summary>
        /// Besides storing the flag, the setter enqueues this actor in Scene.changedActors; with no
        /// Scene only the flag changes.
        /// </summary>
        [Obsolete]
        public bool Enable
        {
            get
            {
                return enable;
            }
            set
            {
                enable = value;
                if (Scene != null)
                {
                    Scene.changedActors.Enqueue(this);
                }
            }
        }
        /// <summary>
        /// True from the constructor; set false at most once by BeVanished or Release, after which
        /// every mover ends at its next Update.
        /// </summary>
        public bool IsAlive { get; private set; } = false;
        /// <summary>
        /// Counts the updates that ran with IsUpdated true; it does not advance while updating is
        /// switched off.
        /// </summary>
        public int Time { get; private set; } = 0;

        #region Setter
        /// <summary>
        /// Get render object of 2d rectangle.
        /// </summary>
        private SpriteRendererRectangleParamater renderRectParam = new SpriteRendererRectangleParamater();
        /// <summary>
        /// Get render object of 2d rectangle.
        /// </summary>
        private SpriteRendererRectangleParamaterEx1 renderRectParamEx1 = new SpriteRendererRectangleParamaterEx1();

        /// <summary>
        /// Confirm if first sync.
        /// </summary>
        private bool isFirstSync { get; set; } = true;

        /// <summary>
        /// Id handed out by the next AddMover call; it only grows and ClearMover does not reset it,
        /// so ids are not reused.
        /// </summary>
        private int nextMoverID { get; set; } = 0;
        /// <summary>
        /// Active movers by id; the sorted order makes UpdateMover run them in ascending id, which
        /// is the order they were added.
        /// </summary>
        private SortedDictionary<int, Mover> movers { get; set; } = new SortedDictionary<int, Mover>();
        /// <summary>
        /// Movers added since the last update; UpdateMover merges them first, so a mover added from
        /// inside a callback first runs on the following update.
        /// </summary>
        private Dictionary<int, Mover> newMovers { get; set; } = new Dictionary<int, Mover>();
        /// <summary>
        /// Ids of movers that finished during the current walk; they are removed only after the
        /// walk ends.
        /// </summary>
        private List<int> moverRemoving { get; set; } = new List<int>();

        /// <summary>
        /// Confirm if enable to draw.
        /// </summary>
        public bool IsShown = true;

        /// <summary>
        /// Confirm if enable to update.
        /// </summary>
        public bool IsUpdated = true;

        /// <summary>
        /// 2D-position from around.
        /// </summary>
        public Vector2D Position = new Vector2D();

        /// <summary>
        /// To offset for Hot Spot.
        /// </summary>
        public Vector2D CenterOffset = new Vector2D();

        /// <summary>
        /// Define Hotspot.
        /// </summary>
        public CenterPosition CenterPosition = pelvodex.CenterPosition.MiddleMiddle;

        /// <summary>
        /// Degree from clockwise to straight-ahead.
        /// </summary>
        public float Angle = 0.0f;

        /// <summary>
        /// Define scale of drawing.
        /// </summary>
        public Vector2D Scale = new Vector2D(1.0f, 1.0f);

        /// <summary>
        /// Define color of drawing.
        /// </summary>
        public Color Color = pelvodex.Color.White;

        /// <summary>
        /// Define the method of alpha-blend.
        /// </summary>
        public AlphaBlend AlphaBlend = pelvodex.AlphaBlend.Blend;

        /// <summary>
        /// Priority used by the overloads whose drawingPriority argument is left null.
        /// </summary>
        public int DrawingPriority = 0;

        #endregion

        #region Function

        /// <summary>
        /// Sets enable and enableBefore to the same value so no change is seen before the first
        /// ResetChange.
        /// </summary>
        public Actor2D()
        {
            enable = true;
            enableBefore = true;
            IsAlive = true;
            Position = new Vector2D();
            Time = 0;
        }
        #region Event Callbacks
        /// <summary>
        /// Called when be added but before update.
        /// </summary>
        public virtual void OnStart() { }

        /// <summary>
        /// Called before be synchronized first.
        /// </summary>
        [Obsolete]
        public virtual void OnFirstSync() { }

        /// <summary>
        /// Called before be synchronized first and be updated first, then called only be synchronized first.
        /// </summary>
        public virtual void OnFirstUpdate() { }

        /// <summary>
        /// Called when be synchronized.
        /// </summary>
        [Obsolete]
        public virtual void OnUpdateSync() { }

        /// <summary>
        /// Called when be updated.
        /// </summary>
        public virtual void OnUpdate() { }

        /// <summary>
        /// Called when be erased.
        /// </summary>
        /// <param name="reason">Reason for drawing ended.</param>
        public virtual void OnVanish(Actor2DReasonForVanished reason) { }

        /// <summary>
        /// Called when be destructed.
        /// </summary>
        public virtual void OnDestruct() { }

        /// <summary>
        /// Called when setting for drawing.
        /// </summary>
        public virtual void OnDraw() { }
        #endregion
        #region Central Callbacks
        /// <summary>
        /// The IsAlive guard makes OnVanish and OnDestruct run at most once, and not at all after
        /// Release.
        /// </summary>
        public void BeVanished()
        {
            if (!IsAlive) return;
            IsAlive = false;
            OnVanish(Actor2DReasonForVanished.CallBeVanished);
            OnDestruct();
        }

        /// <summary>
        /// Ends the actor like BeVanished but calls only OnDestruct, not OnVanish.
        /// </summary>
        public void Release()
        {
            if (!IsAlive) return;
            IsAlive = false;
            OnDestruct();
        }
        #endregion

        /// <summary>
        /// Returns -1 for a null callback, otherwise the new id. The callback runs up to max times
        /// with count 1..max after startTime idle updates; a negative startTime makes the Mover
        /// constructor run some steps at once, before this method returns.
        /// </summary>
        public int AddMover(Actor2DMoverCallback func, int startTime, int max, Actor2DCallback endEvent = null)
        {
            if (func == null) return -1;

            var id = nextMoverID;
            nextMoverID++;
            newMovers.Add(id, new Mover(this, func, startTime, max, endEvent));

            return id;
        }

        /// <summary>
        /// The non-short-circuit | tries both dictionaries, so the result is true if the id was
        /// found in either.
        /// </summary>
        public bool RemoveMover(int id)
        {
            return movers.Remove(id) | newMovers.Remove(id);
        }

        /// <summary>
        /// A clear from inside a mover callback stops the rest of that walk, because UpdateMover
        /// skips ids no longer in movers.
        /// </summary>
        public void ClearMover()
        {
            movers.Clear();
            newMovers.Clear();
        }

        /// <summary>
        /// Colors must hold at least four entries, read as UL, UR, LR, LL. The size passed to
        /// ChangeDrawValues is the source size times scale, made absolute so a negative scale still
        /// gives a positive size: src 32x16 with scale (-2, 1) gives 64x16. The reused
        /// renderRectParam field is overwritten on each call.
        /// </summary>
        public void DrawRectangle(Vector2D position, Vector2D centerOffset, CenterPosition centerPosition, float angle, Vector2D scale, RectF src, Texture texture, Color[] colors, AlphaBlend alphaBlend, int drawingPriority)
        {
            if (!SceneManager.Drawing) return;

            if (!IsShown) return;
            if (!Scene.IsShown) return;

            var actualPosition = new Vector2D();
            actualPosition.X = position.X + Position.X;
            actualPosition.Y = position.Y + Position.Y;

            var actualSize = new Vector2D(Math.Abs(src.Width * scale.X), Math.Abs(src.Height * scale.Y));

            // ChangeDrawValues may move the position and change the priority; a false result drops
            // this draw.
            if (!Scene.ChangeDrawValues(ref actualPosition, ref drawingPriority, actualSize)) return;

            renderRectParam.Position = actualPosition;
            renderRectParam.CenterOffset = centerOffset;
            renderRectParam.CenterPosition = centerPosition;
            renderRectParam.Scale = scale;
            renderRectParam.Src = src;
            renderRectParam.AlphaBlend = alphaBlend;
            renderRectParam.Priority = drawingPriority;

            renderRectParam.Angle = angle;

            renderRectParam.ColorUL = colors[0];
            renderRectParam.ColorUR = colors[1];
            renderRectParam.ColorLR = colors[2];
            renderRectParam.ColorLL = colors[3];

            // A null texture is sent as IntPtr.Zero.
            if (texture != null)
            {
                renderRectParam.TexturePtr = texture.Pointer;
            }
            else
            {
                renderRectParam.TexturePtr = IntPtr.Zero;
            }

            Scene.Renderer.RequestRectangle(ref renderRectParam);
        }

        /// <summary>
        /// Same steps as the per-corner overload, but one RectangleColor is set on the separate
        /// reused renderRectParamEx1.
        /// </summary>
        public void DrawRectangle(Vector2D position, Vector2D centerOffset, CenterPosition centerPosition, float angle, Vector2D scale, RectF src, Texture texture, Color color, AlphaBlend alphaBlend, int drawingPriority)
        {
            if (!SceneManager.Drawing) return;

            if (!IsShown) return;
            if (!Scene.IsShown) return;

            var actualPosition = new Vector2D();
            actualPosition.X = position.X + Position.X;
            actualPosition.Y = position.Y + Position.Y;

            var actualSize = new Vector2D(Math.Abs(src.Width * scale.X), Math.Abs(src.Height * scale.Y));

            if (!Scene.ChangeDrawValues(ref actualPosition, ref drawingPriority, actualSize)) return;

            renderRectParamEx1.Position = actualPosition;
            renderRectParamEx1.CenterOffset = centerOffset;
            renderRectParamEx1.CenterPosition = centerPosition;
            renderRectParamEx1.Scale = scale;
            renderRectParamEx1.Src = src;
            renderRectParamEx1.AlphaBlend = alphaBlend;
            renderRectParamEx1.Priority = drawingPriority;

            renderRectParamEx1.Angle = angle;

            renderRectParamEx1.RectangleColor = color;

            if (texture != null)
            {
                renderRectParamEx1.TexturePtr = texture.Pointer;
            }
            else
            {
                renderRectParamEx1.TexturePtr = IntPtr.Zero;
            }

            Scene.Renderer.RequestRectangle(ref renderRectParamEx1);
        }

        /// <summary>
        /// Defaults: zero offset, scale 1, the whole texture as source, four white corners,
        /// DrawingPriority. texture.Size is read when src is null, so texture must be set in that
        /// case.
        /// </summary>
        public void DrawRectangle(Vector2D position, Texture texture,
                                    Vector2D? centerOffset = null, CenterPosition centerPosition = CenterPosition.MiddleMiddle,
                                    float angle = 0.0f, Vector2D? scale = null,
                                    RectF? src = null, Color[] colors = null,
                                    AlphaBlend alphaBlend = pelvodex.AlphaBlend.Blend, int? drawingPriority = null)
        {
            DrawRectangle(position,
                            centerOffset ?? Vector2D.Zero, centerPosition,
                            angle, scale ?? new Vector2D(1,1),
                            src ?? new RectF(Vector2D.Zero, MathHelper.AsVector2D(texture.Size)), texture,
                            colors ?? Enumerable.Repeat(Color.White, 4).ToArray(), alphaBlend, drawingPriority ?? DrawingPriority);
        }

        /// <summary>
        /// Builds the four corners itself and never calls ChangeDrawValues, so the scene does not
        /// adjust or cancel this draw. Colors here are read as UL, UR, LL, LR, unlike
        /// DrawRectangle's UL, UR, LR, LL.
        /// </summary>
        public void DrawRectPolygon(Vector2D position, Texture texture,
                                        Vector2D? centerOffset = null, CenterPosition centerPosition = CenterPosition.MiddleMiddle,
                                        float angle = 0.0f, Vector2D? scale = null,
                                        RectF? src = null, Color[] colors = null,
                                        AlphaBlend alphaBlend = pelvodex.AlphaBlend.Blend, int? drawingPriority = null,
                                        bool turnLR = false, bool turnUL = false)
        {
            if (!SceneManager.Drawing) return;

            if (!IsShown) return;
            if (!Scene.IsShown) return;

            var parm = new Polygon2DParamater();

            centerOffset = centerOffset ?? Vector2D.Zero;
            scale = scale ?? new Vector2D(1, 1);
            var source = src ?? new RectF(Vector2D.Zero, MathHelper.AsVector2D(texture.Size));
            // The hot spot is made relative to the source rectangle's upper-left corner, then
            // shifted by centerOffset.
            var center = source.GetCenterPosition(centerPosition) - source.Position + centerOffset.Value;
            colors = colors ?? Enumerable.Repeat(Color.White, 4).ToArray();
            drawingPriority = drawingPriority ?? DrawingPriority;

            parm.ColorUL = colors[0];
            parm.ColorUR = colors[1];
            parm.ColorLL = colors[2];
            parm.ColorLR = colors[3];
            parm.TexturePtr = texture != null ? texture.Pointer : IntPtr.Zero;
            parm.Priority = drawingPriority.Value;
            parm.IsRepeating = 0;
            parm.AlphaBlend = alphaBlend;

            Vector2D[] sourcePos = { new Vector2D(0, 0), new Vector2D(source.Width, 0),
                                            new Vector2D(0, source.Height), source.Size };
            var sourcePoses = sourcePos.Select(p => source.Position + p)
                                        .ToArray();
            // Each corner goes through hot spot, scale, rotation, then position plus Position. If
            // the hot spot is (16,16) in a 32x32 source, with scale 2, angle 0, position (100,50)
            // and Position zero, the upper-left corner goes (0,0) to (-16,-16) to (-32,-32) to
            // (68,18).
            var destPoses = sourcePos.Select(p => p - center)
                                        .Select(p => new Vector2D(p.X * scale.Value.X, p.Y * scale.Value.Y))
                                        .Select(p => p.GetRotatedVector(angle))
                                        .Select(p =>p + position + Position)
                                        .ToArray();// original point is left up in local


            parm.DstUL = destPoses[0];
            parm.DstUR = destPoses[1];
            parm.DstLL = destPoses[2];
            parm.DstLR = destPoses[3];
            parm.SrcUL = sourcePoses[0];
            parm.SrcUR = sourcePoses[1];
            parm.SrcLL = sourcePoses[2];
            parm.SrcLR = sourcePoses[3];

            // turnLR swaps the destination corners left for right; turnUL swaps the source corners
            // top for bottom, so the two flags act on different sides.
            if (turnLR)
            {
                Helper.Swap(ref parm.DstUL, ref parm.DstUR);
                Helper.Swap(ref parm.DstLL, ref parm.DstLR);
            }
            if (turnUL)
            {
                Helper.Swap(ref parm.SrcUL, ref parm.SrcLL);
                Helper.Swap(ref parm.SrcLR, ref parm.SrcUR);
            }

            Scene.Renderer.RequestPolygon(ref parm);
        }

        /// <summary>
        /// The size sent to ChangeDrawValues is an estimate of fontSize*2 per character by
        /// fontSize*2: size 10 with "abc" gives 60x20. font must not be null.
        /// </summary>
        public void DrawText(Vector2D position, Vector2D centerOffset, CenterPosition centerPosition, string text, int fontSize, Color color, Font font, int drawingPriority)
        {
            if (!SceneManager.Drawing) return;

            if (!IsShown) return;
            if (!Scene.IsShown) return;

            var actualPosition = new Vector2D();
            actualPosition.X = position.X + Position.X;
            actualPosition.Y = position.Y + Position.Y;

            var actualSize = new Vector2D(fontSize * 2 * text.Length, fontSize * 2);

            if (!Scene.ChangeDrawValues(ref actualPosition, ref drawingPriority, actualSize)) return;
            var param = new SpriteRendererTextParamater();
            param.Position = actualPosition;
            param.CenterOffset = centerOffset;
            param.CenterPosition = centerPosition;
            param.FontSize = fontSize;
            param.TextColor = color;
            param.Priority = drawingPriority;

            Scene.Renderer.RequestText(text, ref param, font.GetFont());
        }

        /// <summary>
        /// Null arguments fall back to zero offset, the font's own size, white and DrawingPriority.
        /// </summary>
        public void DrawText(Vector2D position, string text, Font font, CenterPosition centerPosition, Vector2D? centerOffset = null,
                                int? fontSize = null, Color? color = null, int? drawingPriority = null)
        {
            DrawText(position, centerOffset ?? Vector2D.Zero, centerPosition, text, fontSize ?? font.FontSize, color ?? pelvodex.Color.White, font, drawingPriority ?? DrawingPriority);
        }

        /// <summary>
        /// dst and src need four entries each, in UL, UR, LR, LL order, and are passed as given,
        /// without Position and without ChangeDrawValues.
        /// </summary>
        public void DrawPolygon(Vector2D[] dst, Vector2D[] src, Texture texture, Color[] colors, AlphaBlend alphaBlend, bool isRepeating, int drawingPriority)
        {
            if (!SceneManager.Drawing) return;

            if (!IsShown) return;
            if (!Scene.IsShown) return;

            var parm = new Polygon2DParamater();

            parm.DstUL = dst[0];
            parm.DstUR = dst[1];
            parm.DstLR = dst[2];
            parm.DstLL = dst[3];

            parm.SrcUL = src[0];
            parm.SrcUR = src[1];
            parm.SrcLR = src[2];
            parm.SrcLL = src[3];

            if (texture != null)
            {
                parm.TexturePtr = texture.Pointer;
            }
            else
            {
                parm.TexturePtr = IntPtr.Zero;
            }

            parm.ColorUL = colors[0];
            parm.ColorUR = colors[1];
            parm.ColorLR = colors[2];
            parm.ColorLL = colors[3];

            parm.AlphaBlend = alphaBlend;
            parm.Priority = drawingPriority;

            if (isRepeating)
            {
                parm.IsRepeating = 1;
            }
            else
            {
                parm.IsRepeating = 0;
            }

            Scene.Renderer.RequestPolygon(ref parm);
        }

        /// <summary>
        /// count must not exceed the array length, or an exception is thrown; only the first count
        /// entries are sent.
        /// </summary>
        public void DrawPolygons(Polygon2DParamater[] polygons, int count)
        {
            if (!SceneManager.Drawing) return;

            if (!IsShown) return;
            if (!Scene.IsShown) return;

            if (polygons.Length < count) throw new Exception();

            Scene.Renderer.RequestPolygons(polygons, count);
        }

        /// <summary>
        /// Both endpoints get Position added and each passes through ChangeDrawValues with the same
        /// priority variable, so the priority can be changed twice. The size is the line's bounding
        /// box: from (0,0) to (30,-40) gives 30x40. A false result on either end drops the line.
        /// </summary>
        public void DrawLine(Vector2D startPos, Vector2D endPos, Color startColor, Color endColor, float size, AlphaBlend alphaBlend, int drawingPriority)
        {
            if (!SceneManager.Drawing) return;

            if (!IsShown) return;

            startPos += Position;
            endPos += Position;

            var actualSize = new Vector2D();
            actualSize.X = Math.Abs(endPos.X - startPos.X);
            actualSize.Y = Math.Abs(endPos.Y - startPos.Y);

            if (!Scene.ChangeDrawValues(ref startPos, ref drawingPriority, actualSize)) return;
            if (!Scene.ChangeDrawValues(ref endPos, ref drawingPriority, actualSize)) return;

            var parm = new SpriteRendererLineParamater();

            parm.StartPosition = startPos;
            parm.EndPosition = endPos;
            parm.StartColor = startColor;
            parm.EndColor = endColor;
            parm.Size = size;
            parm.AlphaBlend = alphaBlend;
            parm.Priority = drawingPriority;

            Scene.Renderer.RequestLine(ref parm);
        }

        /// <summary>
        /// Draws a fan of vertexNum quads whose two lower corners sit at the circle center, so each
        /// is a triangle. circle.Center is used as is, without Position, and texture must be set
        /// because texture.Size is read. Zero vertices send an empty batch.
        /// </summary>
        public void DrawCircle(Circle circle, Texture texture, int vertexNum, int drawingPriority,
                                Vector2D? centerOffset = null, CenterPosition centerPosition = CenterPosition.MiddleMiddle, float angle = 0,
                                Vector2D? scale = null, Color? color = null, AlphaBlend alphaBlend = pelvodex.AlphaBlend.Blend, bool isRepeating = true)
        {
            var parms = new Polygon2DParamater[vertexNum];

            for(var i = 0; i < vertexNum; i++)
            {
                // The angles use integer division: with 7 vertices the edges start at 0, 51, 102
                // and so on, and the last ends at 2520/7 = 360, so the fan closes.
                var startPos = Vector2D.FromDegree(i * 360 / vertexNum, circle.Radius);
                var endPos = Vector2D.FromDegree((i + 1) * 360 / vertexNum, circle.Radius);
                var centerPos = circle.Center;
                var textureCenter = new RectF(Vector2D.Zero,
                                        MathHelper.AsVector2D(texture.Size)).GetCenterPosition(centerPosition) + (centerOffset ?? Vector2D.Zero);
                parms[i] = new Polygon2DParamater();
                parms[i].DstUL = centerPos + startPos;
                parms[i].DstUR = centerPos + endPos;
                parms[i].DstLL = centerPos;
                parms[i].DstLR = centerPos;
                // Texture points are rotated by the negative angle and divided by scale, so a
                // larger scale samples a smaller texture area around the hot spot.
                var startVec = startPos.GetRotatedVector(-angle);
                var endVec = endPos.GetRotatedVector(-angle);
                var size = scale ?? new Vector2D(1, 1);
                parms[i].SrcUL = textureCenter + new Vector2D(startVec.X / size.X, startVec.Y / size.Y);
                parms[i].SrcUR = textureCenter + new Vector2D(endVec.X / size.X, endVec.Y / size.Y);
                parms[i].SrcLL = textureCenter;
                parms[i].SrcLR = textureCenter;
                parms[i].ColorUL = parms[i].ColorUR = parms[i].ColorLL = parms[i].ColorLR = color ?? Color.White;
                parms[i].AlphaBlend = alphaBlend;
                parms[i].IsRepeating = isRepeating ? 1 : 0;
                parms[i].TexturePtr = texture != null ? texture.Pointer : IntPtr.Zero;
                parms[i].Priority = drawingPriority;
            }

            DrawPolygons(parms, parms.Length);
        }
        /// <summary>
        /// Runs last in InternalDraw, after OnDraw and the draw event.
        /// </summary>
        protected virtual void DrawActor() { }
        #endregion

        /// <summary>
        /// After this, enable and enableBefore match until enable changes again.
        /// </summary>
        internal void ResetChange()
        {
            enableBefore = enable;
        }

        /// <summary>
        /// The change state is reset before OnStart, so a change made inside OnStart is still seen
        /// as a change.
        /// </summary>
        internal void InternalStart()
        {
            ResetChange();
            OnStart();
        }
        
        /// <summary>
        /// The first sync runs OnFirstSync, the firstSync event, then OnFirstUpdate before clearing
        /// the flag. If IsUpdated is false, these wait for the first sync with updating on.
        /// </summary>
        internal void InternalUpdateSync()
        {
            if (IsUpdated)
            {
                if (isFirstSync)
                {
                    OnFirstSync();
                    if (firstSync != null) firstSync(this);
                    OnFirstUpdate();
                    isFirstSync = false;
                }
                OnUpdateSync();
            }
        }
        /// <summary>
        /// The order is OnUpdate, the update event, the movers, then Time; a mover added in
        /// OnUpdate runs in this same update.
        /// </summary>
        internal void InternalUpdate()
        {
            if (IsUpdated)
            {
                OnUpdate();
                if (update != null) update(this);
                UpdateMover();
                Time += 1;
            }
        }
        /// <summary>
        /// With IsShown false, neither the hooks nor the event run.
        /// </summary>
        internal void InternalDraw()
        {
            if (!IsShown) return;
            OnDraw();
            if (draw != null) draw(this);
            DrawActor();
        }
        
        /// <summary>
        /// Only resets the change state; no hook runs.
        /// </summary>
        internal void InternalBegin()
        {
            ResetChange();
        }

        /// <summary>
        /// Merges staged movers, steps each active one, then removes those that reported finished.
        /// </summary>
        private void UpdateMover()
        {
            if (newMovers.Count > 0)
            {
                foreach (var targetMover in newMovers)
                {
                    movers.Add(targetMover.Key, targetMover.Value);
                }
                newMovers.Clear();
            }
            if (movers.Count > 0)
            {
                // A callback may remove movers: a copy is walked, skipping the ones already removed.
                foreach (var targetMover in movers.ToArray().Where(p => movers.ContainsKey(p.Key)))
                {
                    // A false result means the mover is done or the actor is dead; it is dropped
                    // after the walk.
                    if (!targetMover.Value.Update())
                    {
                        moverRemoving.Add(targetMover.Key);
                    }
                }
            }
            if (moverRemoving.Count > 0)
            {
                for (int i = 0; i < moverRemoving.Count; i++)
                {
                    movers.Remove(moverRemoving[i]);
                }
                moverRemoving.Clear();
            }
        }
        /// <summary>
        /// restTime is the idle updates left, count the steps done, and max the step limit.
        /// </summary>
        private class Mover
        {
            private Actor2DCallback endEvent;
            private Actor2DMoverCallback func = null;
            private Actor2D actor = null;
            private int restTime = 0;
            private int count = 0;
            private int max = 0;
            /// <summary>
            /// A negative startTime runs steps at once as if they had already passed: -2 with max 5
            /// runs counts 1 and 2 here, and the next Update runs count 3. A false callback result
            /// sets count to max to end the mover. endEvent fires when the callback returns true at
            /// count == max.
            /// </summary>
            public Mover(Actor2D actor, Actor2DMoverCallback func, int startTime, int max, Actor2DCallback endEvent)
            {
                this.actor = actor;
                this.func = func;
                this.restTime = startTime;
                this.count = 0;
                this.max = max;
                this.endEvent = endEvent;

                while (restTime < 0 && max > count && max > 0)
                {
                    count++;
                    if (!func(this.actor, count, this.max))
                    {
                        count = max;
                    }
                    else
                    {
                        if (count == max)
                        {
                            if (endEvent != null)
                            {
                                endEvent(this.actor);
                            }
                        }
                    }
                    restTime++;
                }
            }
            /// <summary>
            /// With startTime 2 and max 3, updates one and two only wait, updates three to five
            /// call the callback with counts 1, 2, 3 and fire endEvent after the third, and update
            /// six returns false. A max of zero or less returns false without calling the callback.
            /// </summary>
            public bool Update()
            {
                if (!(max > count)) return false;
                if (!actor.IsAlive) return false;
                if (restTime > 0)
                {
                    restTime--;
                    return true;
                }
                else
                {
                    count++;
                    if (!func(actor, count, max))
                    {
                        count = max;
                        return false;
                    }
                    else
                    {
                        if (count == max)
                        {
                            if (endEvent != null)
                            {
                                endEvent(actor);
                            }
                        }
                        return true;
                    }
                }
            }
        }
    }
}
