using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework.Input;

namespace XNACommon.Tests
{
    /// <summary>
    /// Feeds MonoGame's own input readers: the key list that Keyboard.GetState reads, and an SDL
    /// virtual game controller (inside the SDL library MonoGame loaded) that GamePad.GetState(0)
    /// reads. Axes and buttons are in SDL_GameController order.
    /// </summary>
    static unsafe class InputDevices
    {
        public const int AXIS_LEFT_X = 0, AXIS_LEFT_Y = 1, AXIS_RIGHT_X = 2, AXIS_RIGHT_Y = 3, AXIS_TRIGGER_LEFT = 4, AXIS_TRIGGER_RIGHT = 5;
        public const int BUTTON_A = 0, BUTTON_B = 1, BUTTON_X = 2, BUTTON_Y = 3, BUTTON_BACK = 4, BUTTON_GUIDE = 5, BUTTON_START = 6;

        static IntPtr sJoystick;
        static delegate* unmanaged<IntPtr, int, short, int> sSetAxis;
        static delegate* unmanaged<IntPtr, int, byte, int> sSetButton;
        static delegate* unmanaged<void> sUpdate;

        public static void SetKeys(params Keys[] laKeys)
        {
            // The Game's SDL platform hands Keyboard its key list.
            GraphicsThread.Run(_ => { });
            var lKeys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            lKeys.Clear();
            lKeys.AddRange(laKeys);
        }

        /// <summary>
        /// Sets the pad to rest (sticks centred, triggers and buttons up), then applies the given
        /// axes (-1..1; triggers 0..1) and held buttons.
        /// </summary>
        public static void SetPad(Dictionary<int, float> lAxes, params int[] laButtons)
        {
            AttachPad();
            for (int a = 0; a < 6; a++)
            {
                float lrValue = lAxes != null && lAxes.ContainsKey(a) ? lAxes[a] : 0.0f;
                if (a >= AXIS_TRIGGER_LEFT)
                {
                    lrValue = lrValue * 2.0f - 1.0f;
                }
                else if (a == AXIS_LEFT_Y || a == AXIS_RIGHT_Y)
                {
                    lrValue = -lrValue;    // SDL's +Y is down
                }
                sSetAxis(sJoystick, a, (short)Math.Clamp(lrValue * 32767.0f, -32768.0f, 32767.0f));
            }
            for (int b = 0; b < 15; b++)
            {
                sSetButton(sJoystick, b, (byte)(Array.IndexOf(laButtons, b) >= 0 ? 1 : 0));
            }
            sUpdate();
        }

        static void AttachPad()
        {
            if (sJoystick != IntPtr.Zero)
            {
                return;
            }
            // The Game on the graphics thread initialises SDL with its joystick subsystems.
            GraphicsThread.Run(_ => { });

            Assembly lMonoGame = typeof(Keyboard).Assembly;
            IntPtr lSdl = (IntPtr)lMonoGame.GetType("Sdl").GetField("NativeLibrary", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
            var lAttach = (delegate* unmanaged<int, int, int, int, int>)NativeLibrary.GetExport(lSdl, "SDL_JoystickAttachVirtual");
            var lOpen = (delegate* unmanaged<int, IntPtr>)NativeLibrary.GetExport(lSdl, "SDL_JoystickOpen");
            sSetAxis = (delegate* unmanaged<IntPtr, int, short, int>)NativeLibrary.GetExport(lSdl, "SDL_JoystickSetVirtualAxis");
            sSetButton = (delegate* unmanaged<IntPtr, int, byte, int>)NativeLibrary.GetExport(lSdl, "SDL_JoystickSetVirtualButton");
            sUpdate = (delegate* unmanaged<void>)NativeLibrary.GetExport(lSdl, "SDL_JoystickUpdate");

            int lnDevice = lAttach(1 /* SDL_JOYSTICK_TYPE_GAMECONTROLLER */, 6, 15, 0);
            if (lnDevice < 0)
            {
                throw new InvalidOperationException("SDL_JoystickAttachVirtual failed");
            }
            sJoystick = lOpen(lnDevice);
            typeof(GamePad).GetMethod("AddDevice", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { lnDevice });
        }
    }
}
