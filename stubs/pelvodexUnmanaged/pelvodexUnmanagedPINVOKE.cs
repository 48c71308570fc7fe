/*
 * STAND-IN for the native engine library (window, Direct3D renderer, sound, keyboard, mouse,
 * joystick and IME devices). The real library and its generated P/Invoke layer can't be had, so
 * this managed class takes the place of pelvodexUnmanagedPINVOKE and is compiled into pelvodex.
 *
 * It keeps the state the engine stores and hands it back, and computes what its input gives:
 * textures decoded from image data, lockable pixel buffers, terrain grids, sound layer states that
 * end when a sound played without loop has run its length (a sound given no data is read from
 * its file, as the library does).
 * It opens no window, draws nothing and plays nothing: draw requests are queued until ResetCache.
 * No input device is attached, so keys and buttons read as up and the IME has no composition,
 * unless a test sets that state through Devices or the live objects (InternalsVisibleTo).
 * Every Create the engine reaches returns a fresh non-zero handle that its Destroy frees; entries
 * that no managed code reaches keep their signatures and return the default.
 */
namespace pelvodex.swig {

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

internal static class pelvodexUnmanagedPINVOKE {

  /// <summary>
  /// Nothing in this stub ever sets pending, so Pending is always false and Retrieve always gives
  /// null. In SWIG's generated class, native code reports an error through a registered callback
  /// that stores the exception here, and the wrapper then rethrows it.
  /// </summary>
  public class SWIGPendingException {
    [ThreadStatic] static Exception pending;

    public static bool Pending { get { return pending != null; } }

    public static Exception Retrieve() {
      Exception e = pending;
      pending = null;
      return e;
    }
  }

  #region handles

  static readonly object gate = new object();
  static long lastHandle = 0;
  static Dictionary<IntPtr, object> objects = new Dictionary<IntPtr, object>();

  static IntPtr NewHandle() {
    lock (gate) { return new IntPtr(++lastHandle); }
  }

  static IntPtr Add(object o) {
    lock (gate) {
      IntPtr h = new IntPtr(++lastHandle);
      objects.Add(h, o);
      return h;
    }
  }

  static T Get<T>(HandleRef r) where T : class {
    lock (gate) {
      object o;
      objects.TryGetValue(r.Handle, out o);
      T t = o as T;
      if (t == null) throw new InvalidOperationException("stand-in: no live " + typeof(T).Name + " at handle " + r.Handle);
      return t;
    }
  }

  static void Remove(HandleRef r) {
    lock (gate) {
      object o;
      if (!objects.TryGetValue(r.Handle, out o)) throw new InvalidOperationException("stand-in: destroying a freed handle " + r.Handle);
      objects.Remove(r.Handle);
      IDisposable d = o as IDisposable;
      if (d != null) d.Dispose();
    }
  }

  internal static int LiveObjectCount { get { lock (gate) { return objects.Count; } } }

  /// <summary>
  /// The live object behind a handle, or null.
  /// </summary>
  internal static object ObjectAt(IntPtr handle) {
    lock (gate) {
      object o;
      objects.TryGetValue(handle, out o);
      return o;
    }
  }

  internal static T[] LiveObjects<T>() where T : class {
    lock (gate) { return objects.Values.OfType<T>().ToArray(); }
  }

  static IntPtr Alloc(int size) {
    IntPtr p = Marshal.AllocHGlobal(Math.Max(size, 1));
    for (int i = 0; i < size; i++) Marshal.WriteByte(p, i, 0);
    return p;
  }

  static void Free(ref IntPtr p) {
    if (p != IntPtr.Zero) Marshal.FreeHGlobal(p);
    p = IntPtr.Zero;
  }

  static byte[] Bytes(IntPtr data, int size) {
    byte[] b = new byte[Math.Max(size, 0)];
    if (data != IntPtr.Zero && size > 0) Marshal.Copy(data, b, 0, size);
    return b;
  }

  #endregion

  #region devices

  /// <summary>
  /// The machine's input devices. Nothing is attached: keys and buttons stay up unless a test sets
  /// them here.
  /// </summary>
  internal static class Devices {
    public static bool[] Keys = new bool[256];
    public static int MouseX, MouseY;
    /// <summary>Left, right, wheel.</summary>
    public static bool[] MouseButtons = new bool[3];
    public static float WheelRotate;
  }

  [DllImport("User32.DLL")]
  static extern bool SetForegroundWindow(IntPtr handle);

  #endregion

  #region Core and GraphicsManager

  internal class CoreObject : IDisposable {
    public int TargetFPS = 60;
    public bool FullScreen;
    public bool Exited;
    public IntPtr Window, Graphics;
    public int Width, Height;
    public IntPtr LostDeviceFunc, ResetDeviceFunc, LoadFileFunc, ReleaseFileFunc;
    public Stopwatch FrameWatch = Stopwatch.StartNew();
    public Stopwatch FpsWatch = Stopwatch.StartNew();
    public int FpsFrames;
    public float Fps;
    public int FrameCount;
    public void Dispose() { lock (gate) { objects.Remove(Graphics); } }
  }

  internal class GraphicsManagerObject {
    public int ClearCount;
    public Color ClearColor;
  }

  static IntPtr CreateCore(IntPtr window, bool isFullScreen, int width, int height) {
    CoreObject core = new CoreObject { Window = window, FullScreen = isFullScreen, Width = width, Height = height };
    core.Graphics = Add(new GraphicsManagerObject());
    IntPtr h = Add(core);
    SetForegroundWindow(window);
    return h;
  }

  public static IntPtr Core_Create__SWIG_0(string aplicationName, bool isFullScreen, int width, int height) {
    return CreateCore(NewHandle(), isFullScreen, width, height);
  }

  public static IntPtr Core_Create__SWIG_1(IntPtr handle, int width, int height) {
    if (handle == IntPtr.Zero) return IntPtr.Zero;
    return CreateCore(handle, false, width, height);
  }

  public static void Core_Destroy(HandleRef core) { Remove(core); }

  public static bool Core_DoEvent(HandleRef core) { return !Get<CoreObject>(core).Exited; }

  public static void Core_Exit(HandleRef core) { Get<CoreObject>(core).Exited = true; }

  /// <summary>
  /// Counts frames and measures the rate over each second.
  /// </summary>
  public static void Core_ComputeFPS(HandleRef core) {
    CoreObject c = Get<CoreObject>(core);
    c.FpsFrames++;
    c.FrameCount++;
    double seconds = c.FpsWatch.Elapsed.TotalSeconds;
    if (seconds >= 1.0) {
      c.Fps = (float)(c.FpsFrames / seconds);
      c.FpsFrames = 0;
      c.FpsWatch.Restart();
    }
  }

  /// <summary>
  /// Waits out the rest of the frame at the target rate, plus the inserted time.
  /// </summary>
  public static void Core_ControlFPS(HandleRef core, int insertTime) {
    CoreObject c = Get<CoreObject>(core);
    long wait = 1000 / Math.Max(c.TargetFPS, 1) + insertTime - c.FrameWatch.ElapsedMilliseconds;
    if (wait > 0) Thread.Sleep((int)wait);
    c.FrameWatch.Restart();
  }

  public static void Core_DoEventOthers(HandleRef core) { Get<CoreObject>(core); }

