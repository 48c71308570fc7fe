/*
 * Wraps a native model instance created from a Model3D under a graphics manager. Callers place it
 * with position, scale and rotation vectors, and read or change per-index vertex colors and UV
 * offsets. Create returns null when the engine gives back a zero pointer. Destroy releases the
 * native object and leaves the wrapper holding a zero handle.
 */
using System;
using System.Runtime.InteropServices;

namespace pelvodex.swig
{
using global::System;
using global::System.Runtime.InteropServices;

internal class ModelObject3D : DrawingObject3D {
  private HandleRef swigCPtr;

  /// <summary>
  /// The base receives the upcast pointer and this class keeps the derived one; both refer to the
  /// same native object.
  /// </summary>
  internal ModelObject3D(IntPtr cPtr, bool cMemoryOwn) : base(pelvodexUnmanagedPINVOKE.ModelObject3D_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ModelObject3D obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  public override void Dispose() {
    lock(this) {
      System.GC.SuppressFinalize(this);
    }
  }

  public static ModelObject3D Create(GraphicsManager manager, Model3D model) {
    IntPtr cPtr = pelvodexUnmanagedPINVOKE.ModelObject3D_Create(GraphicsManager.getCPtr(manager), Model3D.getCPtr(model));
    ModelObject3D ret = (cPtr == IntPtr.Zero) ? null : new ModelObject3D(cPtr, true);
    return ret;
  }

  public void Destroy() {
    lock(this) {
      pelvodexUnmanagedPINVOKE.ModelObject3D_Destroy(swigCPtr);
      swigCMemOwn = false;
      swigCPtr = new HandleRef(null, IntPtr.Zero);
      System.GC.SuppressFinalize(this);
    }
  }

  public void SetPosition(ref Vector3D pos) {
    pelvodexUnmanagedPINVOKE.ModelObject3D_SetPosition(swigCPtr, ref pos);
  }

  public void SetScale(ref Vector3D scale) {
    pelvodexUnmanagedPINVOKE.ModelObject3D_SetScale(swigCPtr, ref scale);
  }

  public void SetRotation(ref Vector3D rotation) {
    pelvodexUnmanagedPINVOKE.ModelObject3D_SetRotation(swigCPtr, ref rotation);
  }

  /// <summary>
  /// The count comes from the native model, and the indexed methods below pass ind straight to the
  /// native call without checking it here.
  /// </summary>
  public int GetMaterialCount() {
    int ret = pelvodexUnmanagedPINVOKE.ModelObject3D_GetMaterialCount(swigCPtr);
    return ret;
  }

  /// <summary>
  /// The getters return void and deliver their result by filling the ref argument the caller
  /// supplies.
  /// </summary>
  public void GetVertexColor(int ind, ref Color color) {
    pelvodexUnmanagedPINVOKE.ModelObject3D_GetVertexColor(swigCPtr, ind, ref color);
  }

  public void GetUVOffset(int ind, ref Vector2D uv) {
    pelvodexUnmanagedPINVOKE.ModelObject3D_GetUVOffset(swigCPtr, ind, ref uv);
  }

  public void SetVertexColor(int ind, ref Color color) {
    pelvodexUnmanagedPINVOKE.ModelObject3D_SetVertexColor(swigCPtr, ind, ref color);
  }

  public void SetUVOffset(int ind, ref Vector2D uv) {
    pelvodexUnmanagedPINVOKE.ModelObject3D_SetUVOffset(swigCPtr, ind, ref uv);
  }

}

}
