/*
 * Wraps a native input-method object created from a Core and exposes its state to managed code.
 * That state covers whether input is enabled, the committed string, the composition string with
 * its cursor and per-index attributes, and the candidate list with its selection. Strings cross
 * the boundary as UTF-16 pointers and are copied into managed strings, and every member is
 * virtual. Destroy releases the native object and zeros the pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace pelvodex.swig {

internal class InputMethod : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal InputMethod(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(InputMethod obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// The finalizer only calls Dispose, which suppresses finalization; it does not release the
  /// native object.
  /// </summary>
  ~InputMethod() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      GC.SuppressFinalize(this);
    }
  }

  public static InputMethod Create(Core core) {
    IntPtr cPtr = pelvodexUnmanagedPINVOKE.InputMethod_Create(Core.getCPtr(core));
    InputMethod ret = (cPtr == IntPtr.Zero) ? null : new InputMethod(cPtr, true);
    return ret;
  }

  /// <summary>
  /// Under the lock, frees the native object first, then zeros the pointer and clears ownership, so
  /// later calls pass a null pointer.
  /// </summary>
  public virtual void Destroy() {
    lock(this) {
      pelvodexUnmanagedPINVOKE.InputMethod_Destroy(swigCPtr);
      swigCMemOwn = false;
      swigCPtr = new HandleRef(null, IntPtr.Zero);
      GC.SuppressFinalize(this);
    }
  }

  public virtual bool GetEnable() {
    bool ret = pelvodexUnmanagedPINVOKE.InputMethod_GetEnable(swigCPtr);
    return ret;
  }

  public virtual void SetEnable(bool enable) {
    pelvodexUnmanagedPINVOKE.InputMethod_SetEnable(swigCPtr, enable);
  }

  public virtual bool IsInputMethodMode() {
    bool ret = pelvodexUnmanagedPINVOKE.InputMethod_IsInputMethodMode(swigCPtr);
    return ret;
  }

  /// <summary>
  /// PtrToStringUni reads up to the first null character and returns null when the native side
  /// returns a zero pointer. GetCompositionString and GetCandidate behave the same way.
  /// </summary>
  public virtual string GetString() {
    string ret = System.Runtime.InteropServices.Marshal.PtrToStringUni(pelvodexUnmanagedPINVOKE.InputMethod_GetString(swigCPtr));
    return ret;
  }

  public virtual void SetString(string str) {
    pelvodexUnmanagedPINVOKE.InputMethod_SetString(swigCPtr, str);
  }

  public virtual bool IsComposing() {
    bool ret = pelvodexUnmanagedPINVOKE.InputMethod_IsComposing(swigCPtr);
    return ret;
  }

  public virtual string GetCompositionString() {
    string ret = System.Runtime.InteropServices.Marshal.PtrToStringUni(pelvodexUnmanagedPINVOKE.InputMethod_GetCompositionString(swigCPtr));
    return ret;
  }

  /// <summary>
  /// ind is passed to native code unchecked, and the native result is returned as is.
  /// </summary>
  public virtual int GetCompositionCursor(int ind) {
    int ret = pelvodexUnmanagedPINVOKE.InputMethod_GetCompositionCursor(swigCPtr, ind);
    return ret;
  }

  /// <summary>
  /// The native int is cast to eImCursorAttribute without a range check.
  /// GetCompositionAttributeCount gives the number of attributes as a uint.
  /// </summary>
  public virtual eImCursorAttribute GetCompositionAttribute(int ind) {
    eImCursorAttribute ret = (eImCursorAttribute)pelvodexUnmanagedPINVOKE.InputMethod_GetCompositionAttribute(swigCPtr, ind);
    return ret;
  }

  public virtual uint GetCompositionAttributeCount() {
    uint ret = pelvodexUnmanagedPINVOKE.InputMethod_GetCompositionAttributeCount(swigCPtr);
    return ret;
  }

  public virtual bool IsOpenedCandidate() {
    bool ret = pelvodexUnmanagedPINVOKE.InputMethod_IsOpenedCandidate(swigCPtr);
    return ret;
  }

  /// <summary>
  /// ind selects one entry of the candidate list, whose size and current selection come from
  /// GetCandidateCount and GetSelectedCandidateIndex.
  /// </summary>
  public virtual string GetCandidate(int ind) {
    string ret = System.Runtime.InteropServices.Marshal.PtrToStringUni(pelvodexUnmanagedPINVOKE.InputMethod_GetCandidate(swigCPtr, ind));
    return ret;
  }

  public virtual int GetSelectedCandidateIndex() {
    int ret = pelvodexUnmanagedPINVOKE.InputMethod_GetSelectedCandidateIndex(swigCPtr);
    return ret;
  }

  public virtual int GetCandidateCount() {
    int ret = pelvodexUnmanagedPINVOKE.InputMethod_GetCandidateCount(swigCPtr);
    return ret;
  }

  public virtual int GetCursorPosition() {
    int ret = pelvodexUnmanagedPINVOKE.InputMethod_GetCursorPosition(swigCPtr);
    return ret;
  }

  /// <summary>
  /// Returns the native success flag unchanged.
  /// </summary>
  public virtual bool SetCursorPosition(int pos) {
    bool ret = pelvodexUnmanagedPINVOKE.InputMethod_SetCursorPosition(swigCPtr, pos);
    return ret;
  }

  public virtual bool SetIMEStatus(bool value) {
    bool ret = pelvodexUnmanagedPINVOKE.InputMethod_SetIMEStatus(swigCPtr, value);
    return ret;
  }

}

}