  public static void Core_FrameBegin(HandleRef core) { Get<CoreObject>(core); }

  public static void Core_FrameEnd(HandleRef core) { Get<CoreObject>(core); }

  public static float Core_GetFPS(HandleRef core) { return Get<CoreObject>(core).Fps; }

  public static int Core_GetTargetFPS(HandleRef core) { return Get<CoreObject>(core).TargetFPS; }

  public static void Core_SetTargetFPS(HandleRef core, int fps) { Get<CoreObject>(core).TargetFPS = fps; }

  static void CallDeviceFunc(IntPtr func) {
    if (func == IntPtr.Zero) return;
    ((Action)Marshal.GetDelegateForFunctionPointer(func, typeof(Action)))();
  }

  /// <summary>
  /// A screen mode change resets the device, so the lost and reset callbacks run.
  /// </summary>
  public static bool Core_ChangeScreenMode(HandleRef core) {
    CoreObject c = Get<CoreObject>(core);
    CallDeviceFunc(c.LostDeviceFunc);
    c.FullScreen = !c.FullScreen;
    CallDeviceFunc(c.ResetDeviceFunc);
    return true;
  }

  public static bool Core_IsFullScreen(HandleRef core) { return Get<CoreObject>(core).FullScreen; }

  public static void Core_Resize(HandleRef core, int width, int height) {
    CoreObject c = Get<CoreObject>(core);
    CallDeviceFunc(c.LostDeviceFunc);
    c.Width = width;
    c.Height = height;
    CallDeviceFunc(c.ResetDeviceFunc);
  }

  public static IntPtr Core_GetWindowHandle(HandleRef core) { return Get<CoreObject>(core).Window; }

  public static void Core_SetLostDeviceFunc(HandleRef core, IntPtr func) { Get<CoreObject>(core).LostDeviceFunc = func; }

  public static void Core_SetResetDeviceFunc(HandleRef core, IntPtr func) { Get<CoreObject>(core).ResetDeviceFunc = func; }

  public static void Core_SetLoadFileFunc(HandleRef core, IntPtr func) { Get<CoreObject>(core).LoadFileFunc = func; }

  public static void Core_SetReleaseFileFunc(HandleRef core, IntPtr func) { Get<CoreObject>(core).ReleaseFileFunc = func; }

  public static IntPtr Core_GetPointer(HandleRef core) { Get<CoreObject>(core); return core.Handle; }

  public static bool Core_IsWindowMoving(HandleRef core) { Get<CoreObject>(core); return false; }

  public static IntPtr Core_GetGraphicsManager(HandleRef core) { return Get<CoreObject>(core).Graphics; }

  public static void GraphicsManager_Clear(HandleRef manager, bool isColorTarget, bool isDepthTarget, ref Color color) {
    GraphicsManagerObject g = Get<GraphicsManagerObject>(manager);
    g.ClearCount++;
    if (isColorTarget) g.ClearColor = color;
  }

  /// <summary>
  /// The stand-in renderer accepts every shader model.
  /// </summary>
  public static bool GraphicsManager_IsSupportVertexShader3(HandleRef manager) { Get<GraphicsManagerObject>(manager); return true; }

  public static bool GraphicsManager_IsSupportPixelShader3(HandleRef manager) { Get<GraphicsManagerObject>(manager); return true; }

  #endregion

  #region Texture and Font

  internal class TextureObject : IDisposable {
    public int Width, Height;
    public IntPtr Pixels;
    public bool Locked;
    public TextureObject(int width, int height) {
      Width = width;
      Height = height;
      Pixels = Alloc(width * height * 4);
    }
    public void Dispose() { Free(ref Pixels); }
  }

  /// <summary>
  /// Decodes an image with System.Drawing into a texture of 32-bit ARGB pixels; no texture for
  /// data that is no image.
  /// </summary>
  static IntPtr CreateTextureFromImage(HandleRef manager, IntPtr data, int size) {
    Get<GraphicsManagerObject>(manager);
    TextureObject texture;
    try {
      using (var bitmap = new System.Drawing.Bitmap(new System.IO.MemoryStream(Bytes(data, size)))) {
        texture = new TextureObject(bitmap.Width, bitmap.Height);
        var bits = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height),
          System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        byte[] row = new byte[bitmap.Width * 4];
        for (int y = 0; y < bitmap.Height; y++) {
          Marshal.Copy(bits.Scan0 + y * bits.Stride, row, 0, row.Length);
          Marshal.Copy(row, 0, texture.Pixels + y * row.Length, row.Length);
        }
        bitmap.UnlockBits(bits);
      }
    } catch (ArgumentException) {
      return IntPtr.Zero;
    }
    return Add(texture);
  }

  public static IntPtr Texture_Create__SWIG_0(HandleRef manager, string filename, IntPtr data, int size) {
    return CreateTextureFromImage(manager, data, size);
  }

  public static IntPtr Texture_Create__SWIG_1(HandleRef manager, int w, int h) {
    Get<GraphicsManagerObject>(manager);
    if (w <= 0 || h <= 0) return IntPtr.Zero;
    return Add(new TextureObject(w, h));
  }

  public static IntPtr Texture_CreateEditable(HandleRef manager, IntPtr data, int size) {
    return CreateTextureFromImage(manager, data, size);
  }

  public static void Texture_Destroy(HandleRef texture) { Remove(texture); }

  public static int Texture_GetWidth(HandleRef texture) { return Get<TextureObject>(texture).Width; }

  public static int Texture_GetHeight(HandleRef texture) { return Get<TextureObject>(texture).Height; }

  static bool LockPixels(TextureObject t, ref TextureLockInfo info) {
    if (t.Locked) return false;
    t.Locked = true;
    info.Pixels = t.Pixels;
    info.Pitch = (uint)(t.Width * 4);
    info.Size = new Point2D(t.Width, t.Height);
    return true;
  }

  public static bool Texture_Lock(HandleRef texture, ref TextureLockInfo info) {
    return LockPixels(Get<TextureObject>(texture), ref info);
  }

  public static void Texture_Unlock(HandleRef texture) { Get<TextureObject>(texture).Locked = false; }

  public static IntPtr Texture_GetPointer(HandleRef texture) { Get<TextureObject>(texture); return texture.Handle; }

  /// <summary>
  /// The stand-in has no glyphs: every font measures as 16-pixel cells, half a cell for ASCII.
  /// </summary>
  internal class FontObject {
    public const int Size = 16;
    public string Name;
  }

  static IntPtr fontLoadFunc, fontReleaseFunc;

  public static IntPtr Font_Create(HandleRef manager, string name, IntPtr data, int size) {
    Get<GraphicsManagerObject>(manager);
    if (data == IntPtr.Zero || size <= 0) return IntPtr.Zero;
    return Add(new FontObject { Name = name });
  }

  public static void Font_Destroy(HandleRef font) { Remove(font); }

  public static int Font_GetOriginalFontSize(HandleRef font) { Get<FontObject>(font); return FontObject.Size; }

  public static int Font_GetTextLength(HandleRef font, string text) {
    Get<FontObject>(font);
    return (text ?? "").Sum(c => c < 0x80 ? FontObject.Size / 2 : FontObject.Size);
  }

  public static void Font_LoadFunc_set(IntPtr value) { fontLoadFunc = value; }

