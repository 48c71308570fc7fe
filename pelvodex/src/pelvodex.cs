using System;
using System.Windows.Forms;

namespace pelvodex
{
    public delegate void Scene2DCallback(Scene2D scene);
    public delegate Boolean Scene2DEventCallback(Scene2D scene);

    /**
     * Set options for Scene2DEvent loop
     */
    public enum Scene2DEventState
    {
        Continue = 0,               // continue the event loop
        Dispose = 1,                // dispose the event loop
        CallAndContinue = 2,        // call the callback function and then continue the loop
        CallAndDispose = 3,         // call the callback function and then dispose the loop
    }

    public delegate Scene2DEventState Scene2DEventStateCallback(Scene2D scene);
}
