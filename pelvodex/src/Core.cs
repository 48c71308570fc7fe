/*
 * Static engine control that creates a native core, either as its own window or bound to an
 * existing window handle, then wires managed callbacks into it and drives each frame. A host loop
 * calls DoEvent and, while it returns true, Update. DoEvent applies a pending resize, polls the
 * native window, paces the frame and refreshes input and sound. Update advances graphics and
 * scenes, renders and carries out a pending exit. Resize, InsertTime and Exit only record state
 * that the next DoEvent or Update consumes, and FinalizeCore tears everything down and demands
 * that no tracked objects remain.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;

namespace pelvodex
{
    [SuppressUnmanagedCodeSecurity]
    public partial class Core
    {
        [DllImport("User32.DLL")]
        public static extern System.IntPtr GetActiveWindow();

        [DllImport("User32.DLL")]
        public static extern System.IntPtr GetForegroundWindow();

        [DllImport("dwmapi.dll")]
        private static extern uint DwmEnableComposition(uint compositionAction);


        /// <summary>
        /// Arguments for DwmEnableComposition that turn desktop composition off or on.
        /// </summary>
        const uint DWM_EC_DISABLECOMPOSITION = 0;
        const uint DWM_EC_ENABLECOMPOSITION = 1;


        /// <summary>
        /// Signature the native side calls to read a file; on success buffer points at pinned
        /// bytes, and userData carries the GCHandle that ReleaseFile later frees.
        /// </summary>
        delegate void LoadFileFunc([MarshalAs(UnmanagedType.LPWStr)]string filename, out System.IntPtr buffer, out int size, out System.IntPtr userData);
        delegate void ReleaseFileFunc(System.IntPtr buffer, int size, System.IntPtr userData);

        /// <summary>
        /// Keep the callback delegates reachable while native code holds function pointers to them,
        /// so the GC cannot collect them under a live pointer; they are freed in FinalizeCore only
        /// after the native core is destroyed.
        /// </summary>
        static System.Runtime.InteropServices.GCHandle handleOnLostDeviceFunc;
        static System.Runtime.InteropServices.GCHandle handleOnResetDeviceFunc;
        static System.Runtime.InteropServices.GCHandle handleFileLoadFunc;
        static System.Runtime.InteropServices.GCHandle handleFileReleaseFunc;

        /// <summary>
        /// Set by Exit and acted on at the end of Update; it is never reset, so every later Update
        /// calls InternalCore.Exit again.
        /// </summary>
        static bool doExit = false;
        /// <summary>
        /// When non-null, Update rethrows this on its own thread right after SceneManager.Update.
        /// </summary>
        static System.Exception updateWorkerException = null;

        /// <summary>
        /// Pending resize recorded by Resize and applied at the start of the next DoEvent, so the
        /// native resize always happens inside the frame loop.
        /// </summary>
        static bool hasResizeEvent = false;
        static Point2D resizedSize = new Point2D();

        /// <summary>
        /// Extra time passed to ControlFPS on the next frame only; repeated InsertTime calls before
        /// that frame overwrite rather than add, and it returns to 0 once used.
        /// </summary>
        static int insertedTime_ = 0;

        /// <summary>
        /// Get an information on whther the window is active.
        /// </summary>
        public static bool IsWindowActive { get; private set; } = false;

        /// <summary>
        /// Get or set an value on whether to draw a screen.
        /// If this is true when creating a rendering buffer.
        /// </summary>
        public static bool IsRendering { get; set; } = false;

        /// <summary>
        /// Get a current FPS.
        /// </summary>
        public static float FPS
        {
            get
            {
                return InternalCore.GetFPS();
            }
        }

        /// <summary>
        /// Get or set a target fps.
        /// </summary>
        public static int TargetFPS
        {
            get
            {
                return InternalCore.GetTargetFPS();
            }
            set
            {
                InternalCore.SetTargetFPS(value);
            }
        }

        /// <summary>
        /// Get a size of a screen.
        /// </summary>
        public static Point2D DisplaySize { get; private set; } = new Point2D();

        /// <summary>
        /// Get a handle to form.
        /// </summary>
        public static System.IntPtr WindowHandle
        {
            get
            {
                return InternalCore.GetWindowHandle();
            }
        }

        /// <summary>
        /// Get an information whether a window is moving.
        /// </summary>
        public static bool IsWindowMoving
        {
            get
            {
                return InternalCore.IsWindowMoving();
            }
        }

        /// <summary>
        /// Get an information whether FullScreenMode.
        /// </summary>
        public static bool IsFullScreenMode
        {
            get
            {
                return InternalCore.IsFullScreen();
            }
        }

        public static IEnumerable<Scene> AllScenes
        {
            get
            {
                return SceneManager.AllScenes;
            }
        }

        /// <summary>
        /// Get an information whether a core is initialized.
        /// </summary>
        public static bool IsInitialized { get; private set; } = false;

        /// <summary>
        /// Create an instance of Core.
        /// </summary>
        public static bool Initialize(string applicationName, Point2D displaySize, bool isFullscreen)
        {
            InternalCore = pelvodex.swig.Core.Create(applicationName, isFullscreen, displaySize.X, displaySize.Y);
            if (InternalCore == null) return false;

            Initialize(displaySize.X, displaySize.Y);

            return true;
        }

        /// <summary>
        /// Create an instance of Core.
        /// </summary>
        public static bool Initialize(System.Windows.Forms.Control control)
        {
            // The control's size at this moment becomes the display size; later size changes must
            // go through Resize.
            InternalCore = pelvodex.swig.Core.Create(control.Handle, control.Width, control.Height);
            if (InternalCore == null) return false;

            Initialize(control.Width, control.Height);

            return true;
        }

        /// <summary>
        /// Create an instance of Core.
        /// </summary>
        public static bool Initialize(IntPtr handle, int width, int height)
        {
            InternalCore = pelvodex.swig.Core.Create(handle, width, height);
            if (InternalCore == null) return false;

            Initialize(width, height);

            return true;
        }

        /// <summary>
        /// Shared setup for every overload; it must run after InternalCore is assigned, because the
        /// input managers and the graphics manager are taken from it.
        /// </summary>
        static void Initialize(int width, int height)
        {
            IsRendering = true;
            IsInitialized = true;
            DisplaySize = new Point2D(width, height);
            GraphicsManager = InternalCore.GetGraphicsManager();

            Mouse.Initialize(InternalCore);
            Keyborad.Initialize(InternalCore);
            Joystick.Initialize(InternalCore);
            InputMethod.Initialize(InternalCore);
            SoundManager.Initialize();
            pelvodex.GraphicsManager.Initialize();

            // A normal (unpinned) GCHandle is enough here, since it only keeps the delegate alive;
            // the function pointer is what native code stores.
            handleFileLoadFunc = GCHandle.Alloc(new LoadFileFunc(Core.LoadFile));
            handleFileReleaseFunc = GCHandle.Alloc(new ReleaseFileFunc(Core.ReleaseFile));
            InternalCore.SetLoadFileFunc(Marshal.GetFunctionPointerForDelegate(handleFileLoadFunc.Target as Delegate));
            InternalCore.SetReleaseFileFunc(Marshal.GetFunctionPointerForDelegate(handleFileReleaseFunc.Target as Delegate));

            // The lambdas forward native device-lost and device-reset notices to the scenes.
            handleOnLostDeviceFunc = GCHandle.Alloc(new System.Action(() => { OnLostDevice(); }));
            handleOnResetDeviceFunc = GCHandle.Alloc(new System.Action(() => { OnResetDevice(); }));
            InternalCore.SetLostDeviceFunc(Marshal.GetFunctionPointerForDelegate(handleOnLostDeviceFunc.Target as Delegate));
            InternalCore.SetResetDeviceFunc(Marshal.GetFunctionPointerForDelegate(handleOnResetDeviceFunc.Target as Delegate));
        }

        /// <summary>
        /// Delete all instance.
        /// </summary>
        public static void FinalizeCore()
        {
            // Throws before a successful Initialize or on a second call, since InternalCore is
            // cleared at the end.
            if (InternalCore == null) throw new Exception();

            // Scenes go first so the objects they held become unreachable; the Collect,
            // WaitForPendingFinalizers, Collect sequence runs their finalizers and then collects
            // whatever those finalizers released before Collector.Clear.
            SceneManager.FinalizeManager();

            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            System.GC.Collect();

            Collector.Clear();

            pelvodex.GraphicsManager.FinalizeManager();
            SoundManager.FinalizeManager();

            InputMethod.FinalizeInputMethod();
            Keyborad.FinalizeKeyboard();
            Mouse.FinalizeMouse();
            Joystick.FinalizeJoystick();

            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            System.GC.Collect();
            Collector.Clear();

            // Anything still tracked at this point counts as a leak; with three objects left the
            // message reads "Object exists.(3)", and the throw leaves the native core and callback
            // handles alive.
            if (Collector.WeakObjectCount != 0) throw new Exception($"WeakObject exists.({Collector.WeakObjectCount})");

            if (Collector.Count != 0) throw new Exception($"Object exists.({Collector.Count})");

            // The native core is destroyed before the handles are freed, so no callback can fire
            // into a released delegate.
            InternalCore.Destroy();
            InternalCore = null;

            handleFileLoadFunc.Free();
            handleFileReleaseFunc.Free();

            handleOnLostDeviceFunc.Free();
            handleOnResetDeviceFunc.Free();

            Collector.StoppedApplication = true;

            Collector.Clear();
        }

        /// <summary>
        /// Execute an event
        /// if it is necessary to update, return true.
        /// </summary>
        public static bool DoEvent()
        {
            if (InternalCore == null) throw new Exception();

            // Recomputed on every call by comparing the foreground window with the engine's
            // window.
            IsWindowActive = GetForegroundWindow() == WindowHandle;

            // The queued size is applied before native event processing, so this frame already
            // runs at the new size.
            if (hasResizeEvent)
            {
                hasResizeEvent = false;
                InternalCore.Resize(resizedSize.X, resizedSize.Y);
                DisplaySize = resizedSize;
            }

            // When this is false, pacing, FPS measurement, input and sound are all skipped, and
            // the caller should not run Update.
            var needsUpdate = InternalCore.DoEvent();

            if (needsUpdate)
            {
                // Pacing uses any time added by InsertTime, and the FPS reading is taken right
                // after it.
                InternalCore.ControlFPS(insertedTime_);
                InternalCore.ComputeFPS();

                insertedTime_ = 0;

                InternalCore.DoEventOthers();

                // Input is refreshed after the other native events, so Update sees this frame's
                // state.
                Mouse.Update();
                Keyborad.Update();
                Joystick.Update();

                SoundManager.Update();
            }

            return needsUpdate;
        }

        public static void InsertTime(int insertedTime)
        {
            insertedTime_ = insertedTime;
        }

        /// <summary>
        /// Update all instance.
        /// </summary>
        public static void Update()
        {
            pelvodex.GraphicsManager.Update();
            pelvodex.Collector.Update(16);
            // The order is StartUpdate, Update, EndUpdate; a rethrown worker exception skips
            // EndUpdate and rendering.
            SceneManager.StartUpdate();
            SceneManager.Update();

            if (updateWorkerException != null) throw updateWorkerException;
            updateWorkerException = null;

            SceneManager.EndUpdate();

            // Initialize turns this on; while it is false, scenes still update but nothing is
            // drawn.
            if (IsRendering)
            {
                SceneManager.Rendering();
            }

            // The exit request is carried out only after this frame has updated and rendered.
            if (doExit)
            {
                InternalCore.Exit();
            }
        }

        /// <summary>
        /// Exit this application.
        /// </summary>
        public static void Exit()
        {
            // Only records the request; Update acts on it.
            if (InternalCore == null) throw new Exception();
            doExit = true;
        }

        /// <summary>
        /// Change a window type to fullscreen or window.
        /// </summary>
        public static void ChangeScreenMode()
        {
            InternalCore.ChangeScreenMode();
        }

        public static void AddScene(Scene scene)
        {
            SceneManager.AddScene(scene);
        }

        /// <summary>
        /// Returns false if the P/Invoke itself throws, for example with DllNotFoundException where
        /// dwmapi.dll is absent; the HRESULT is ignored, so true only means the call was made.
        /// </summary>
        public static bool ChangeEnableComposition(bool enable)
        {
            try
            {
                if (enable)
                {
                    DwmEnableComposition(DWM_EC_ENABLECOMPOSITION);
                }
                else
                {
                    DwmEnableComposition(DWM_EC_DISABLECOMPOSITION);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Only queues the size; the last call before the next DoEvent wins.
        /// </summary>
        public static void Resize(Point2D size)
        {
            hasResizeEvent = true;
            resizedSize = size;
        }

        private static void OnLostDevice()
        {
            SceneManager.OnLostDevice();
        }

        private static void OnResetDevice()
        {
            SceneManager.OnResetDevice();
        }

        /// <summary>
        /// A missing or unreadable file is reported as a zero buffer, size 0 and zero userData;
        /// otherwise the bytes are pinned so the GC cannot move them while native code reads, and
        /// the handle itself goes back as userData.
        /// </summary>
        private static void LoadFile([MarshalAs(UnmanagedType.LPWStr)]string filename, out System.IntPtr buffer, out int size, out System.IntPtr userData)
        {
            if (!FileManager.Exists(filename)) { buffer = System.IntPtr.Zero; size = 0; userData = IntPtr.Zero; return; }
            var bytes = FileManager.ReadAllBytes(filename);

            if (bytes == null) { buffer = System.IntPtr.Zero; size = 0; userData = IntPtr.Zero; return; }
            var handle = System.Runtime.InteropServices.GCHandle.Alloc(bytes, System.Runtime.InteropServices.GCHandleType.Pinned);

            buffer = handle.AddrOfPinnedObject();
            size = bytes.Length;
            userData = GCHandle.ToIntPtr(handle);
        }

        private static void ReleaseFile(System.IntPtr buffer, int size, System.IntPtr userData)
        {
            // Only userData is used; it must come from a successful LoadFile and be released
            // exactly once, or the array stays pinned.
            GCHandle.FromIntPtr(userData).Free();
        }
    }
}
