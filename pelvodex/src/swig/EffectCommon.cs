/*
 * Holds a native effect object, plus static properties for the function pointers used to load and
 * release texture files, which are shared by every instance. Dispose frees the native object only
 * when this wrapper owns it, and the finalizer calls Dispose.
 */
using System;
using System.Runtime.InteropServices;

namespace pelvodex.swig
{
using global::System;
using global::System.Runtime.InteropServices;

internal class EffectCommon : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal EffectCommon(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(EffectCommon obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~EffectCommon() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      // Zeroing the handle on the first call makes a second Dispose, or the finalizer after a
      // manual Dispose, skip the native delete.
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          pelvodexUnmanagedPINVOKE.delete_EffectCommon(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      System.GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// The value is a raw function pointer held on the native side, not in this wrapper, so setting
  /// it affects all effects at once.
  /// </summary>
  public static IntPtr LoadTextureFileFunc {
    set {
      pelvodexUnmanagedPINVOKE.EffectCommon_LoadTextureFileFunc_set(value);
    } 
    get {
      IntPtr ret = pelvodexUnmanagedPINVOKE.EffectCommon_LoadTextureFileFunc_get();
      return ret;
    } 
  }

  public static IntPtr ReleaseTextureFileFunc {
    set {
      pelvodexUnmanagedPINVOKE.EffectCommon_ReleaseTextureFileFunc_set(value);
    } 
    get {
      IntPtr ret = pelvodexUnmanagedPINVOKE.EffectCommon_ReleaseTextureFileFunc_get();
      return ret;
    } 
  }

  public static void Release() {
    pelvodexUnmanagedPINVOKE.EffectCommon_Release();
  }

  public EffectCommon() : this(pelvodexUnmanagedPINVOKE.new_EffectCommon(), true) {
  }

}

}
