/*
 * Wraps a native keyboard created from a Core and forwards key-buffer and per-key queries through
 * pelvodexUnmanagedPINVOKE. The native object is released only by Destroy, because Dispose only
 * suppresses finalization and there is no finalizer.
 */
using System;
using System.Runtime.InteropServices;

namespace pelvodex.swig {

internal class Keyboard : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal Keyboard(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(Keyboard obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  public virtual void Dispose() {
    lock(this) {
      GC.SuppressFinalize(this);
    }
  }

  public static Keyboard Create(Core core) {
    IntPtr cPtr = pelvodexUnmanagedPINVOKE.Keyboard_Create(Core.getCPtr(core));
    Keyboard ret = (cPtr == IntPtr.Zero) ? null : new Keyboard(cPtr, true);
    return ret;
  }

  public void Destroy() {
    lock(this) {
      pelvodexUnmanagedPINVOKE.Keyboard_Destroy(swigCPtr);
      swigCMemOwn = false;
      swigCPtr = new HandleRef(null, IntPtr.Zero);
      GC.SuppressFinalize(this);
    }
  }

  public void ClearKeyBuffer() {
    pelvodexUnmanagedPINVOKE.Keyboard_ClearKeyBuffer(swigCPtr);
  }

  /// <summary>
  /// The native int is cast directly to KeyCode, so values outside the enum's named members pass
  /// through unchanged.
  /// </summary>
  public KeyCode GetKeyBuffer() {
    KeyCode ret = (KeyCode)pelvodexUnmanagedPINVOKE.Keyboard_GetKeyBuffer(swigCPtr);
    return ret;
  }

  /// <summary>
  /// The key is sent as its int value, and the native boolean for that key is returned as is.
  /// </summary>
  public bool GetKeyData(KeyCode key) {
    bool ret = pelvodexUnmanagedPINVOKE.Keyboard_GetKeyData(swigCPtr, (int)key);
    return ret;
  }

}

}
