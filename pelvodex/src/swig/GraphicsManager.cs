/*
 * Wraps a native graphics-manager pointer. The constructor stores it in a HandleRef, and getCPtr
 * hands that handle to the P/Invoke layer, giving a zero handle for null. Clear and the two
 * shader-model queries pass it to pelvodexUnmanagedPINVOKE.
 */
namespace pelvodex.swig {

class GraphicsManager : global::System.IDisposable {
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal GraphicsManager(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    // HandleRef keeps this wrapper reachable for as long as a native call that receives swigCPtr
    // is running.
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static global::System.Runtime.InteropServices.HandleRef getCPtr(GraphicsManager obj) {
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  public virtual void Dispose() {
    lock(this) {
      global::System.GC.SuppressFinalize(this);
    }
  }

  public void Clear(bool isColorTarget, bool isDepthTarget, ref Color color) {
    pelvodexUnmanagedPINVOKE.GraphicsManager_Clear(swigCPtr, isColorTarget, isDepthTarget, ref color);
  }

  public bool IsSupportVertexShader3() {
    bool ret = pelvodexUnmanagedPINVOKE.GraphicsManager_IsSupportVertexShader3(swigCPtr);
    return ret;
  }

  public bool IsSupportPixelShader3() {
    bool ret = pelvodexUnmanagedPINVOKE.GraphicsManager_IsSupportPixelShader3(swigCPtr);
    return ret;
  }

}

}
