// Stands in for a gamepad device: loaded into a MonoGame program through DOTNET_STARTUP_HOOKS, it
// attaches an SDL virtual game controller that the keyboard drives (see KeyboardPad for the keys).
using System;
using System.IO;
using GamepadHook;

/// <summary>
/// The .NET startup hook: runs before the program's Main.
/// </summary>
internal static class StartupHook
{
    public static void Initialize()
    {
        // Only a MonoGame program gets the pad, not other dotnet processes that inherit the setting.
        if (!File.Exists(Path.Combine(AppContext.BaseDirectory, "MonoGame.Framework.dll")))
        {
            return;
        }

        try
        {
            KeyboardPad.Attach();
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("GamepadHook: no keyboard gamepad: " + e.Message);
        }
    }
}
