// Stands in for a gamepad device: the SDL 2 functions the keyboard gamepad needs, taken from the
// very SDL library that MonoGame loads.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace GamepadHook
{
    /// <summary>
    /// SDL_VirtualJoystickDesc (SDL 2.24 and later, version 1).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct VirtualJoystickDesc
    {
        public ushort Version;
        public ushort Type;
        public ushort AxisCount;
        public ushort ButtonCount;
        public ushort HatCount;
        public ushort VendorId;
        public ushort ProductId;
        public ushort Padding;
        public uint ButtonMask;
        public uint AxisMask;
        public IntPtr Name;
        public IntPtr UserData;
        public IntPtr Update;
        public IntPtr SetPlayerIndex;
        public IntPtr Rumble;
        public IntPtr RumbleTriggers;
        public IntPtr SetLed;
        public IntPtr SendEffect;
    }

    internal static unsafe class Sdl
    {
        public const uint InitJoystick = 0x200;
        public const uint InitGameController = 0x2000;
        public const ushort JoystickTypeGameController = 1;
        public const uint KeyDown = 0x300;
        public const uint KeyUp = 0x301;

        public static delegate* unmanaged[Cdecl]<uint, int> Init;
        public static delegate* unmanaged[Cdecl]<VirtualJoystickDesc*, int> JoystickAttachVirtualEx;
        public static delegate* unmanaged[Cdecl]<int, IntPtr> JoystickOpen;
        public static delegate* unmanaged[Cdecl]<IntPtr, int, short, int> JoystickSetVirtualAxis;
        public static delegate* unmanaged[Cdecl]<IntPtr, int, byte, int> JoystickSetVirtualButton;
        public static delegate* unmanaged[Cdecl]<delegate* unmanaged[Cdecl]<IntPtr, IntPtr, int>, IntPtr, void> AddEventWatch;
        public static delegate* unmanaged[Cdecl]<IntPtr> GetError;

        /// <summary>
        /// Loads SDL the way MonoGame does, so that both use one copy: {app}/x64/, then
        /// {app}/runtimes/linux-x64/native/ (that name on every machine), then {app}/, then the
        /// system's library. A copy for another processor fails to load and the next is tried.
        /// </summary>
        public static void Load()
        {
            // Only the Linux file name is tried. MonoGame on Windows loads SDL2.dll, which this
            // never finds, so Load throws there.
            const string name = "libSDL2-2.0.so.0";
            string app = AppContext.BaseDirectory;
            string[] candidates =
            {
                Path.Combine(app, "x64", name),
                Path.Combine(app, "runtimes", "linux-x64", "native", name),
                Path.Combine(app, name),
                name
            };

            IntPtr library = IntPtr.Zero;
            foreach (string candidate in candidates)
            {
                if (NativeLibrary.TryLoad(candidate, out library))
                {
                    break;
                }
            }

            if (library == IntPtr.Zero)
            {
                throw new DllNotFoundException(name);
            }

            Init = (delegate* unmanaged[Cdecl]<uint, int>)NativeLibrary.GetExport(library, "SDL_Init");
            JoystickAttachVirtualEx = (delegate* unmanaged[Cdecl]<VirtualJoystickDesc*, int>)NativeLibrary.GetExport(library, "SDL_JoystickAttachVirtualEx");
            JoystickOpen = (delegate* unmanaged[Cdecl]<int, IntPtr>)NativeLibrary.GetExport(library, "SDL_JoystickOpen");
            JoystickSetVirtualAxis = (delegate* unmanaged[Cdecl]<IntPtr, int, short, int>)NativeLibrary.GetExport(library, "SDL_JoystickSetVirtualAxis");
            JoystickSetVirtualButton = (delegate* unmanaged[Cdecl]<IntPtr, int, byte, int>)NativeLibrary.GetExport(library, "SDL_JoystickSetVirtualButton");
            AddEventWatch = (delegate* unmanaged[Cdecl]<delegate* unmanaged[Cdecl]<IntPtr, IntPtr, int>, IntPtr, void>)NativeLibrary.GetExport(library, "SDL_AddEventWatch");
            GetError = (delegate* unmanaged[Cdecl]<IntPtr>)NativeLibrary.GetExport(library, "SDL_GetError");
        }

        public static string Error()
        {
            return Marshal.PtrToStringUTF8(GetError());
        }
    }
}
