/*
 * Wraps a native 2D sprite renderer through SWIG-generated P/Invoke calls. Create builds the
 * native object, and every other member forwards the stored handle to a native function: depth and
 * scissor settings, cache reset and draw, and requests for rectangles, polygons, text and lines.
 * Destroy is the only member that frees the native object and clears ownership; Dispose only
 * suppresses finalization.
 */
namespace pelvodex.swig {

using System;
using System.Runtime.InteropServices;

internal class SpriteRenderer : IDisposable {
  private HandleRef swigCPtr;
  /// <summary>
  /// Records whether this wrapper created the native object. Create sets it to true and Destroy
  /// clears it.
  /// </summary>
  protected bool swigCMemOwn;

  internal SpriteRenderer(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(SpriteRenderer obj) {
    // A null wrapper yields a zero handle, so native functions receive a null pointer.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  public virtual void Dispose() {
    lock(this) {
      System.GC.SuppressFinalize(this);
    }
  }

  public static SpriteRenderer Create(GraphicsManager manager) {
    IntPtr cPtr = pelvodexUnmanagedPINVOKE.SpriteRenderer_Create(GraphicsManager.getCPtr(manager));
    // A zero pointer from native creation becomes a null return instead of a wrapper around
    // nothing.
    SpriteRenderer ret = (cPtr == IntPtr.Zero) ? null : new SpriteRenderer(cPtr, true);
    return ret;
  }

  public void Destroy() {
    lock(this) {
      pelvodexUnmanagedPINVOKE.SpriteRenderer_Destroy(swigCPtr);
      swigCMemOwn = false;
      // After this, the wrapper holds a zero handle, and every later call passes a null pointer to
      // native code.
      swigCPtr = new HandleRef(null, IntPtr.Zero);
      System.GC.SuppressFinalize(this);
    }
  }

  public float GetDepth() {
    float ret = pelvodexUnmanagedPINVOKE.SpriteRenderer_GetDepth(swigCPtr);
    return ret;
  }

  public void SetDepth(float value) {
    pelvodexUnmanagedPINVOKE.SpriteRenderer_SetDepth(swigCPtr, value);
  }

  public bool GetDepthTest() {
    bool ret = pelvodexUnmanagedPINVOKE.SpriteRenderer_GetDepthTest(swigCPtr);
    return ret;
  }

  public void SetDepthTest(bool value) {
    pelvodexUnmanagedPINVOKE.SpriteRenderer_SetDepthTest(swigCPtr, value);
  }

  public bool GetDepthWrite() {
    bool ret = pelvodexUnmanagedPINVOKE.SpriteRenderer_GetDepthWrite(swigCPtr);
    return ret;
  }

  public void SetDepthWrite(bool value) {
    pelvodexUnmanagedPINVOKE.SpriteRenderer_SetDepthWrite(swigCPtr, value);
  }

  public void ResetCache() {
    pelvodexUnmanagedPINVOKE.SpriteRenderer_ResetCache(swigCPtr);
  }

  public void DrawCache() {
    pelvodexUnmanagedPINVOKE.SpriteRenderer_DrawCache(swigCPtr);
  }

  public void SetScissorRect(ref RectI rect) {
    pelvodexUnmanagedPINVOKE.SpriteRenderer_SetScissorRect(swigCPtr, ref rect);
  }

  public void RequestRectangle(ref SpriteRendererRectangleParamater param) {
    // The two RequestRectangle overloads differ only in parameter type and map to separate native
    // entry points, __SWIG_0 and __SWIG_1.
    pelvodexUnmanagedPINVOKE.SpriteRenderer_RequestRectangle__SWIG_0(swigCPtr, ref param);
  }

  public void RequestRectangle(ref SpriteRendererRectangleParamaterEx1 param) {
    pelvodexUnmanagedPINVOKE.SpriteRenderer_RequestRectangle__SWIG_1(swigCPtr, ref param);
  }

  public void RequestPolygon(ref Polygon2DParamater param) {
    pelvodexUnmanagedPINVOKE.SpriteRenderer_RequestPolygon(swigCPtr, ref param);
  }

  public unsafe void RequestPolygons(Polygon2DParamater[] arg0, int count) {
    // fixed pins the array so the garbage collector cannot move it during the native call. A null
    // or empty array yields a null pointer. Native code is given count on its own, so count must
    // not exceed the array length.
    fixed ( Polygon2DParamater* swig_ptrTo_arg0 = arg0 ) {
      pelvodexUnmanagedPINVOKE.SpriteRenderer_RequestPolygons(swigCPtr, (IntPtr)swig_ptrTo_arg0, count);
    }
  }

  public void RequestText(string text, ref SpriteRendererTextParamater param, Font font) {
    // The font is converted with Font.getCPtr, so a null font reaches native code as a null
    // pointer.
    pelvodexUnmanagedPINVOKE.SpriteRenderer_RequestText(swigCPtr, text, ref param, Font.getCPtr(font));
  }

  public void RequestLine(ref SpriteRendererLineParamater param) {
    pelvodexUnmanagedPINVOKE.SpriteRenderer_RequestLine(swigCPtr, ref param);
  }

}

}