  public static IntPtr Font_LoadFunc_get() { return fontLoadFunc; }

  public static void Font_ReleaseFunc_set(IntPtr value) { fontReleaseFunc = value; }

  public static IntPtr Font_ReleaseFunc_get() { return fontReleaseFunc; }

  #endregion

  #region SpriteRenderer

  internal class SpriteRendererObject {
    public float Depth;
    public bool DepthTest, DepthWrite;
    public RectI Scissor;
    public List<object> Requests = new List<object>();
    public int DrawCount;
  }

  public static IntPtr SpriteRenderer_Create(HandleRef manager) {
    Get<GraphicsManagerObject>(manager);
    return Add(new SpriteRendererObject());
  }

  public static void SpriteRenderer_Destroy(HandleRef renderer) { Remove(renderer); }

  static SpriteRendererObject Renderer(HandleRef r) { return Get<SpriteRendererObject>(r); }

  public static float SpriteRenderer_GetDepth(HandleRef r) { return Renderer(r).Depth; }

  public static void SpriteRenderer_SetDepth(HandleRef r, float value) { Renderer(r).Depth = value; }

  public static bool SpriteRenderer_GetDepthTest(HandleRef r) { return Renderer(r).DepthTest; }

  public static void SpriteRenderer_SetDepthTest(HandleRef r, bool value) { Renderer(r).DepthTest = value; }

  public static bool SpriteRenderer_GetDepthWrite(HandleRef r) { return Renderer(r).DepthWrite; }

  public static void SpriteRenderer_SetDepthWrite(HandleRef r, bool value) { Renderer(r).DepthWrite = value; }

  public static void SpriteRenderer_ResetCache(HandleRef r) { Renderer(r).Requests.Clear(); }

  public static void SpriteRenderer_DrawCache(HandleRef r) { Renderer(r).DrawCount++; }

  public static void SpriteRenderer_SetScissorRect(HandleRef r, ref RectI rect) { Renderer(r).Scissor = rect; }

  public static void SpriteRenderer_RequestRectangle__SWIG_0(HandleRef r, ref SpriteRendererRectangleParamater param) { Renderer(r).Requests.Add(param); }

  public static void SpriteRenderer_RequestRectangle__SWIG_1(HandleRef r, ref SpriteRendererRectangleParamaterEx1 param) { Renderer(r).Requests.Add(param); }

  public static void SpriteRenderer_RequestPolygon(HandleRef r, ref Polygon2DParamater param) { Renderer(r).Requests.Add(param); }

  public static void SpriteRenderer_RequestPolygons(HandleRef r, IntPtr polygons, int count) {
    SpriteRendererObject o = Renderer(r);
    int size = Marshal.SizeOf(typeof(Polygon2DParamater));
    for (int i = 0; i < count; i++) {
      o.Requests.Add((Polygon2DParamater)Marshal.PtrToStructure(polygons + size * i, typeof(Polygon2DParamater)));
    }
  }

  public static void SpriteRenderer_RequestText(HandleRef r, string text, ref SpriteRendererTextParamater param, HandleRef font) {
    Get<FontObject>(font);
    Renderer(r).Requests.Add(new KeyValuePair<string, SpriteRendererTextParamater>(text, param));
  }

  public static void SpriteRenderer_RequestLine(HandleRef r, ref SpriteRendererLineParamater param) { Renderer(r).Requests.Add(param); }

  #endregion

  #region 3D objects

  internal class DrawingObject { }

  public static DrawingObject3DType DrawingObject3D_GetType(HandleRef o) { return default(DrawingObject3DType); }

  // A base-class pointer equals the derived one here.
  public static IntPtr ModelObject3D_SWIGUpcast(IntPtr p) { return p; }
  public static IntPtr TerrainObject3D_SWIGUpcast(IntPtr p) { return p; }
  public static IntPtr ShallowFogObject3D_SWIGUpcast(IntPtr p) { return p; }
  /// <summary>
  /// The SpriteRenderer3D and LineRenderer3D upcasts give a zero pointer here for any input. A SWIG
  /// upcast turns a live derived pointer into its non-zero base-class pointer.
  /// </summary>
  public static IntPtr SpriteRenderer3D_SWIGUpcast(IntPtr p) { return IntPtr.Zero; }
  public static IntPtr LineRenderer3D_SWIGUpcast(IntPtr p) { return IntPtr.Zero; }

  /// <summary>
  /// The stand-in reads no model format: a model has one material.
  /// </summary>
  internal class Model3DObject {
    public string Path;
    public Color[] Emission = new Color[1];
  }

  public static IntPtr Model3D_Create(HandleRef manager, IntPtr data, int size, string filepath) {
    Get<GraphicsManagerObject>(manager);
    if (data == IntPtr.Zero || size <= 0) return IntPtr.Zero;
    return Add(new Model3DObject { Path = filepath });
  }

  public static void Model3D_Destroy(HandleRef model) { Remove(model); }

  public static int Model3D_GetMaterialCount(HandleRef model) { return Get<Model3DObject>(model).Emission.Length; }

  public static void Model3D_SetEmissionColor(HandleRef model, int ind, ref Color color) { Get<Model3DObject>(model).Emission[ind] = color; }

  internal class ModelObject3DObject : DrawingObject {
    public Vector3D Position, Rotation;
    public Vector3D Scale = new Vector3D { X = 1, Y = 1, Z = 1 };
    public Color[] VertexColors;
    public Vector2D[] UVOffsets;
  }

  public static IntPtr ModelObject3D_Create(HandleRef manager, HandleRef model) {
    Get<GraphicsManagerObject>(manager);
    int count = Get<Model3DObject>(model).Emission.Length;
    return Add(new ModelObject3DObject {
      VertexColors = Enumerable.Repeat(Color.White, count).ToArray(),
      UVOffsets = new Vector2D[count] });
  }

  public static void ModelObject3D_Destroy(HandleRef o) { Remove(o); }

  static ModelObject3DObject ModelObject(HandleRef o) { return Get<ModelObject3DObject>(o); }

  public static void ModelObject3D_SetPosition(HandleRef o, ref Vector3D pos) { ModelObject(o).Position = pos; }

  public static void ModelObject3D_SetScale(HandleRef o, ref Vector3D scale) { ModelObject(o).Scale = scale; }

  public static void ModelObject3D_SetRotation(HandleRef o, ref Vector3D rotation) { ModelObject(o).Rotation = rotation; }

  public static int ModelObject3D_GetMaterialCount(HandleRef o) { return ModelObject(o).VertexColors.Length; }

  public static void ModelObject3D_GetVertexColor(HandleRef o, int ind, ref Color color) { }

  public static void ModelObject3D_GetUVOffset(HandleRef o, int ind, ref Vector2D uv) { }

  public static void ModelObject3D_SetVertexColor(HandleRef o, int ind, ref Color color) { ModelObject(o).VertexColors[ind] = color; }

  public static void ModelObject3D_SetUVOffset(HandleRef o, int ind, ref Vector2D uv) { ModelObject(o).UVOffsets[ind] = uv; }

  internal class Viewpoint {
    public bool Enable;
    public RectI Viewport;
    public Vector3D Eye, At, Up;
    public bool Orthographic;
    public float[] Projection;
  }

