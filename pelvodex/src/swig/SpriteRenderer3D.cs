/*
 * Wraps a native 3D sprite renderer through SWIG-generated P/Invoke calls. Create builds the
 * native object and wraps it, and every other method forwards the stored handle and its arguments
 * to the matching native function. Destroy is the only member that frees the native object;
 * Dispose only suppresses finalization.
 */
namespace pelvodex.swig {

using System;
using System.Runtime.InteropServices;

internal class SpriteRenderer3D : DrawingObject3D {
  /// <summary>
  /// HandleRef ties the native pointer to this wrapper, so the wrapper stays alive for the duration
  /// of each native call.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// The base class receives the pointer converted by SpriteRenderer3D_SWIGUpcast, while this class
  /// keeps the raw pointer for its own calls.
  /// </summary>
  internal SpriteRenderer3D(IntPtr cPtr, bool cMemoryOwn) : base(pelvodexUnmanagedPINVOKE.SpriteRenderer3D_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(SpriteRenderer3D obj) {
    // A null wrapper yields a zero handle, so native functions receive a null pointer instead of
    // the call throwing.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  public override void Dispose() {
    lock(this) {
      System.GC.SuppressFinalize(this);
    }
  }

  public static SpriteRenderer3D Create(GraphicsManager manager, SpriteRenderer3DStage stage, int priority) {
    IntPtr cPtr = pelvodexUnmanagedPINVOKE.SpriteRenderer3D_Create(GraphicsManager.getCPtr(manager), stage, priority);
    // A zero pointer from native creation becomes a null return, so callers must check for null.
    SpriteRenderer3D ret = (cPtr == IntPtr.Zero) ? null : new SpriteRenderer3D(cPtr, true);
    return ret;
  }

  public void Destroy() {
    lock(this) {
      pelvodexUnmanagedPINVOKE.SpriteRenderer3D_Destroy(swigCPtr);
      // Clears the inherited ownership flag and zeroes the handle, so any later call on this
      // wrapper passes a null pointer to native code.
      swigCMemOwn = false;
      swigCPtr = new HandleRef(null, IntPtr.Zero);
      System.GC.SuppressFinalize(this);
    }
  }

  public void ResetCache() {
    pelvodexUnmanagedPINVOKE.SpriteRenderer3D_ResetCache(swigCPtr);
  }

  public void RequestPolygon(ref Vector3D dstUL, ref Vector3D dstUR, ref Vector3D dstLL, ref Vector3D dstLR, ref Color color, ref RectF src, Texture texture, bool isFilterEnable, bool isRepeatEnable, AlphaBlend alphaBlend) {
    // The texture is converted with Texture.getCPtr, so a null texture is passed as a null
    // pointer.
    pelvodexUnmanagedPINVOKE.SpriteRenderer3D_RequestPolygon(swigCPtr, ref dstUL, ref dstUR, ref dstLL, ref dstLR, ref color, ref src, Texture.getCPtr(texture), isFilterEnable, isRepeatEnable, alphaBlend);
  }

  public void SetZFuncReverse(bool value) {
    pelvodexUnmanagedPINVOKE.SpriteRenderer3D_SetZFuncReverse(swigCPtr, value);
  }

  public void SetColorMode(bool value) {
    pelvodexUnmanagedPINVOKE.SpriteRenderer3D_SetColorMode(swigCPtr, value);
  }

  public void SetDepthWrite(bool value) {
    pelvodexUnmanagedPINVOKE.SpriteRenderer3D_SetDepthWrite(swigCPtr, value);
  }

  public void SetDepthTest(bool value) {
    pelvodexUnmanagedPINVOKE.SpriteRenderer3D_SetDepthTest(swigCPtr, value);
  }

  public void SetEnableMaterialSort(bool value) {
    pelvodexUnmanagedPINVOKE.SpriteRenderer3D_SetEnableMaterialSort(swigCPtr, value);
  }

  public void SetColor(ref Color color) {
    pelvodexUnmanagedPINVOKE.SpriteRenderer3D_SetColor(swigCPtr, ref color);
  }

}

}
