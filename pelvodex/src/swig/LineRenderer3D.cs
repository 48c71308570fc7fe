/*
 * Wraps a native line renderer that belongs to a graphics manager and sits in a render stage at a
 * given priority. It draws line segments queued through RequestLine. Instances come only from
 * Create, and Destroy releases the native object. The other methods forward to the native side
 * through the stored handle.
 */
using System;
using System.Runtime.InteropServices;

namespace pelvodex.swig
{
using global::System;
using global::System.Runtime.InteropServices;

internal class LineRenderer3D : DrawingObject3D {
  private HandleRef swigCPtr;

  /// <summary>
  /// The base class receives the upcast pointer while this class keeps the original one, so each
  /// level calls the native side with its own view of the same object.
  /// </summary>
  internal LineRenderer3D(IntPtr cPtr, bool cMemoryOwn) : base(pelvodexUnmanagedPINVOKE.LineRenderer3D_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(LineRenderer3D obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  public override void Dispose() {
    lock(this) {
      System.GC.SuppressFinalize(this);
    }
  }

  public static LineRenderer3D Create(GraphicsManager manager, SpriteRenderer3DStage stage, int priority) {
    IntPtr cPtr = pelvodexUnmanagedPINVOKE.LineRenderer3D_Create(GraphicsManager.getCPtr(manager), stage, priority);
    // A zero pointer from the engine yields null, so callers must check the result; a non-null
    // wrapper is marked as owning its native object.
    LineRenderer3D ret = (cPtr == IntPtr.Zero) ? null : new LineRenderer3D(cPtr, true);
    return ret;
  }

  public void Destroy() {
    lock(this) {
      pelvodexUnmanagedPINVOKE.LineRenderer3D_Destroy(swigCPtr);
      // Ownership is cleared and the handle zeroed only after the native destroy, so any later
      // call on this wrapper passes a zero handle.
      swigCMemOwn = false;
      swigCPtr = new HandleRef(null, IntPtr.Zero);
      System.GC.SuppressFinalize(this);
    }
  }

  public override DrawingObject3DType GetType() {
    DrawingObject3DType ret = pelvodexUnmanagedPINVOKE.LineRenderer3D_GetType(swigCPtr);
    return ret;
  }

  public SpriteRenderer3DStage GetStage() {
    SpriteRenderer3DStage ret = pelvodexUnmanagedPINVOKE.LineRenderer3D_GetStage(swigCPtr);
    return ret;
  }

  public int GetPriority() {
    int ret = pelvodexUnmanagedPINVOKE.LineRenderer3D_GetPriority(swigCPtr);
    return ret;
  }

  public void ResetCache() {
    pelvodexUnmanagedPINVOKE.LineRenderer3D_ResetCache(swigCPtr);
  }

  public void RequestLine(ref Vector3D startPos, ref Vector3D endPos, ref Color startColor, ref Color endColor, AlphaBlend alphaBlend) {
    pelvodexUnmanagedPINVOKE.LineRenderer3D_RequestLine(swigCPtr, ref startPos, ref endPos, ref startColor, ref endColor, alphaBlend);
  }

}

}