  internal class Scene3DObject {
    public List<IntPtr> Objects = new List<IntPtr>();
    public Dictionary<int, Viewpoint> Viewpoints = new Dictionary<int, Viewpoint>();
    public int RenderCount, DeviceResets;
    public bool DeviceLost;
    public Viewpoint View(int index) {
      Viewpoint v;
      if (!Viewpoints.TryGetValue(index, out v)) Viewpoints.Add(index, v = new Viewpoint());
      return v;
    }
  }

  internal class EffectInstance {
    public IntPtr Effect;
    public float X, Y, Z;
  }

  public static IntPtr Scene3D_Create__SWIG_0(HandleRef manager, HandleRef shaderFlags) { return IntPtr.Zero; }

  public static IntPtr Scene3D_Create__SWIG_1(HandleRef manager) {
    Get<GraphicsManagerObject>(manager);
    return Add(new Scene3DObject());
  }

  public static void Scene3D_Destroy(HandleRef scene) { Remove(scene); }

  static Scene3DObject Scene(HandleRef s) { return Get<Scene3DObject>(s); }

  public static void Scene3D_AddObject(HandleRef s, HandleRef o) {
    Get<DrawingObject>(o);
    Scene3DObject scene = Scene(s);
    if (!scene.Objects.Contains(o.Handle)) scene.Objects.Add(o.Handle);
  }

  public static void Scene3D_RemoveObject(HandleRef s, HandleRef o) { Scene(s).Objects.Remove(o.Handle); }

  public static void Scene3D_PreRegist(HandleRef s, HandleRef model) { }

  public static void Scene3D_Flip(HandleRef s) { }

  public static void Scene3D_BeginRendering(HandleRef s) { }

  public static void Scene3D_EndRendering(HandleRef s) { }

  public static void Scene3D_Rendering__SWIG_0(HandleRef s, float deltaFrame) { Scene(s).RenderCount++; }

  public static void Scene3D_Rendering__SWIG_1(HandleRef s) { Scene(s).RenderCount++; }

  public static void Scene3D_SetViewpointEnable(HandleRef s, int index, bool value) { Scene(s).View(index).Enable = value; }

  public static void Scene3D_SetViewpointViewport(HandleRef s, int index, ref RectI viewport) { Scene(s).View(index).Viewport = viewport; }

  public static void Scene3D_SetViewpointPerspectiveProjection(HandleRef s, int index, float ovY, float aspect, float zn, float zf) {
    Viewpoint v = Scene(s).View(index);
    v.Orthographic = false;
    v.Projection = new[] { ovY, aspect, zn, zf };
  }

  public static void Scene3D_SetViewpointOrthographicProjection(HandleRef s, int index, float width, float height, float zn, float zf) {
    Viewpoint v = Scene(s).View(index);
    v.Orthographic = true;
    v.Projection = new[] { width, height, zn, zf };
  }

  public static void Scene3D_SetViewpointCamera(HandleRef s, int index, ref Vector3D eye, ref Vector3D at, ref Vector3D up) {
    Viewpoint v = Scene(s).View(index);
    v.Eye = eye;
    v.At = at;
    v.Up = up;
  }

  public static void Scene3D_SetGrareBloomParamaters(HandleRef s, int index, float dispersion, float magnification, float threshold, ref Color additonalColorMax) { }

  public static void Scene3D_OnLostDevice(HandleRef s) { Scene(s).DeviceLost = true; }

  public static void Scene3D_OnResetDevice(HandleRef s) {
    Scene3DObject scene = Scene(s);
    scene.DeviceLost = false;
    scene.DeviceResets++;
  }

  public static int Scene3D_PlayEffect(HandleRef s, HandleRef effect) { return 0; }

  public static int Scene3D_GetEffectInstanceCount(HandleRef s, int handle) { return 0; }

  public static bool Scene3D_GetEffectExists(HandleRef s, int handle) { return false; }

  public static void Scene3D_SetEffectSRT(HandleRef s, int handle, float sx, float sy, float sz, float rx, float ry, float rz, float tx, float ty, float tz) { }

  public static void Scene3D_SetEffectBaseSRT(HandleRef s, int handle, float sx, float sy, float sz, float rx, float ry, float rz, float tx, float ty, float tz) { }

  public static void Scene3D_SetEffectShow(HandleRef s, int handle, bool show) { }

  public static void Scene3D_SetEffectPause(HandleRef s, int handle, bool pause) { }

  public static void Scene3D_StopEffect(HandleRef s, int handle) { }

  public static void Scene3D_StopEffectRoot(HandleRef s, int handle) { }

  public static void Scene3D_StopAllEffects(HandleRef s) { }

  public static int Scene3D_GetEffectRestInstanceCount(HandleRef s) { return 0; }

  public static void Scene3D_SetDirectionalLightDirection(HandleRef s, ref Vector3D value) { }

  public static void Scene3D_SetDirectionalLightPower(HandleRef s, ref Color value) { }

  public static void Scene3D_SetAmbientLightSky(HandleRef s, ref Color value) { }

  public static void Scene3D_SetAmbientLightGround(HandleRef s, ref Color value) { }

  public static void Scene3D_SetSSAOParameters(HandleRef s, float radius, float projectionScale, float bias, float intensity, float dispersion) { }

  public static IntPtr SpriteRenderer3D_Create(HandleRef manager, SpriteRenderer3DStage stage, int priority) { return IntPtr.Zero; }

  public static void SpriteRenderer3D_Destroy(HandleRef r) { }

  public static void SpriteRenderer3D_ResetCache(HandleRef r) { }

  public static void SpriteRenderer3D_RequestPolygon(HandleRef r, ref Vector3D dstUL, ref Vector3D dstUR, ref Vector3D dstLL, ref Vector3D dstLR, ref Color color, ref RectF src, HandleRef texture, bool isFilterEnable, bool isRepeatEnable, AlphaBlend alphaBlend) { }

  public static void SpriteRenderer3D_SetZFuncReverse(HandleRef r, bool value) { }

  public static void SpriteRenderer3D_SetColorMode(HandleRef r, bool value) { }

  public static void SpriteRenderer3D_SetDepthWrite(HandleRef r, bool value) { }

  public static void SpriteRenderer3D_SetDepthTest(HandleRef r, bool value) { }

  public static void SpriteRenderer3D_SetEnableMaterialSort(HandleRef r, bool value) { }

  public static void SpriteRenderer3D_SetColor(HandleRef r, ref Color color) { }

  public static IntPtr LineRenderer3D_Create(HandleRef manager, SpriteRenderer3DStage stage, int priority) { return IntPtr.Zero; }

  public static void LineRenderer3D_Destroy(HandleRef r) { }

  public static DrawingObject3DType LineRenderer3D_GetType(HandleRef r) { return default(DrawingObject3DType); }

  public static SpriteRenderer3DStage LineRenderer3D_GetStage(HandleRef r) { return default(SpriteRenderer3DStage); }

  public static int LineRenderer3D_GetPriority(HandleRef r) { return 0; }

  public static void LineRenderer3D_ResetCache(HandleRef r) { }

  public static void LineRenderer3D_RequestLine(HandleRef r, ref Vector3D startPos, ref Vector3D endPos, ref Color startColor, ref Color endColor, AlphaBlend alphaBlend) { }

