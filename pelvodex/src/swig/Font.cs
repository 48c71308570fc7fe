/*
 * Wraps a native font that is created under a graphics manager from a name plus a data pointer and
 * byte size. The font can be queried for its original size and for the length of a given text.
 * Create returns null on a zero native pointer and owns the result until Destroy releases it and
 * zeroes the handle. Two static properties read and write native function pointers for loading and
 * releasing, independent of any font instance.
 */
namespace pelvodex.swig {

class Font : global::System.IDisposable {
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal Font(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static global::System.Runtime.InteropServices.HandleRef getCPtr(Font obj) {
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  public virtual void Dispose() {
    lock(this) {
      global::System.GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// A null manager reaches native code as a zero pointer through GraphicsManager.getCPtr rather
  /// than raising here.
  /// </summary>
  public static Font Create(GraphicsManager manager, string name, global::System.IntPtr data, int size) {
    global::System.IntPtr cPtr = pelvodexUnmanagedPINVOKE.Font_Create(GraphicsManager.getCPtr(manager), name, data, size);
    Font ret = (cPtr == global::System.IntPtr.Zero) ? null : new Font(cPtr, true);
    return ret;
  }

  /// <summary>
  /// Inside the lock, the handle is zeroed and ownership cleared after the native destroy, so later
  /// size or length queries pass a zero pointer.
  /// </summary>
  public void Destroy() {
    lock(this) {
      pelvodexUnmanagedPINVOKE.Font_Destroy(swigCPtr);
      swigCMemOwn = false;
      swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      global::System.GC.SuppressFinalize(this);
    }
  }

  public int GetOriginalFontSize() {
    int ret = pelvodexUnmanagedPINVOKE.Font_GetOriginalFontSize(swigCPtr);
    return ret;
  }

  public int GetTextLength(string text) {
    int ret = pelvodexUnmanagedPINVOKE.Font_GetTextLength(swigCPtr, text);
    return ret;
  }

  /// <summary>
  /// Static, so a value set here applies on the native side as a whole, not to one font. Reading
  /// returns whatever native code currently holds.
  /// </summary>
  public static global::System.IntPtr LoadFunc {
    set {
      pelvodexUnmanagedPINVOKE.Font_LoadFunc_set(value);
    } 
    get {
      global::System.IntPtr ret = pelvodexUnmanagedPINVOKE.Font_LoadFunc_get();
      return ret;
    } 
  }

  public static global::System.IntPtr ReleaseFunc {
    set {
      pelvodexUnmanagedPINVOKE.Font_ReleaseFunc_set(value);
    } 
    get {
      global::System.IntPtr ret = pelvodexUnmanagedPINVOKE.Font_ReleaseFunc_get();
      return ret;
    } 
  }
}

}
