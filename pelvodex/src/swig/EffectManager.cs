/*
 * Wraps a native effect manager behind a handle. Create builds it from a GraphicsManager, and
 * every other call passes the handle to a matching native function. Destroy frees the native
 * object and zeroes the handle, while Dispose only suppresses finalization.
 */
namespace pelvodex.swig {

class EffectManager : global::System.IDisposable {
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal EffectManager(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    // HandleRef ties the pointer to this wrapper, so the wrapper is not collected while a native
    // call is using the pointer.
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static global::System.Runtime.InteropServices.HandleRef getCPtr(EffectManager obj) {
    // A null wrapper maps to a zero handle so it can still be passed to native calls.
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  public virtual void Dispose() {
    lock(this) {
      global::System.GC.SuppressFinalize(this);
    }
  }

  public static EffectManager Create(GraphicsManager manager) {
    global::System.IntPtr cPtr = pelvodexUnmanagedPINVOKE.EffectManager_Create(GraphicsManager.getCPtr(manager));
    // A zero pointer from the native side yields null rather than a wrapper.
    EffectManager ret = (cPtr == global::System.IntPtr.Zero) ? null : new EffectManager(cPtr, true);
    return ret;
  }

  public void Destroy() {
    lock(this) {
      // The native object is destroyed first, then ownership and the handle are cleared, so later
      // calls carry a zero pointer.
      pelvodexUnmanagedPINVOKE.EffectManager_Destroy(swigCPtr);
      swigCMemOwn = false;
      swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      global::System.GC.SuppressFinalize(this);
    }
  }

  public int Play(Effect effect, float x, float y, float z) {
    int ret = pelvodexUnmanagedPINVOKE.EffectManager_Play(swigCPtr, Effect.getCPtr(effect), x, y, z);
    return ret;
  }

  public void Set2DProjection(float screenWidth, float screenHeight, float magnificationX, float magnificationY, float zn, float zf) {
    pelvodexUnmanagedPINVOKE.EffectManager_Set2DProjection(swigCPtr, screenWidth, screenHeight, magnificationX, magnificationY, zn, zf);
  }

  public void Set2DCamera(float px, float py, float pz, float fx, float fy, float fz) {
    pelvodexUnmanagedPINVOKE.EffectManager_Set2DCamera(swigCPtr, px, py, pz, fx, fy, fz);
  }

  public void StopAllEffects() {
    pelvodexUnmanagedPINVOKE.EffectManager_StopAllEffects(swigCPtr);
  }

  public void Update() {
    pelvodexUnmanagedPINVOKE.EffectManager_Update(swigCPtr);
  }

  public void Draw() {
    pelvodexUnmanagedPINVOKE.EffectManager_Draw(swigCPtr);
  }

  public void OnLostDevice() {
    pelvodexUnmanagedPINVOKE.EffectManager_OnLostDevice(swigCPtr);
  }

  public void OnResetDevice() {
    pelvodexUnmanagedPINVOKE.EffectManager_OnResetDevice(swigCPtr);
  }

}

}