  internal class ShallowFogObject : DrawingObject {
    public float Height, Density = 1;
    public Color Color = Color.White;
    public Vector2D Scale = new Vector2D(1, 1);
    public List<RectF> Areas = new List<RectF>();
    public IntPtr Texture;
  }

  public static IntPtr ShallowFogObject3D_Create(HandleRef manager) {
    Get<GraphicsManagerObject>(manager);
    return Add(new ShallowFogObject());
  }

  public static void ShallowFogObject3D_Destroy(HandleRef f) { Remove(f); }

  static ShallowFogObject Fog(HandleRef f) { return Get<ShallowFogObject>(f); }

  public static void ShallowFogObject3D_SetHeight(HandleRef f, float height) { Fog(f).Height = height; }

  public static void ShallowFogObject3D_AddArea(HandleRef f, RectF area) { Fog(f).Areas.Add(area); }

  public static void ShallowFogObject3D_ClearArea(HandleRef f) { Fog(f).Areas.Clear(); }

  public static void ShallowFogObject3D_SetTexture(HandleRef f, HandleRef texture) { Fog(f).Texture = texture.Handle; }

  public static void ShallowFogObject3D_SetDensity(HandleRef f, float value) { Fog(f).Density = value; }

  public static void ShallowFogObject3D_SetColor(HandleRef f, ref Color color) { Fog(f).Color = color; }

  public static void ShallowFogObject3D_SetScale(HandleRef f, ref Vector2D scale) { Fog(f).Scale = scale; }

  public static DrawingObject3DType ShallowFogObject3D_GetType(HandleRef f) { return default(DrawingObject3DType); }

  #endregion

  #region Terrain

  /// <summary>
  /// A grid of cells, each with a layer count, a parts type and a ramp flag. Saved as width and
  /// height (int32 each), then per cell its layer (int32), type (int32) and ramp flag (1 byte).
  /// A cell collides when it is no ramp and stands higher than one of its four neighbours (a cliff
  /// edge). Cells are TipSize wide; the height at a point is its cell's layer count.
  /// </summary>
  internal class TerrainObject : DrawingObject, IDisposable {
    public const float TipSize = 32;
    public int Width, Height;
    public int[] Layers = new int[0], Types = new int[0];
    public bool[] Ramps = new bool[0];
    public Dictionary<int, int> Parts = new Dictionary<int, int>();
    public bool VisionLocked;
    public IntPtr Collisions, LayerHeights;
    public TextureObject Special = new TextureObject(0, 0);

    public void Resize(int width, int height) {
      Dispose();
      Width = width;
      Height = height;
      Layers = new int[width * height];
      Types = new int[width * height];
      Ramps = new bool[width * height];
      Collisions = Alloc(width * height);
      LayerHeights = Alloc(width * height * 4);
      Special = new TextureObject(width, height);
    }

    public bool In(int x, int y) { return x >= 0 && y >= 0 && x < Width && y < Height; }

    public bool IsCliff(int x, int y) {
      int i = y * Width + x;
      if (Ramps[i]) return false;
      int[][] around = { new[] { x - 1, y }, new[] { x + 1, y }, new[] { x, y - 1 }, new[] { x, y + 1 } };
      return around.Any(p => In(p[0], p[1]) && Layers[p[1] * Width + p[0]] < Layers[i]);
    }

    public float HeightOn(float x, float y) {
      int cx = (int)Math.Floor(x / TipSize), cy = (int)Math.Floor(y / TipSize);
      return In(cx, cy) ? Layers[cy * Width + cx] : 0;
    }

    public void Dispose() {
      Free(ref Collisions);
      Free(ref LayerHeights);
      Special.Dispose();
    }
  }

  public static IntPtr TerrainObject3D_Create(HandleRef manager) {
    Get<GraphicsManagerObject>(manager);
    return Add(new TerrainObject());
  }

  public static void TerrainObject3D_Destroy(HandleRef t) { Remove(t); }

  static TerrainObject Terrain(HandleRef t) { return Get<TerrainObject>(t); }

  public static bool TerrainObject3D_Initialize(HandleRef t, int widthCount, int heightCount) {
    if (widthCount <= 0 || heightCount <= 0) return false;
    Terrain(t).Resize(widthCount, heightCount);
    return true;
  }

  public static bool TerrainObject3D_Load(HandleRef t, IntPtr data, int size) {
    TerrainObject terrain = Terrain(t);
    byte[] b = Bytes(data, size);
    if (b.Length < 8) return false;
    int w = BitConverter.ToInt32(b, 0), h = BitConverter.ToInt32(b, 4);
    if (w <= 0 || h <= 0 || b.Length != 8 + (long)w * h * 9) return false;
    terrain.Resize(w, h);
    for (int i = 0; i < w * h; i++) {
      terrain.Layers[i] = BitConverter.ToInt32(b, 8 + i * 9);
      terrain.Types[i] = BitConverter.ToInt32(b, 12 + i * 9);
      terrain.Ramps[i] = b[16 + i * 9] != 0;
    }
    return true;
  }

  public static IntPtr TerrainObject3D_Save(HandleRef t) {
    TerrainObject terrain = Terrain(t);
    BufferExporterObject buffer = new BufferExporterObject();
    buffer.Data.AddRange(BitConverter.GetBytes(terrain.Width));
    buffer.Data.AddRange(BitConverter.GetBytes(terrain.Height));
    for (int i = 0; i < terrain.Layers.Length; i++) {
      buffer.Data.AddRange(BitConverter.GetBytes(terrain.Layers[i]));
      buffer.Data.AddRange(BitConverter.GetBytes(terrain.Types[i]));
      buffer.Data.Add((byte)(terrain.Ramps[i] ? 1 : 0));
    }
    return Add(buffer);
  }

  static bool ChangeLayer(HandleRef t, int x, int y, int delta, int type) {
    TerrainObject terrain = Terrain(t);
    if (!terrain.In(x, y)) return false;
    int i = y * terrain.Width + x;
    if (terrain.Layers[i] + delta < 0) return false;
    terrain.Layers[i] += delta;
    terrain.Types[i] = type;
    return true;
  }

  public static bool TerrainObject3D_IncreaseLayer(HandleRef t, int x, int y, int type) { return ChangeLayer(t, x, y, 1, type); }

  public static bool TerrainObject3D_DecreaseLayer(HandleRef t, int x, int y, int type) { return ChangeLayer(t, x, y, -1, type); }

  public static bool TerrainObject3D_SetLayer(HandleRef t, int x, int y, int layer, int type) {
    return layer >= 0 && ChangeLayer(t, x, y, layer - TerrainObject3D_GetLayer(t, x, y), type);
  }

  public static int TerrainObject3D_GetLayer(HandleRef t, int x, int y) {
    TerrainObject terrain = Terrain(t);
    return terrain.In(x, y) ? terrain.Layers[y * terrain.Width + x] : 0;
  }

  public static int TerrainObject3D_GetType(HandleRef t, int x, int y) { return 0; }

  static bool SetRampFlag(HandleRef t, int x, int y, bool value) {
    TerrainObject terrain = Terrain(t);
    if (!terrain.In(x, y)) return false;
    terrain.Ramps[y * terrain.Width + x] = value;
    return true;
  }

