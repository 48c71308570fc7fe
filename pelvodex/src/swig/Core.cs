/*
 * Wraps a native core object in a managed class, and each instance method forwards the held native
 * handle to a matching interop entry point. Instances come only from the two static Create
 * overloads, which return null when native code yields a zero pointer. Destroy ends the object's
 * life and zeroes the handle, so any later call passes a zero pointer. The per-frame calls
 * (DoEvent, FrameBegin, FrameEnd, ComputeFPS, ControlFPS) and the callback-pointer setters all act
 * on that same native object. The graphics manager it hands out is borrowed, not owned.
 */
namespace pelvodex.swig {

class Core : global::System.IDisposable {
  /// <summary>
  /// HandleRef pairs the native pointer with this wrapper, so the wrapper stays reachable while a
  /// native call that receives the handle is running.
  /// </summary>
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;
  /// <summary>
  /// Records whether this wrapper owns the native object: true for instances built by Create,
  /// cleared by Destroy.
  /// </summary>
  protected bool swigCMemOwn;

  internal Core(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  /// <summary>
  /// A null wrapper yields a zero-pointer handle, so callers can pass an absent object to native
  /// code without a null check of their own.
  /// </summary>
  internal static global::System.Runtime.InteropServices.HandleRef getCPtr(Core obj) {
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  public virtual void Dispose() {
    lock(this) {
      global::System.GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// A zero native pointer gives null rather than an exception, and a successful result is marked
  /// as owning its native object.
  /// </summary>
  public static Core Create(string aplicationName, bool isFullScreen, int width, int height) {
    global::System.IntPtr cPtr = pelvodexUnmanagedPINVOKE.Core_Create__SWIG_0(aplicationName, isFullScreen, width, height);
    Core ret = (cPtr == global::System.IntPtr.Zero) ? null : new Core(cPtr, true);
    return ret;
  }

  /// <summary>
  /// Works like the other overload but takes an existing native handle instead of an application
  /// name and a screen-mode flag.
  /// </summary>
  public static Core Create(global::System.IntPtr handle, int width, int height) {
    global::System.IntPtr cPtr = pelvodexUnmanagedPINVOKE.Core_Create__SWIG_1(handle, width, height);
    Core ret = (cPtr == global::System.IntPtr.Zero) ? null : new Core(cPtr, true);
    return ret;
  }

  /// <summary>
  /// The lock serialises this with Dispose on the same instance. After the native destroy, the
  /// handle becomes a zero pointer and ownership is cleared, so the wrapper no longer refers to the
  /// freed object.
  /// </summary>
  public void Destroy() {
    lock(this) {
      pelvodexUnmanagedPINVOKE.Core_Destroy(swigCPtr);
      swigCMemOwn = false;
      swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      global::System.GC.SuppressFinalize(this);
    }
  }

  public bool DoEvent() {
    bool ret = pelvodexUnmanagedPINVOKE.Core_DoEvent(swigCPtr);
    return ret;
  }

  public void ComputeFPS() {
    pelvodexUnmanagedPINVOKE.Core_ComputeFPS(swigCPtr);
  }

  public void ControlFPS(int insertTime) {
    pelvodexUnmanagedPINVOKE.Core_ControlFPS(swigCPtr, insertTime);
  }

  public void DoEventOthers() {
    pelvodexUnmanagedPINVOKE.Core_DoEventOthers(swigCPtr);
  }

  public void FrameBegin() {
    pelvodexUnmanagedPINVOKE.Core_FrameBegin(swigCPtr);
  }

  public void FrameEnd() {
    pelvodexUnmanagedPINVOKE.Core_FrameEnd(swigCPtr);
  }

  public void Exit() {
    pelvodexUnmanagedPINVOKE.Core_Exit(swigCPtr);
  }

  public float GetFPS() {
    float ret = pelvodexUnmanagedPINVOKE.Core_GetFPS(swigCPtr);
    return ret;
  }

  public int GetTargetFPS() {
    int ret = pelvodexUnmanagedPINVOKE.Core_GetTargetFPS(swigCPtr);
    return ret;
  }

  public void SetTargetFPS(int fps) {
    pelvodexUnmanagedPINVOKE.Core_SetTargetFPS(swigCPtr, fps);
  }

  public bool ChangeScreenMode() {
    bool ret = pelvodexUnmanagedPINVOKE.Core_ChangeScreenMode(swigCPtr);
    return ret;
  }

  public bool IsFullScreen() {
    bool ret = pelvodexUnmanagedPINVOKE.Core_IsFullScreen(swigCPtr);
    return ret;
  }

  public void Resize(int width, int height) {
    pelvodexUnmanagedPINVOKE.Core_Resize(swigCPtr, width, height);
  }

  public global::System.IntPtr GetWindowHandle() {
    global::System.IntPtr ret = pelvodexUnmanagedPINVOKE.Core_GetWindowHandle(swigCPtr);
    return ret;
  }

  /// <summary>
  /// The pointer is handed to native code unchanged; no managed delegate is kept on this side.
  /// </summary>
  public void SetLostDeviceFunc(global::System.IntPtr func) {
    pelvodexUnmanagedPINVOKE.Core_SetLostDeviceFunc(swigCPtr, func);
  }

  public void SetResetDeviceFunc(global::System.IntPtr func) {
    pelvodexUnmanagedPINVOKE.Core_SetResetDeviceFunc(swigCPtr, func);
  }

  public global::System.IntPtr GetPointer() {
    global::System.IntPtr ret = pelvodexUnmanagedPINVOKE.Core_GetPointer(swigCPtr);
    return ret;
  }

  public bool IsWindowMoving() {
    bool ret = pelvodexUnmanagedPINVOKE.Core_IsWindowMoving(swigCPtr);
    return ret;
  }

  /// <summary>
  /// The wrapper is built with ownership false, so the manager belongs to this core rather than to
  /// the caller. A zero pointer gives null.
  /// </summary>
  public GraphicsManager GetGraphicsManager() {
    global::System.IntPtr cPtr = pelvodexUnmanagedPINVOKE.Core_GetGraphicsManager(swigCPtr);
    GraphicsManager ret = (cPtr == global::System.IntPtr.Zero) ? null : new GraphicsManager(cPtr, false);
    return ret;
  }

  public void SetLoadFileFunc(global::System.IntPtr func) {
    pelvodexUnmanagedPINVOKE.Core_SetLoadFileFunc(swigCPtr, func);
  }

  public void SetReleaseFileFunc(global::System.IntPtr func) {
    pelvodexUnmanagedPINVOKE.Core_SetReleaseFileFunc(swigCPtr, func);
  }

}

}
