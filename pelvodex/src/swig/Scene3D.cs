/*
 * Exposes a native 3D scene to managed code by forwarding each call through pelvodexUnmanagedPINVOKE
 * with the wrapped pointer. A scene is obtained from Create, configured per viewpoint index
 * (viewport, projection, camera, bloom), filled with drawing objects, lit and rendered. Effects
 * started with PlayEffect are then addressed by the int handle it returns. The native scene is
 * released only by Destroy, after which the stored pointer is zero.
 */
using System;
using System.Runtime.InteropServices;

namespace pelvodex.swig {

internal class Scene3D : IDisposable {
  /// <summary>
  /// HandleRef keeps this wrapper reachable for the length of each native call that receives the
  /// pointer.
  /// </summary>
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal Scene3D(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// A null wrapper becomes a zero pointer, so native functions receive null instead of a
  /// NullReferenceException being thrown here.
  /// </summary>
  internal static HandleRef getCPtr(Scene3D obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Only suppresses finalization and leaves the native scene in place; releasing it requires
  /// Destroy.
  /// </summary>
  public virtual void Dispose() {
    lock(this) {
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// Returns null when native creation yields a zero pointer. A native error recorded during the
  /// call is rethrown after the wrapper is built.
  /// </summary>
  public static Scene3D Create(GraphicsManager manager, Scene3DShaderFlags shaderFlags) {
    IntPtr cPtr = pelvodexUnmanagedPINVOKE.Scene3D_Create__SWIG_0(GraphicsManager.getCPtr(manager), Scene3DShaderFlags.getCPtr(shaderFlags));
    Scene3D ret = (cPtr == IntPtr.Zero) ? null : new Scene3D(cPtr, true);
    if (pelvodexUnmanagedPINVOKE.SWIGPendingException.Pending) throw pelvodexUnmanagedPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Works like the overload above but passes no shader flags, and also returns null on a zero
  /// pointer.
  /// </summary>
  public static Scene3D Create(GraphicsManager manager) {
    IntPtr cPtr = pelvodexUnmanagedPINVOKE.Scene3D_Create__SWIG_1(GraphicsManager.getCPtr(manager));
    Scene3D ret = (cPtr == IntPtr.Zero) ? null : new Scene3D(cPtr, true);
    return ret;
  }

  /// <summary>
  /// Under the lock, frees the native scene first, then zeros the pointer and clears ownership, so
  /// later calls through this wrapper pass a null pointer instead of a freed one.
  /// </summary>
  public void Destroy() {
    lock(this) {
      pelvodexUnmanagedPINVOKE.Scene3D_Destroy(swigCPtr);
      swigCMemOwn = false;
      swigCPtr = new HandleRef(null, IntPtr.Zero);
      GC.SuppressFinalize(this);
    }
  }

  public void AddObject(DrawingObject3D o) {
    pelvodexUnmanagedPINVOKE.Scene3D_AddObject(swigCPtr, DrawingObject3D.getCPtr(o));
  }

  public void RemoveObject(DrawingObject3D o) {
    pelvodexUnmanagedPINVOKE.Scene3D_RemoveObject(swigCPtr, DrawingObject3D.getCPtr(o));
  }

  public void PreRegist(Model3D o) {
    pelvodexUnmanagedPINVOKE.Scene3D_PreRegist(swigCPtr, Model3D.getCPtr(o));
  }

  public void Flip() {
    pelvodexUnmanagedPINVOKE.Scene3D_Flip(swigCPtr);
  }

  public void BeginRendering() {
    pelvodexUnmanagedPINVOKE.Scene3D_BeginRendering(swigCPtr);
  }

  public void EndRendering() {
    pelvodexUnmanagedPINVOKE.Scene3D_EndRendering(swigCPtr);
  }

  public void Rendering(float deltaFrame) {
    pelvodexUnmanagedPINVOKE.Scene3D_Rendering__SWIG_0(swigCPtr, deltaFrame);
  }

  /// <summary>
  /// Calls a separate native entry point that takes no frame delta.
  /// </summary>
  public void Rendering() {
    pelvodexUnmanagedPINVOKE.Scene3D_Rendering__SWIG_1(swigCPtr);
  }

  /// <summary>
  /// index selects which viewpoint the native scene updates; the viewport, projection, camera and
  /// bloom setters all use the same index.
  /// </summary>
  public void SetViewpointEnable(int index, bool value) {
    pelvodexUnmanagedPINVOKE.Scene3D_SetViewpointEnable(swigCPtr, index, value);
  }

  /// <summary>
  /// The ref parameters in this and the later setters hand structs to native code by reference
  /// instead of by value.
  /// </summary>
  public void SetViewpointViewport(int index, ref RectI viewport) {
    pelvodexUnmanagedPINVOKE.Scene3D_SetViewpointViewport(swigCPtr, index, ref viewport);
  }

  public void SetViewpointPerspectiveProjection(int index, float ovY, float aspect, float zn, float zf) {
    pelvodexUnmanagedPINVOKE.Scene3D_SetViewpointPerspectiveProjection(swigCPtr, index, ovY, aspect, zn, zf);
  }

  public void SetViewpointOrthographicProjection(int index, float width, float height, float zn, float zf) {
    pelvodexUnmanagedPINVOKE.Scene3D_SetViewpointOrthographicProjection(swigCPtr, index, width, height, zn, zf);
  }

  public void SetViewpointCamera(int index, ref Vector3D eye, ref Vector3D at, ref Vector3D up) {
    pelvodexUnmanagedPINVOKE.Scene3D_SetViewpointCamera(swigCPtr, index, ref eye, ref at, ref up);
  }

  public void SetGrareBloomParamaters(int index, float dispersion, float magnification, float threshold, ref Color additonalColorMax) {
    pelvodexUnmanagedPINVOKE.Scene3D_SetGrareBloomParamaters(swigCPtr, index, dispersion, magnification, threshold, ref additonalColorMax);
  }

  public void OnLostDevice() {
    pelvodexUnmanagedPINVOKE.Scene3D_OnLostDevice(swigCPtr);
  }

  public void OnResetDevice() {
    pelvodexUnmanagedPINVOKE.Scene3D_OnResetDevice(swigCPtr);
  }

  /// <summary>
  /// Returns an int handle, which the effect setters, the effect queries and StopEffect take to
  /// address this playing effect.
  /// </summary>
  public int PlayEffect(Effect effect) {
    int ret = pelvodexUnmanagedPINVOKE.Scene3D_PlayEffect(swigCPtr, Effect.getCPtr(effect));
    return ret;
  }

  public int GetEffectInstanceCount(int handle) {
    int ret = pelvodexUnmanagedPINVOKE.Scene3D_GetEffectInstanceCount(swigCPtr, handle);
    return ret;
  }

  public bool GetEffectExists(int handle) {
    bool ret = pelvodexUnmanagedPINVOKE.Scene3D_GetEffectExists(swigCPtr, handle);
    return ret;
  }

  /// <summary>
  /// The nine floats go to native code in the order of their names, sx to sz, rx to rz, then tx to
  /// tz. SetEffectBaseSRT below uses the same layout.
  /// </summary>
  public void SetEffectSRT(int handle, float sx, float sy, float sz, float rx, float ry, float rz, float tx, float ty, float tz) {
    pelvodexUnmanagedPINVOKE.Scene3D_SetEffectSRT(swigCPtr, handle, sx, sy, sz, rx, ry, rz, tx, ty, tz);
  }

  public void SetEffectBaseSRT(int handle, float sx, float sy, float sz, float rx, float ry, float rz, float tx, float ty, float tz) {
    pelvodexUnmanagedPINVOKE.Scene3D_SetEffectBaseSRT(swigCPtr, handle, sx, sy, sz, rx, ry, rz, tx, ty, tz);
  }

  public void SetEffectShow(int handle, bool show) {
    pelvodexUnmanagedPINVOKE.Scene3D_SetEffectShow(swigCPtr, handle, show);
  }

  public void SetEffectPause(int handle, bool pause) {
    pelvodexUnmanagedPINVOKE.Scene3D_SetEffectPause(swigCPtr, handle, pause);
  }

  public void StopEffect(int handle) {
    pelvodexUnmanagedPINVOKE.Scene3D_StopEffect(swigCPtr, handle);
  }

  public void StopEffectRoot(int handle) {
    pelvodexUnmanagedPINVOKE.Scene3D_StopEffectRoot(swigCPtr, handle);
  }

  public void StopAllEffects() {
    pelvodexUnmanagedPINVOKE.Scene3D_StopAllEffects(swigCPtr);
  }

  public int GetEffectRestInstanceCount() {
    int ret = pelvodexUnmanagedPINVOKE.Scene3D_GetEffectRestInstanceCount(swigCPtr);
    return ret;
  }

  public void SetDirectionalLightDirection(ref Vector3D value) {
    pelvodexUnmanagedPINVOKE.Scene3D_SetDirectionalLightDirection(swigCPtr, ref value);
  }

  public void SetDirectionalLightPower(ref Color value) {
    pelvodexUnmanagedPINVOKE.Scene3D_SetDirectionalLightPower(swigCPtr, ref value);
  }

  public void SetAmbientLightSky(ref Color value) {
    pelvodexUnmanagedPINVOKE.Scene3D_SetAmbientLightSky(swigCPtr, ref value);
  }

  public void SetAmbientLightGround(ref Color value) {
    pelvodexUnmanagedPINVOKE.Scene3D_SetAmbientLightGround(swigCPtr, ref value);
  }

  public void SetSSAOParameters(float radius, float projectionScale, float bias, float intensity, float dispersion) {
    pelvodexUnmanagedPINVOKE.Scene3D_SetSSAOParameters(swigCPtr, radius, projectionScale, bias, intensity, dispersion);
  }

}

}
