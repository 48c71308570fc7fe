/*
 * Static wrapper over a single native joystick object. Initialize must run before any query.
 * FinalizeJoystick destroys the object and clears the field, after which the queries need
 * Initialize again. Queries pass the joystick index and the button or axis number straight to the
 * native object.
 */
using pelvodex.swig;

namespace pelvodex
{
    public class Joystick
    {
        private static pelvodex.swig.Joystick joystick = null;

        internal static void Initialize(pelvodex.swig.Core core)
        {
            joystick = pelvodex.swig.Joystick.Create(core);
        }

        internal static void FinalizeJoystick()
        {
            joystick.Destroy();
            joystick = null;
        }

        internal static void Update()
        {
            
        }

        public static int JoystickCount
        {
            get
            {
                return joystick.GetJoystickCount();
            }
        }

        public static bool GetButtonDirect(int index, int buttonNumber)
        {
            return joystick.GetButtonDirect(index, buttonNumber);
        }

        public static float GetAxisDirect(int index, int axisNumber)
        {
            return joystick.GetAxisDirect(index, axisNumber);
        }
    }
}