  public static bool TerrainObject3D_SetRamp(HandleRef t, int x, int y) { return SetRampFlag(t, x, y, true); }

  public static bool TerrainObject3D_RemoveRamp(HandleRef t, int x, int y) { return SetRampFlag(t, x, y, false); }

  public static bool TerrainObject3D_IsRamp(HandleRef t, int x, int y) { return false; }

  public static bool TerrainObject3D_AddParts(HandleRef t, int target, IntPtr data, int size) {
    TerrainObject terrain = Terrain(t);
    if (data == IntPtr.Zero || size <= 0) return false;
    int count;
    terrain.Parts.TryGetValue(target, out count);
    terrain.Parts[target] = count + 1;
    return true;
  }

  // Image generation, baking and blending only feed the renderer, which the stand-in has not.
  public static void TerrainObject3D_Generate__SWIG_0(HandleRef t, bool glue) { Terrain(t); }
  public static void TerrainObject3D_Generate__SWIG_1(HandleRef t) { Terrain(t); }
  public static void TerrainObject3D_BakeHeight(HandleRef t) { Terrain(t); }
  public static void TerrainObject3D_OptimizeToRendering(HandleRef t) { Terrain(t); }
  public static void TerrainObject3D_GenerateBrush(HandleRef t, float size, float falloff, int value) { Terrain(t); }
  public static void TerrainObject3D_AddBlendUsingBrush(HandleRef t, int index, float x, float y) { Terrain(t); }
  public static void TerrainObject3D_SetTextureToTop(HandleRef t, int index, HandleRef color, HandleRef normal, HandleRef specular) { Terrain(t); }
  public static void TerrainObject3D_SetTextureToSide(HandleRef t, int index, HandleRef color, HandleRef normal, HandleRef specular) { Terrain(t); }
  public static void TerrainObject3D_SetTextureToSpecial(HandleRef t, HandleRef color, HandleRef normal, HandleRef specular) { Terrain(t); }

  public static int TerrainObject3D_GetWidthCount(HandleRef t) { return Terrain(t).Width; }

  public static int TerrainObject3D_GetHeightCount(HandleRef t) { return Terrain(t).Height; }

  public static unsafe byte* TerrainObject3D_GetCollisions(HandleRef t) {
    TerrainObject terrain = Terrain(t);
    byte* p = (byte*)terrain.Collisions;
    for (int y = 0; y < terrain.Height; y++) {
      for (int x = 0; x < terrain.Width; x++) {
        p[y * terrain.Width + x] = (byte)(terrain.IsCliff(x, y) ? 1 : 0);
      }
    }
    return p;
  }

  public static unsafe int* TerrainObject3D_GetLayerHeights(HandleRef t) {
    TerrainObject terrain = Terrain(t);
    int* p = (int*)terrain.LayerHeights;
    for (int i = 0; i < terrain.Layers.Length; i++) p[i] = terrain.Layers[i];
    return p;
  }

  public static float TerrainObject3D_GetHeightOnPoint(HandleRef t, float x, float y) { return Terrain(t).HeightOn(x, y); }

  public static IntPtr TerrainObject3D_GetVisionPointer(HandleRef t) { return IntPtr.Zero; }

  public static bool TerrainObject3D_LockVision(HandleRef t) {
    TerrainObject terrain = Terrain(t);
    if (terrain.VisionLocked) return false;
    return terrain.VisionLocked = true;
  }

  public static void TerrainObject3D_UnlockVision(HandleRef t) { Terrain(t).VisionLocked = false; }

  public static IntPtr TerrainObject3D_GetSpecialPointer(HandleRef t) { return IntPtr.Zero; }

  public static bool TerrainObject3D_LockSpecial(HandleRef t, ref TextureLockInfo info) { return LockPixels(Terrain(t).Special, ref info); }

  public static void TerrainObject3D_UnlockSpecial(HandleRef t) { Terrain(t).Special.Locked = false; }

  /// <summary>
  /// Walks the segment (ground in X and Y, height in Z) and gives the first point at or below the
  /// ground.
  /// </summary>
  public static bool TerrainObject3D_RayCast(HandleRef t, ref Vector3D from, ref Vector3D to, ref Vector3D result) {
    TerrainObject terrain = Terrain(t);
    const int steps = 1024;
    for (int i = 0; i <= steps; i++) {
      float r = (float)i / steps;
      Vector3D p = new Vector3D { X = from.X + (to.X - from.X) * r, Y = from.Y + (to.Y - from.Y) * r, Z = from.Z + (to.Z - from.Z) * r };
      if (p.Z <= terrain.HeightOn(p.X, p.Y)) {
        result = p;
        return true;
      }
    }
    return false;
  }

  #endregion

  #region BufferExporter and EffectCommon

  internal class BufferExporterObject : IDisposable {
    public List<byte> Data = new List<byte>();
    public IntPtr Exported;
    public void Dispose() { Free(ref Exported); }
  }

  public static IntPtr new_BufferExporter() { return Add(new BufferExporterObject()); }

  public static void delete_BufferExporter(HandleRef b) { Remove(b); }

  /// <summary>
  /// A copy of the bytes that stays valid until the next GetData or delete.
  /// </summary>
  public static IntPtr BufferExporter_GetData(HandleRef b) {
    BufferExporterObject buffer = Get<BufferExporterObject>(b);
    Free(ref buffer.Exported);
    buffer.Exported = Alloc(buffer.Data.Count);
    Marshal.Copy(buffer.Data.ToArray(), 0, buffer.Exported, buffer.Data.Count);
    return buffer.Exported;
  }

  public static int BufferExporter_GetSize(HandleRef b) { return Get<BufferExporterObject>(b).Data.Count; }

  public static void BufferExporter_Push__SWIG_0(HandleRef b, int value) { Get<BufferExporterObject>(b).Data.AddRange(BitConverter.GetBytes(value)); }

  /// <summary>
  /// Pushes count ints, as the single-value overload pushes one.
  /// </summary>
  public static void BufferExporter_Push__SWIG_1(HandleRef b, IntPtr values, int count) { Get<BufferExporterObject>(b).Data.AddRange(Bytes(values, count * 4)); }

  static IntPtr effectLoadTextureFileFunc, effectReleaseTextureFileFunc;

  public static IntPtr new_EffectCommon() { return Add(new object()); }

  public static void delete_EffectCommon(HandleRef e) { Remove(e); }

  public static void EffectCommon_LoadTextureFileFunc_set(IntPtr value) { effectLoadTextureFileFunc = value; }

  public static IntPtr EffectCommon_LoadTextureFileFunc_get() { return effectLoadTextureFileFunc; }

  public static void EffectCommon_ReleaseTextureFileFunc_set(IntPtr value) { effectReleaseTextureFileFunc = value; }

  public static IntPtr EffectCommon_ReleaseTextureFileFunc_get() { return effectReleaseTextureFileFunc; }

  /// <summary>
  /// Drops the shared file callbacks.
  /// </summary>
  public static void EffectCommon_Release() {
    effectLoadTextureFileFunc = IntPtr.Zero;
    effectReleaseTextureFileFunc = IntPtr.Zero;
  }

  #endregion

  #region Effects

