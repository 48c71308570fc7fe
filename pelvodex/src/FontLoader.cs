/*
 * Supplies native code with file-reading callbacks. Initialize turns two static methods into
 * function pointers stored on the swig Font and EffectCommon types. Native code calls the load
 * callback to get a pinned byte buffer, and later calls the release callback to unpin it. The
 * GCHandle passed back as userData links each release to its load. Font files are resolved
 * relative to the directory of LoadingFontPath, while effect file names are used as given.
 */
using System;
using System.Runtime.InteropServices;

namespace pelvodex
{
    internal class FontLoader
    {
        private static int LoadFontFunc(
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]string filename,
            out IntPtr buffer,
            out int size, 
            out IntPtr userData)
        {
            // LoadingFontPath is read when the callback runs, so it must hold the path of the font
            // being loaded. For "fonts/a.dat", a request for "b.png" reads "fonts/b.png".
            string DirectoryPath = System.IO.Path.GetDirectoryName(LoadingFontPath) + "/";

            byte[] data = null;
            if (FileManager.Exists(DirectoryPath + filename))
            {
                data = FileManager.ReadAllBytes(DirectoryPath + filename);
            }

            if (data == null)
            {
                buffer = new System.IntPtr();
                size = 0;
                userData = new System.IntPtr();
                return 0;
            }

            // Pinning keeps the array from moving while native code reads through buffer. The
            // handle stays allocated until the release callback frees it.
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            buffer = handle.AddrOfPinnedObject();
            size = data.Length;
            userData = GCHandle.ToIntPtr(handle);

            return 1;
        }

        private static void ReleaseFontFunc(
            IntPtr buffer,
            int size,
            IntPtr userData)
        {
            GCHandle.FromIntPtr(userData).Free();
        }

        internal static void Initialize()
        {
            LoadFontFunc LoadFontFuncDel = LoadFontFunc;
            ReleaseFontFunc ReleaseFontFuncDel = ReleaseFontFunc;

            // The GCHandles keep the delegates from being collected. Native code holds only the
            // function pointers, and those stop being valid if their delegate is collected.
            handleLoadFunc = GCHandle.Alloc(LoadFontFuncDel);
            handleReleaseFunc = GCHandle.Alloc(ReleaseFontFuncDel);
            
            pelvodex.swig.Font.LoadFunc = Marshal.GetFunctionPointerForDelegate(LoadFontFuncDel);
            pelvodex.swig.Font.ReleaseFunc = Marshal.GetFunctionPointerForDelegate(ReleaseFontFuncDel);
        }

        internal static void FinalizeLoader()
        {
            handleLoadFunc.Free();
            handleReleaseFunc.Free();
        }

        private static GCHandle handleLoadFunc;
        private static GCHandle handleReleaseFunc;

        internal static string LoadingFontPath = string.Empty;
    }

    internal class EffectLoader
    {
        private static int LoadEffectFunc(
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]string filename,
            out IntPtr buffer,
            out int size,
            out IntPtr userData)
        {
            if (!FileManager.Exists(filename))
            {
                buffer = new System.IntPtr();
                size = 0;
                userData = new System.IntPtr();
                return 0;
            }

            byte[] data = FileManager.ReadAllBytes(filename);
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            buffer = handle.AddrOfPinnedObject();
            size = data.Length;
            userData = GCHandle.ToIntPtr(handle);

            return 1;
        }

        private static void ReleaseEffectFunc(
            IntPtr buffer,
            int size,
            IntPtr userData)
        {
            // The loader's failure path hands out a zero userData, and this return skips freeing a
            // handle that was never allocated.
            if (userData == IntPtr.Zero) return;
            GCHandle.FromIntPtr(userData).Free();
        }

        internal static void Initialize()
        {
            LoadEffectFunc LoadEffectFuncDel = LoadEffectFunc;
            ReleaseEffectFunc ReleaseEffectFuncDel = ReleaseEffectFunc;

            handleLoadFunc = GCHandle.Alloc(LoadEffectFuncDel);
            handleReleaseFunc = GCHandle.Alloc(ReleaseEffectFuncDel);

            pelvodex.swig.EffectCommon.LoadTextureFileFunc = Marshal.GetFunctionPointerForDelegate(LoadEffectFuncDel);
            pelvodex.swig.EffectCommon.ReleaseTextureFileFunc = Marshal.GetFunctionPointerForDelegate(ReleaseEffectFuncDel);
        }

        internal static void FinalizeLoader()
        {
            // EffectCommon is released first, while the callback delegates are still held by their
            // handles.
            pelvodex.swig.EffectCommon.Release();
            handleLoadFunc.Free();
            handleReleaseFunc.Free();
        }

        private static GCHandle handleLoadFunc;
        private static GCHandle handleReleaseFunc;
    }
}
