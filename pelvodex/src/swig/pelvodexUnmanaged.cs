/*
 * Wraps native mouse, joystick, terrain and shallow-fog objects in managed classes. Each class
 * holds a HandleRef to its native instance and forwards every call through pelvodexUnmanagedPINVOKE.
 * Instances come from a static Create that takes a Core or GraphicsManager and returns null when
 * the native side returns a null pointer. Destroy releases the native object and then zeroes the
 * handle, so any later call on that wrapper passes a null pointer down. TerrainObject3D and
 * ShallowFogObject3D give DrawingObject3D an upcast pointer but keep their own derived pointer for
 * their own calls.
 */
using System;
using System.Runtime.InteropServices;

namespace pelvodex.swig
{
internal class Mouse : IDisposable
{
  /// <summary>
  /// Pairs the native pointer with this wrapper, so the wrapper stays reachable until each native
  /// call that receives the handle has returned.
  /// </summary>
  private HandleRef swigCPtr;
  /// <summary>
  /// True when this wrapper owns the native instance. Create sets it to true and Destroy clears it.
  /// </summary>
  protected bool swigCMemOwn;

  internal Mouse(IntPtr cPtr, bool cMemoryOwn)
  {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Gives a zero handle for a null wrapper, so a null argument reaches native code as a null
  /// pointer instead of raising a NullReferenceException here.
  /// </summary>
  internal static HandleRef getCPtr(Mouse obj)
  {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Only suppresses finalization. Releasing the native mouse is done by Destroy.
  /// </summary>
  public virtual void Dispose()
  {
    lock(this)
    {
      GC.SuppressFinalize(this);
    }
  }

/// <summary>
/// A null core is passed down as a zero handle through Core.getCPtr.
/// </summary>
public static Mouse Create(Core core) {
    IntPtr cPtr = pelvodexUnmanagedPINVOKE.Mouse_Create(Core.getCPtr(core));
    Mouse ret = (cPtr == IntPtr.Zero) ? null : new Mouse(cPtr, true);
    return ret;
}

/// <summary>
/// The native object is destroyed with the current handle before that handle is replaced by a zero
/// one. The lock keeps a second Destroy on the same wrapper from running between those steps.
/// </summary>
public void Destroy() {
    lock(this) {
      pelvodexUnmanagedPINVOKE.Mouse_Destroy(swigCPtr);
      swigCMemOwn = false;
      swigCPtr = new HandleRef(null, IntPtr.Zero);
      GC.SuppressFinalize(this);
    }
  }

  public int GetPositionX() {
    int ret = pelvodexUnmanagedPINVOKE.Mouse_GetPositionX(swigCPtr);
    return ret;
}

  public int GetPositionY() {
    int ret = pelvodexUnmanagedPINVOKE.Mouse_GetPositionY(swigCPtr);
    return ret;
}

  public int GetMoveX() {
    int ret = pelvodexUnmanagedPINVOKE.Mouse_GetMoveX(swigCPtr);
    return ret;
}

  public int GetMoveY() {
    int ret = pelvodexUnmanagedPINVOKE.Mouse_GetMoveY(swigCPtr);
    return ret;
}

  public bool GetClickL() {
    bool ret = pelvodexUnmanagedPINVOKE.Mouse_GetClickL(swigCPtr);
    return ret;
}

  public bool GetClickR() {
    bool ret = pelvodexUnmanagedPINVOKE.Mouse_GetClickR(swigCPtr);
    return ret;
}

  public bool GetClickW() {
    bool ret = pelvodexUnmanagedPINVOKE.Mouse_GetClickW(swigCPtr);
    return ret;
}

  /// <summary>
  /// The native integer is cast straight to eMouseState with no range check, so an unexpected
  /// native value gives an unnamed enum value rather than an exception.
  /// </summary>
  public eMouseState GetStateL() {
    eMouseState ret = (eMouseState)pelvodexUnmanagedPINVOKE.Mouse_GetStateL(swigCPtr);
    return ret;
}

  public eMouseState GetStateR() {
    eMouseState ret = (eMouseState)pelvodexUnmanagedPINVOKE.Mouse_GetStateR(swigCPtr);
    return ret;
}

  public eMouseState GetStateW() {
    eMouseState ret = (eMouseState)pelvodexUnmanagedPINVOKE.Mouse_GetStateW(swigCPtr);
    return ret;
}

  public float GetWheelRotate() {
    float ret = pelvodexUnmanagedPINVOKE.Mouse_GetWheelRotate(swigCPtr);
    return ret;
}

  public void SetPosition(int x, int y) {
    pelvodexUnmanagedPINVOKE.Mouse_SetPosition(swigCPtr, x, y);
}

}

/// <summary>
/// Base wrapper that holds the upcast native pointer supplied by subclasses. Calls made at this
/// level use that base pointer.
/// </summary>
internal class DrawingObject3D : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal DrawingObject3D(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(DrawingObject3D obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Runs only if finalization has not already been suppressed. It calls Dispose, which only
  /// suppresses finalization.
  /// </summary>
  ~DrawingObject3D() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// Returns the native object kind. Because object.GetType is not virtual, this method hides it,
  /// so a call through a DrawingObject3D reference yields DrawingObject3DType and not System.Type.
  /// </summary>
  public virtual DrawingObject3DType GetType() {
    DrawingObject3DType ret = pelvodexUnmanagedPINVOKE.DrawingObject3D_GetType(swigCPtr);
    return ret;
  }

}

internal class TerrainObject3D : DrawingObject3D {
  /// <summary>
  /// Derived-type native pointer, separate from the upcast pointer stored in the base class. Every
  /// terrain call below uses this one.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// The pointer is converted by TerrainObject3D_SWIGUpcast before it goes to the base constructor,
  /// and the unconverted pointer is kept here, because a base-class pointer need not equal the
  /// derived one.
  /// </summary>
  internal TerrainObject3D(IntPtr cPtr, bool cMemoryOwn) : base (pelvodexUnmanagedPINVOKE.TerrainObject3D_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(TerrainObject3D obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  public override void Dispose() {
    lock(this) {
      GC.SuppressFinalize(this);
    }
  }

public static TerrainObject3D Create(GraphicsManager manager) {
    IntPtr cPtr = pelvodexUnmanagedPINVOKE.TerrainObject3D_Create(GraphicsManager.getCPtr(manager));
    TerrainObject3D ret = (cPtr == IntPtr.Zero) ? null : new TerrainObject3D(cPtr, true);
    return ret;
}

/// <summary>
/// Clears the ownership flag inherited from DrawingObject3D and zeroes this class's handle. The
/// base class keeps its own upcast pointer.
/// </summary>
public void Destroy() {
    lock(this) {
      pelvodexUnmanagedPINVOKE.TerrainObject3D_Destroy(swigCPtr);
      swigCMemOwn = false;
      swigCPtr = new HandleRef(null, IntPtr.Zero);
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// Passes the grid dimensions to native code, and GetWidthCount and GetHeightCount report them
  /// later. The bool result tells whether native initialization succeeded.
  /// </summary>
  public bool Initialize(int widthCount, int heightCount) {
    bool ret = pelvodexUnmanagedPINVOKE.TerrainObject3D_Initialize(swigCPtr, widthCount, heightCount);
    return ret;
}

  /// <summary>
  /// data must point to size bytes of unmanaged or pinned memory that stays valid during the call.
  /// The pointer is passed through unchanged.
  /// </summary>
  public bool Load(IntPtr data, int size) {
    bool ret = pelvodexUnmanagedPINVOKE.TerrainObject3D_Load(swigCPtr, data, size);
    return ret;
}

  /// <summary>
  /// Returns null when the native side returns no buffer. Otherwise the BufferExporter is created
  /// as owner of the native buffer.
  /// </summary>
  public BufferExporter Save() {
    IntPtr cPtr = pelvodexUnmanagedPINVOKE.TerrainObject3D_Save(swigCPtr);
    BufferExporter ret = (cPtr == IntPtr.Zero) ? null : new BufferExporter(cPtr, true);
    return ret;
}

  public bool IncreaseLayer(int x, int y, int type) {
    bool ret = pelvodexUnmanagedPINVOKE.TerrainObject3D_IncreaseLayer(swigCPtr, x, y, type);
    return ret;
}

  public bool DecreaseLayer(int x, int y, int type) {
    bool ret = pelvodexUnmanagedPINVOKE.TerrainObject3D_DecreaseLayer(swigCPtr, x, y, type);
    return ret;
}

  public int GetLayer(int x, int y) {
    int ret = pelvodexUnmanagedPINVOKE.TerrainObject3D_GetLayer(swigCPtr, x, y);
    return ret;
}

  public bool SetLayer(int x, int y, int layer, int type) {
    bool ret = pelvodexUnmanagedPINVOKE.TerrainObject3D_SetLayer(swigCPtr, x, y, layer, type);
    return ret;
}

  /// <summary>
  /// This overload takes x and y and returns an int. The parameterless GetType inherited from
  /// DrawingObject3D returns the object kind instead.
  /// </summary>
  public int GetType(int x, int y) {
    int ret = pelvodexUnmanagedPINVOKE.TerrainObject3D_GetType(swigCPtr, x, y);
    return ret;
}

  public bool SetRamp(int x, int y) {
    bool ret = pelvodexUnmanagedPINVOKE.TerrainObject3D_SetRamp(swigCPtr, x, y);
    return ret;
}

  public bool RemoveRamp(int x, int y) {
    bool ret = pelvodexUnmanagedPINVOKE.TerrainObject3D_RemoveRamp(swigCPtr, x, y);
    return ret;
}

  public bool IsRamp(int x, int y) {
    bool ret = pelvodexUnmanagedPINVOKE.TerrainObject3D_IsRamp(swigCPtr, x, y);
    return ret;
}

  /// <summary>
  /// Like Load, it forwards the caller's raw pointer and byte count, together with target,
  /// unchanged.
  /// </summary>
  public bool AddParts(int target, IntPtr data, int size) {
    bool ret = pelvodexUnmanagedPINVOKE.TerrainObject3D_AddParts(swigCPtr, target, data, size);
    return ret;
}

  /// <summary>
  /// The two overloads call separate native entry points. The parameterless one passes no glue
  /// value at all.
  /// </summary>
  public void Generate(bool glue) {
    pelvodexUnmanagedPINVOKE.TerrainObject3D_Generate__SWIG_0(swigCPtr, glue);
}

  public void Generate() {
    pelvodexUnmanagedPINVOKE.TerrainObject3D_Generate__SWIG_1(swigCPtr);
}

  public void BakeHeight() {
    pelvodexUnmanagedPINVOKE.TerrainObject3D_BakeHeight(swigCPtr);
}

  public void OptimizeToRendering() {
    pelvodexUnmanagedPINVOKE.TerrainObject3D_OptimizeToRendering(swigCPtr);
}

  public int GetWidthCount() {
    int ret = pelvodexUnmanagedPINVOKE.TerrainObject3D_GetWidthCount(swigCPtr);
    return ret;
}

  public int GetHeightCount() {
    int ret = pelvodexUnmanagedPINVOKE.TerrainObject3D_GetHeightCount(swigCPtr);
    return ret;
}

  /// <summary>
  /// Returns a raw native pointer with no length, so the caller must know the extent from
  /// elsewhere. Using it requires an unsafe context.
  /// </summary>
  public unsafe byte* GetCollisions() {
    return pelvodexUnmanagedPINVOKE.TerrainObject3D_GetCollisions(swigCPtr);
}

  public unsafe int* GetLayerHeights() {
    return pelvodexUnmanagedPINVOKE.TerrainObject3D_GetLayerHeights(swigCPtr);
}

  public float GetHeightOnPoint(float x, float y) {
    float ret = pelvodexUnmanagedPINVOKE.TerrainObject3D_GetHeightOnPoint(swigCPtr, x, y);
    return ret;
}

  public IntPtr GetVisionPointer() {
    return pelvodexUnmanagedPINVOKE.TerrainObject3D_GetVisionPointer(swigCPtr);
}

  /// <summary>
  /// The bool reports whether the lock succeeded. UnlockVision is the matching release call.
  /// </summary>
  public bool LockVision() {
    bool ret = pelvodexUnmanagedPINVOKE.TerrainObject3D_LockVision(swigCPtr);
    return ret;
}

  public void UnlockVision() {
    pelvodexUnmanagedPINVOKE.TerrainObject3D_UnlockVision(swigCPtr);
}

  public IntPtr GetSpecialPointer() {
    return pelvodexUnmanagedPINVOKE.TerrainObject3D_GetSpecialPointer(swigCPtr);
}

  /// <summary>
  /// info is passed by reference, so native code can write into the caller's struct during the
  /// lock. UnlockSpecial is the matching release call.
  /// </summary>
  public bool LockSpecial(ref TextureLockInfo info) {
    bool ret = pelvodexUnmanagedPINVOKE.TerrainObject3D_LockSpecial(swigCPtr, ref info);
    return ret;
}

  public void UnlockSpecial() {
    pelvodexUnmanagedPINVOKE.TerrainObject3D_UnlockSpecial(swigCPtr);
}

  /// <summary>
  /// All three vectors go by reference, so none of them is copied into the call. result names the
  /// one meant to receive output, and the bool is the native outcome.
  /// </summary>
  public bool RayCast(ref Vector3D from, ref Vector3D to, ref Vector3D result) {
    bool ret = pelvodexUnmanagedPINVOKE.TerrainObject3D_RayCast(swigCPtr, ref from, ref to, ref result);
    return ret;
}

  /// <summary>
  /// Any of the three textures may be null. Texture.getCPtr turns null into a zero handle, so
  /// native code gets a null pointer for that slot.
  /// </summary>
  public void SetTextureToTop(int index, Texture colorTexture, Texture normalTexture, Texture specularTexture) {
    pelvodexUnmanagedPINVOKE.TerrainObject3D_SetTextureToTop(swigCPtr, index, Texture.getCPtr(colorTexture), Texture.getCPtr(normalTexture), Texture.getCPtr(specularTexture));
}

  public void SetTextureToSide(int index, Texture colorTexture, Texture normalTexture, Texture specularTexture) {
    pelvodexUnmanagedPINVOKE.TerrainObject3D_SetTextureToSide(swigCPtr, index, Texture.getCPtr(colorTexture), Texture.getCPtr(normalTexture), Texture.getCPtr(specularTexture));
}

  public void SetTextureToSpecial(Texture colorTexture, Texture normalTexture, Texture specularTexture) {
    pelvodexUnmanagedPINVOKE.TerrainObject3D_SetTextureToSpecial(swigCPtr, Texture.getCPtr(colorTexture), Texture.getCPtr(normalTexture), Texture.getCPtr(specularTexture));
}

  public void GenerateBrush(float size, float falloff, int value) {
    pelvodexUnmanagedPINVOKE.TerrainObject3D_GenerateBrush(swigCPtr, size, falloff, value);
}

  /// <summary>
  /// Takes float coordinates, unlike the integer x and y of the layer and ramp methods.
  /// </summary>
  public void AddBlendUsingBrush(int index, float x, float y) {
    pelvodexUnmanagedPINVOKE.TerrainObject3D_AddBlendUsingBrush(swigCPtr, index, x, y);
}
}

/// <summary>
/// Fog wrapper built on DrawingObject3D in the same way as the terrain wrapper. It keeps its own
/// derived pointer and gives the base class an upcast one.
/// </summary>
internal class ShallowFogObject3D : DrawingObject3D {
  private HandleRef swigCPtr;

  internal ShallowFogObject3D(IntPtr cPtr, bool cMemoryOwn) : base (pelvodexUnmanagedPINVOKE.ShallowFogObject3D_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ShallowFogObject3D obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  public override void Dispose() {
    lock(this) {
      GC.SuppressFinalize(this);
    }
  }

public static ShallowFogObject3D Create(GraphicsManager manager) {
    IntPtr cPtr = pelvodexUnmanagedPINVOKE.ShallowFogObject3D_Create(GraphicsManager.getCPtr(manager));
    ShallowFogObject3D ret = (cPtr == IntPtr.Zero) ? null : new ShallowFogObject3D(cPtr, true);
    return ret;
}

public void Destroy() {
    lock(this) {
      pelvodexUnmanagedPINVOKE.ShallowFogObject3D_Destroy(swigCPtr);
      swigCMemOwn = false;
      swigCPtr = new HandleRef(null, IntPtr.Zero);
      GC.SuppressFinalize(this);
    }
  }

  public void SetHeight(float height) {
    pelvodexUnmanagedPINVOKE.ShallowFogObject3D_SetHeight(swigCPtr, height);
}

  /// <summary>
  /// RectF is passed by value, while SetColor and SetScale pass their structs by reference.
  /// </summary>
  public void AddArea(RectF area) {
    pelvodexUnmanagedPINVOKE.ShallowFogObject3D_AddArea(swigCPtr, area);
}

  public void ClearArea() {
    pelvodexUnmanagedPINVOKE.ShallowFogObject3D_ClearArea(swigCPtr);
}

  public void SetTexture(Texture texture) {
    pelvodexUnmanagedPINVOKE.ShallowFogObject3D_SetTexture(swigCPtr, Texture.getCPtr(texture));
}

  public void SetDensity(float value) {
    pelvodexUnmanagedPINVOKE.ShallowFogObject3D_SetDensity(swigCPtr, value);
}

  public void SetColor(ref Color color) {
    pelvodexUnmanagedPINVOKE.ShallowFogObject3D_SetColor(swigCPtr, ref color);
}

  public void SetScale(ref Vector2D scale) {
    pelvodexUnmanagedPINVOKE.ShallowFogObject3D_SetScale(swigCPtr, ref scale);
}

  /// <summary>
  /// Overrides the base method, so the kind is read through the fog object's own pointer and native
  /// entry point rather than the upcast one.
  /// </summary>
  public override DrawingObject3DType GetType() {
    DrawingObject3DType ret = pelvodexUnmanagedPINVOKE.ShallowFogObject3D_GetType(swigCPtr);
    return ret;
}
}

/// <summary>
/// Joystick wrapper with the same Create, Destroy and handle rules as Mouse.
/// </summary>
internal class Joystick : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal Joystick(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(Joystick obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  public virtual void Dispose() {
    lock(this) {
      GC.SuppressFinalize(this);
    }
  }

public static Joystick Create(Core core) {
    IntPtr cPtr = pelvodexUnmanagedPINVOKE.Joystick_Create(Core.getCPtr(core));
    Joystick ret = (cPtr == IntPtr.Zero) ? null : new Joystick(cPtr, true);
    return ret;
}

public void Destroy() {
    lock(this) {
      pelvodexUnmanagedPINVOKE.Joystick_Destroy(swigCPtr);
      swigCMemOwn = false;
      swigCPtr = new HandleRef(null, IntPtr.Zero);
      GC.SuppressFinalize(this);
    }
  }

  public int GetJoystickCount() {
    int ret = pelvodexUnmanagedPINVOKE.Joystick_GetJoystickCount(swigCPtr);
    return ret;
}

  /// <summary>
  /// index and buttonNumber reach native code unchecked. GetJoystickCount reports how many
  /// joysticks there are to index.
  /// </summary>
  public bool GetButtonDirect(int index, int buttonNumber) {
    bool ret = pelvodexUnmanagedPINVOKE.Joystick_GetButtonDirect(swigCPtr, index, buttonNumber);
    return ret;
}

  public float GetAxisDirect(int index, int axisNumber) {
    float ret = pelvodexUnmanagedPINVOKE.Joystick_GetAxisDirect(swigCPtr, index, axisNumber);
    return ret;
}

}

}
