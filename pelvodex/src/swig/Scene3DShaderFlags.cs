namespace pelvodex.swig {

/// <summary>
/// Nothing creates shader flags; Scene3D.Create's overload takes them only as a pointer.
/// </summary>
class Scene3DShaderFlags {
  internal static global::System.Runtime.InteropServices.HandleRef getCPtr(Scene3DShaderFlags obj) {
    return new global::System.Runtime.InteropServices.HandleRef(obj, global::System.IntPtr.Zero);
  }
}

}