  internal class EffectManagerObject {
    public Dictionary<int, EffectInstance> Playing = new Dictionary<int, EffectInstance>();
    public int NextHandle = 0;
    public float[] Projection, Camera;
    public int UpdateCount, DrawCount, DeviceResets;
    public bool DeviceLost;
  }

  internal class EffectObject {
    public string Path;
  }

  public static IntPtr EffectManager_Create(HandleRef manager) {
    Get<GraphicsManagerObject>(manager);
    return Add(new EffectManagerObject());
  }

  public static void EffectManager_Destroy(HandleRef m) { Remove(m); }

  static EffectManagerObject Effects(HandleRef m) { return Get<EffectManagerObject>(m); }

  public static int EffectManager_Play(HandleRef m, HandleRef effect, float x, float y, float z) {
    Get<EffectObject>(effect);
    EffectManagerObject manager = Effects(m);
    int handle = manager.NextHandle++;
    manager.Playing.Add(handle, new EffectInstance { Effect = effect.Handle, X = x, Y = y, Z = z });
    return handle;
  }

  public static void EffectManager_Set2DProjection(HandleRef m, float screenWidth, float screenHeight, float magnificationX, float magnificationY, float zn, float zf) {
    Effects(m).Projection = new[] { screenWidth, screenHeight, magnificationX, magnificationY, zn, zf };
  }

  public static void EffectManager_Set2DCamera(HandleRef m, float px, float py, float pz, float fx, float fy, float fz) {
    Effects(m).Camera = new[] { px, py, pz, fx, fy, fz };
  }

  public static void EffectManager_StopAllEffects(HandleRef m) { Effects(m).Playing.Clear(); }

  public static void EffectManager_Update(HandleRef m) { Effects(m).UpdateCount++; }

  public static void EffectManager_Draw(HandleRef m) { Effects(m).DrawCount++; }

  public static void EffectManager_OnLostDevice(HandleRef m) { Effects(m).DeviceLost = true; }

  public static void EffectManager_OnResetDevice(HandleRef m) {
    EffectManagerObject manager = Effects(m);
    manager.DeviceLost = false;
    manager.DeviceResets++;
  }

  public static IntPtr Effect_Create(HandleRef manager, string path, IntPtr data, int size) {
    Effects(manager);
    if (data == IntPtr.Zero || size <= 0) return IntPtr.Zero;
    return Add(new EffectObject { Path = path });
  }

  public static void Effect_Destroy(HandleRef e) { Remove(e); }

  #endregion

  #region Sound

  internal class StaticSoundObject {
    public string Name;
    public bool[] Playing;
    public bool[] Looping;
    public float[] Volumes;
    public double Length;
    public DateTime[] Ends;
  }

  /// <summary>
  /// The length in seconds of a RIFF WAVE file: its data chunk's size over the format's byte
  /// rate; zero for data whose length can't be read.
  /// </summary>
  static double SoundLength(byte[] b) {
    if (b.Length < 12 || System.Text.Encoding.ASCII.GetString(b, 0, 4) != "RIFF" || System.Text.Encoding.ASCII.GetString(b, 8, 4) != "WAVE") return 0;
    double byteRate = 0, dataSize = 0;
    for (long i = 12; i + 8 <= b.Length; i += 8 + (long)BitConverter.ToUInt32(b, (int)i + 4)) {
      string id = System.Text.Encoding.ASCII.GetString(b, (int)i, 4);
      if (id == "fmt " && i + 20 <= b.Length) byteRate = BitConverter.ToUInt32(b, (int)i + 16);
      if (id == "data") dataSize = BitConverter.ToUInt32(b, (int)i + 4);
    }
    return byteRate > 0 ? dataSize / byteRate : 0;
  }

  /// <summary>
  /// A sound's bytes: the data given or, given none, the named file's, which the library then reads
  /// itself; null when there are none.
  /// </summary>
  static byte[] SoundData(string filename, IntPtr data, int size) {
    byte[] b = data != IntPtr.Zero ? Bytes(data, size) : System.IO.File.Exists(filename) ? System.IO.File.ReadAllBytes(filename) : new byte[0];
    return b.Length > 0 ? b : null;
  }

  public static IntPtr StaticSound_Create(HandleRef core, string filename, IntPtr data, int size, int layerCount, bool is3DSound) {
    Get<CoreObject>(core);
    byte[] bytes = SoundData(filename, data, size);
    if (bytes == null || layerCount <= 0) return IntPtr.Zero;
    return Add(new StaticSoundObject {
      Name = filename, Playing = new bool[layerCount], Looping = new bool[layerCount], Volumes = new float[layerCount],
      Length = SoundLength(bytes), Ends = new DateTime[layerCount] });
  }

  public static void StaticSound_Destroy(HandleRef s) { Remove(s); }

  static StaticSoundObject Static(HandleRef s) { return Get<StaticSoundObject>(s); }

  public static void StaticSound_Play(HandleRef s, int layer, bool isLoop) {
    StaticSoundObject sound = Static(s);
    sound.Playing[layer] = true;
    sound.Looping[layer] = isLoop;
    sound.Ends[layer] = DateTime.UtcNow.AddSeconds(sound.Length);
  }

  public static void StaticSound_Stop(HandleRef s, int layer) { Static(s).Playing[layer] = false; }

  public static void StaticSound_Pause(HandleRef s, int layer) { }

  public static bool StaticSound_IsPlay(HandleRef s, int layer) {
    StaticSoundObject sound = Static(s);
    if (!sound.Looping[layer] && DateTime.UtcNow >= sound.Ends[layer]) sound.Playing[layer] = false;
    return sound.Playing[layer];
  }

  public static void StaticSound_SetVolume(HandleRef s, int layer, float fVolume) { Static(s).Volumes[layer] = fVolume; }

  internal class StreamSoundObject {
    public string Name, Plugin;
    public bool Playing;
    public int LoopCount = -1; // until Play gives one, a stream (started by FadeIn) does not end
    public float Volume = 100;
    public float LoopStart, LoopEnd;
    public double Length;
    public DateTime End;
  }

  public static IntPtr StreamSound_Create(HandleRef core, string filename, IntPtr data, int size, string pluginName) {
    Get<CoreObject>(core);
    byte[] bytes = SoundData(filename, data, size);
    if (bytes == null) return IntPtr.Zero;
    return Add(new StreamSoundObject { Name = filename, Plugin = pluginName, Length = SoundLength(bytes) });
  }

  public static void StreamSound_Destroy(HandleRef s) { Remove(s); }

  static StreamSoundObject Stream(HandleRef s) { return Get<StreamSoundObject>(s); }

  public static void StreamSound_Play(HandleRef s, int loopCount) {
    StreamSoundObject sound = Stream(s);
    sound.Playing = true;
    sound.LoopCount = loopCount;
    // -1 loops forever; otherwise the sound plays once and then loops loopCount times.
    sound.End = DateTime.UtcNow.AddSeconds(sound.Length * (loopCount + 1));
  }

  public static void StreamSound_Stop(HandleRef s) { Stream(s).Playing = false; }

  public static void StreamSound_Pause(HandleRef s) { }

  public static bool StreamSound_IsPlay(HandleRef s) {
    StreamSoundObject sound = Stream(s);
    if (sound.LoopCount != -1 && DateTime.UtcNow >= sound.End) sound.Playing = false;
    return sound.Playing;
  }

