// Stands in for a gamepad device: a virtual game controller (PlayerIndex.One when no real pad is
// connected) whose buttons, sticks and triggers follow the keyboard.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace GamepadHook
{
    /// <summary>
    /// The key map (physical key positions, SDL scancodes):
    ///   arrows = left stick; W A S D or I J K L = right stick; numpad 8 4 2 6 = D-pad;
    ///   Enter = A; Backspace or Escape = B; X = X; Y = Y; Space = Start; Tab = Back; G = Guide;
    ///   Q = left shoulder; E = right shoulder; 1 = left trigger; 3 = right trigger;
    ///   C = left stick press; V = right stick press.
    /// A tapped key counts as held for HoldMilliseconds, so the game sees even the shortest tap.
    /// </summary>
    internal static unsafe class KeyboardPad
    {
        private const int HoldMilliseconds = 60;
        private const int ScancodeCount = 512;

        // Keys for the buttons, in SDL_GameControllerButton order: A, B, X, Y, Back, Guide, Start,
        // left stick, right stick, left shoulder, right shoulder, D-pad up, down, left, right.
        private static readonly int[][] buttonKeys =
        {
            new[] { 40, 88 },   // Return, keypad Enter
            new[] { 42, 41 },   // Backspace, Escape
            new[] { 27 },       // X
            new[] { 28 },       // Y
            new[] { 43 },       // Tab
            new[] { 10 },       // G
            new[] { 44 },       // Space
            new[] { 6 },        // C
            new[] { 25 },       // V
            new[] { 20 },       // Q
            new[] { 8 },        // E
            new[] { 96 },       // keypad 8
            new[] { 90 },       // keypad 2
            new[] { 92 },       // keypad 4
            new[] { 94 },       // keypad 6
        };

        // Keys for the stick axes in SDL_GameControllerAxis order (left X, left Y, right X, right Y):
        // the keys that push the axis to its minimum (left, up), then to its maximum (right, down).
        private static readonly int[][][] stickKeys =
        {
            new[] { new[] { 80 }, new[] { 79 } },           // Left, Right
            new[] { new[] { 82 }, new[] { 81 } },           // Up, Down
            new[] { new[] { 4, 13 }, new[] { 7, 15 } },     // A J, D L
            new[] { new[] { 26, 12 }, new[] { 22, 14 } },   // W I, S K
        };

        // Keys for the left and right triggers.
        private static readonly int[][] triggerKeys =
        {
            new[] { 30 },       // 1
            new[] { 32 },       // 3
        };

        private static readonly bool[] keyDown = new bool[ScancodeCount];
        private static readonly long[] keyDownAt = new long[ScancodeCount];
        private static IntPtr joystick;

        /// <summary>
        /// Starts SDL's joystick and game controller parts (so the pad's arrival reaches MonoGame),
        /// attaches the virtual controller and starts watching the keyboard.
        /// </summary>
        public static void Attach()
        {
            Sdl.Load();
            if (Sdl.Init(Sdl.InitJoystick | Sdl.InitGameController) != 0)
            {
                throw new InvalidOperationException(Sdl.Error());
            }

            VirtualJoystickDesc* desc = (VirtualJoystickDesc*)NativeMemory.AllocZeroed((nuint)sizeof(VirtualJoystickDesc));
            desc->Version = 1;
            desc->Type = Sdl.JoystickTypeGameController;
            desc->AxisCount = 6;
            desc->ButtonCount = 15;
            desc->ButtonMask = (1u << 15) - 1;
            desc->AxisMask = (1u << 6) - 1;
            desc->Name = Marshal.StringToCoTaskMemUTF8("Keyboard gamepad");
            desc->Update = (IntPtr)(delegate* unmanaged[Cdecl]<IntPtr, void>)&Update;

            int deviceIndex = Sdl.JoystickAttachVirtualEx(desc);
            if (deviceIndex < 0)
            {
                throw new InvalidOperationException(Sdl.Error());
            }

            joystick = Sdl.JoystickOpen(deviceIndex);
            if (joystick == IntPtr.Zero)
            {
                throw new InvalidOperationException(Sdl.Error());
            }

            Sdl.AddEventWatch(&WatchEvent, IntPtr.Zero);
        }

        /// <summary>
        /// Called by SDL for each event it queues: records key presses and releases.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static int WatchEvent(IntPtr userData, IntPtr sdlEvent)
        {
            uint type = *(uint*)sdlEvent;
            if (type == Sdl.KeyDown || type == Sdl.KeyUp)
            {
                // SDL_KeyboardEvent: the scancode opens the keysym, 16 bytes in.
                int scancode = *(int*)(sdlEvent + 16);
                if (scancode >= 0 && scancode < ScancodeCount)
                {
                    if (type == Sdl.KeyDown && !keyDown[scancode])
                    {
                        keyDownAt[scancode] = Environment.TickCount64;
                    }

                    keyDown[scancode] = type == Sdl.KeyDown;
                }
            }

            return 1;
        }

        /// <summary>
        /// Called by SDL inside the program's own event pump: sets the pad from the keys.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static void Update(IntPtr userData)
        {
            long now = Environment.TickCount64;
            for (int button = 0; button < buttonKeys.Length; button++)
            {
                Sdl.JoystickSetVirtualButton(joystick, button, (byte)(AnyHeld(buttonKeys[button], now) ? 1 : 0));
            }

            for (int axis = 0; axis < stickKeys.Length; axis++)
            {
                int value = (AnyHeld(stickKeys[axis][1], now) ? 32767 : 0) - (AnyHeld(stickKeys[axis][0], now) ? 32768 : 0);
                Sdl.JoystickSetVirtualAxis(joystick, axis, (short)value);
            }

            // A trigger at rest is at the axis minimum.
            for (int trigger = 0; trigger < triggerKeys.Length; trigger++)
            {
                Sdl.JoystickSetVirtualAxis(joystick, 4 + trigger, AnyHeld(triggerKeys[trigger], now) ? short.MaxValue : short.MinValue);
            }
        }

        private static bool AnyHeld(int[] scancodes, long now)
        {
            foreach (int scancode in scancodes)
            {
                if (keyDown[scancode] || now - keyDownAt[scancode] < HoldMilliseconds)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