  public static void StreamSound_SetVolume(HandleRef s, float fVolume) { Stream(s).Volume = fVolume; }

  public static void StreamSound_FadeIn(HandleRef s, float fSecond, float volume) {
    StreamSoundObject sound = Stream(s);
    sound.Playing = true;
    sound.Volume = volume;
  }

  public static void StreamSound_FadeOut(HandleRef s, float fSecond) { Stream(s).Playing = false; }

  public static void StreamSound_SetLoop(HandleRef s, float fSecondStart, float fSecondEnd) {
    StreamSoundObject sound = Stream(s);
    sound.LoopStart = fSecondStart;
    sound.LoopEnd = fSecondEnd;
  }

  #endregion

  #region Input devices

  internal class MouseObject {
    public bool[] Before = new bool[3];
  }

  public static IntPtr Mouse_Create(HandleRef core) {
    Get<CoreObject>(core);
    return Add(new MouseObject());
  }

  public static void Mouse_Destroy(HandleRef m) { Remove(m); }

  public static int Mouse_GetPositionX(HandleRef m) { Get<MouseObject>(m); return Devices.MouseX; }

  public static int Mouse_GetPositionY(HandleRef m) { Get<MouseObject>(m); return Devices.MouseY; }

  public static int Mouse_GetMoveX(HandleRef m) { return 0; }

  public static int Mouse_GetMoveY(HandleRef m) { return 0; }

  public static bool Mouse_GetClickL(HandleRef m) { return false; }

  public static bool Mouse_GetClickR(HandleRef m) { return false; }

  public static bool Mouse_GetClickW(HandleRef m) { return false; }

  /// <summary>
  /// Push on the first query that finds the button down, Hold after that, Free when up.
  /// </summary>
  static int ButtonState(HandleRef m, int index) {
    MouseObject mouse = Get<MouseObject>(m);
    bool now = Devices.MouseButtons[index];
    eMouseState state = !now ? eMouseState.MS_Free : mouse.Before[index] ? eMouseState.MS_Hold : eMouseState.MS_Push;
    mouse.Before[index] = now;
    return (int)state;
  }

  public static int Mouse_GetStateL(HandleRef m) { return ButtonState(m, 0); }

  public static int Mouse_GetStateR(HandleRef m) { return ButtonState(m, 1); }

  public static int Mouse_GetStateW(HandleRef m) { return ButtonState(m, 2); }

  public static float Mouse_GetWheelRotate(HandleRef m) { Get<MouseObject>(m); return Devices.WheelRotate; }

  public static void Mouse_SetPosition(HandleRef m, int x, int y) {
    Get<MouseObject>(m);
    Devices.MouseX = x;
    Devices.MouseY = y;
  }

  internal class KeyboardObject { }

  public static IntPtr Keyboard_Create(HandleRef core) {
    Get<CoreObject>(core);
    return Add(new KeyboardObject());
  }

  public static void Keyboard_Destroy(HandleRef k) { Remove(k); }

  public static void Keyboard_ClearKeyBuffer(HandleRef k) { }

  public static int Keyboard_GetKeyBuffer(HandleRef k) { return 0; }

  public static bool Keyboard_GetKeyData(HandleRef k, int key) {
    Get<KeyboardObject>(k);
    return key >= 0 && key < Devices.Keys.Length && Devices.Keys[key];
  }

  internal class JoystickObject { }

  public static IntPtr Joystick_Create(HandleRef core) {
    Get<CoreObject>(core);
    return Add(new JoystickObject());
  }

  public static void Joystick_Destroy(HandleRef j) { Remove(j); }

  public static int Joystick_GetJoystickCount(HandleRef j) { Get<JoystickObject>(j); return 0; }

  public static bool Joystick_GetButtonDirect(HandleRef j, int index, int buttonNumber) { Get<JoystickObject>(j); return false; }

  public static float Joystick_GetAxisDirect(HandleRef j, int index, int axisNumber) { Get<JoystickObject>(j); return 0; }

  /// <summary>
  /// The input method's state. Nothing composes unless a test sets Composition and the rest.
  /// </summary>
  internal class InputMethodObject : IDisposable {
    public bool Enable, Open;
    public string Text = "";
    public int CursorPosition;
    public string Composition = "";
    public eImCursorAttribute[] Attributes = new eImCursorAttribute[0];
    public string[] Candidates = new string[0];
    public int SelectedCandidate;
    public IntPtr Returned;

    public IntPtr Return(string s) {
      Free(ref Returned);
      Returned = Marshal.StringToHGlobalUni(s);
      return Returned;
    }

    public void Dispose() { Free(ref Returned); }
  }

  public static IntPtr InputMethod_Create(HandleRef core) {
    Get<CoreObject>(core);
    return Add(new InputMethodObject());
  }

  public static void InputMethod_Destroy(HandleRef i) { Remove(i); }

  static InputMethodObject Ime(HandleRef i) { return Get<InputMethodObject>(i); }

  public static bool InputMethod_GetEnable(HandleRef i) { return Ime(i).Enable; }

  public static void InputMethod_SetEnable(HandleRef i, bool enable) { Ime(i).Enable = enable; }

  public static bool InputMethod_IsInputMethodMode(HandleRef i) { return false; }

  public static IntPtr InputMethod_GetString(HandleRef i) {
    InputMethodObject ime = Ime(i);
    return ime.Return(ime.Text);
  }

  public static void InputMethod_SetString(HandleRef i, string str) {
    InputMethodObject ime = Ime(i);
    ime.Text = str ?? "";
    ime.CursorPosition = ime.Text.Length;
  }

  public static bool InputMethod_IsComposing(HandleRef i) { return Ime(i).Composition.Length > 0; }

  public static IntPtr InputMethod_GetCompositionString(HandleRef i) {
    InputMethodObject ime = Ime(i);
    return ime.Return(ime.Composition);
  }

  public static int InputMethod_GetCompositionCursor(HandleRef i, int ind) { return 0; }

  public static int InputMethod_GetCompositionAttribute(HandleRef i, int ind) { return (int)Ime(i).Attributes[ind]; }

  public static uint InputMethod_GetCompositionAttributeCount(HandleRef i) { return (uint)Ime(i).Attributes.Length; }

  public static bool InputMethod_IsOpenedCandidate(HandleRef i) { return Ime(i).Candidates.Length > 0; }

  public static IntPtr InputMethod_GetCandidate(HandleRef i, int ind) {
    InputMethodObject ime = Ime(i);
    return ime.Return(ime.Candidates[ind]);
  }

  public static int InputMethod_GetSelectedCandidateIndex(HandleRef i) { return Ime(i).SelectedCandidate; }

  public static int InputMethod_GetCandidateCount(HandleRef i) { return Ime(i).Candidates.Length; }

  public static int InputMethod_GetCursorPosition(HandleRef i) { return Ime(i).CursorPosition; }

  public static bool InputMethod_SetCursorPosition(HandleRef i, int pos) {
    InputMethodObject ime = Ime(i);
    if (pos < 0 || pos > ime.Text.Length) return false;
    ime.CursorPosition = pos;
    return true;
  }

  public static bool InputMethod_SetIMEStatus(HandleRef i, bool value) {
    Ime(i).Open = value;
    return true;
  }

  #endregion
}

}
