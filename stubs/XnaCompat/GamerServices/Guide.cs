// Stands in for XNA 3.1's Microsoft.Xna.Framework.GamerServices.Guide, the Xbox system screens of the
// sign-in and marketplace host service: a plain stand-in. IsTrialMode answers true (unpaid); nothing
// but a test's own call to SimulateTrialMode changes it, and ShowMarketplace buys nothing. A message
// box is shown in the window title and on the console and its player answers it: D-pad or arrow keys
// move between the buttons, A or Enter picks, B or Escape cancels (null). Every Begin* call completes
// on a later GamerServicesComponent update, on the main thread.
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon
    {
        None,
        Error,
        Alert
    }

    public static class Guide
    {
        static readonly object sync = new object();
        static volatile bool simulateTrialMode = true;
        static volatile MessageBox box;
        static volatile bool marketplaceShown;

        /// <summary>
        /// True (the stand-in has no purchase): only a test sets it to false, to run the full
        /// version's paths.
        /// </summary>
        public static bool SimulateTrialMode
        {
            get { return simulateTrialMode; }
            set { simulateTrialMode = value; }
        }

        public static bool IsTrialMode { get { return simulateTrialMode; } }

        /// <summary>True while a message box or the marketplace screen is open.</summary>
        public static bool IsVisible { get { return box != null || marketplaceShown; } }

        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text,
            IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            GamerServicesAsyncResult result = new GamerServicesAsyncResult(callback, state);
            lock (sync)
            {
                if (IsVisible)
                {
                    throw new InvalidOperationException("The Guide is already visible.");
                }
                box = new MessageBox(player, title, text, new List<string>(buttons), focusButton, icon, result);
            }
            return result;
        }

        /// <summary>The index of the chosen button, or null when the box was cancelled.</summary>
        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return (int?)((GamerServicesAsyncResult)result).WaitForResult();
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
        {
            return BeginShowStorageDeviceSelector(PlayerIndex.One, callback, state);
        }

        /// <summary>There is one device, the local disk: it is chosen without a screen.</summary>
        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            GamerServicesAsyncResult result = new GamerServicesAsyncResult(callback, state);
            GamerServicesComponent.Post(delegate { result.Complete(new StorageDevice()); });
            return result;
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return (StorageDevice)((GamerServicesAsyncResult)result).WaitForResult();
        }

        /// <summary>The marketplace screen is open until the next update, and nothing is bought.</summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
            lock (sync)
            {
                if (IsVisible)
                {
                    throw new InvalidOperationException("The Guide is already visible.");
                }
                marketplaceShown = true;
            }
            GamerServicesComponent.Post(delegate { marketplaceShown = false; });
            Console.WriteLine("[Guide] Marketplace for {0}: this stand-in sells nothing; the game stays in trial mode.", player);
        }

        public static void ShowGamerCard(PlayerIndex player, Gamer gamer)
        {
        }

        public static void ShowGameInvite(PlayerIndex player, IEnumerable<Gamer> recipients)
        {
        }

        public static void ShowComposeMessage(PlayerIndex player, string text, IEnumerable<Gamer> recipients)
        {
        }

        /// <summary>Shows the open box and reads its player's answer (main thread, every update).</summary>
        internal static void UpdateMessageBox()
        {
            MessageBox open = box;
            if (open != null)
            {
                open.Update();
            }
        }

        static void Close(MessageBox closed, int? choice)
        {
            GamerServicesComponent.CurrentGame.Window.Title = closed.SavedTitle;
            lock (sync)
            {
                box = null;
            }
            closed.Result.Complete(choice);
        }

        sealed class MessageBox
        {
            readonly PlayerIndex player;
            readonly string title, text;
            readonly List<string> buttons;
            readonly MessageBoxIcon icon;
            int focus;
            bool shown, answered;
            GamePadState lastPad;
            KeyboardState lastKeys;

            public readonly GamerServicesAsyncResult Result;
            public string SavedTitle;

            public MessageBox(PlayerIndex player, string title, string text, List<string> buttons, int focusButton,
                MessageBoxIcon icon, GamerServicesAsyncResult result)
            {
                this.player = player;
                this.title = title;
                this.text = text;
                this.buttons = buttons;
                this.icon = icon;
                focus = Math.Max(0, Math.Min(focusButton, buttons.Count - 1));
                Result = result;
            }

            public void Update()
            {
                if (answered)
                {
                    return;
                }
                GamePadState pad = GamePad.GetState(player);
                KeyboardState keys = Keyboard.GetState();
                if (!shown)
                {
                    // Input already held when the box opened does not answer it.
                    shown = true;
                    Show();
                }
                else if (Pressed(pad, keys, Buttons.B, Keys.Escape))
                {
                    Answer(null);
                }
                else if (Pressed(pad, keys, Buttons.A, Keys.Enter))
                {
                    Answer(focus);
                }
                else if (Pressed(pad, keys, Buttons.DPadLeft, Keys.Left) || Pressed(pad, keys, Buttons.DPadUp, Keys.Up))
                {
                    MoveFocus(-1);
                }
                else if (Pressed(pad, keys, Buttons.DPadRight, Keys.Right) || Pressed(pad, keys, Buttons.DPadDown, Keys.Down))
                {
                    MoveFocus(1);
                }
                lastPad = pad;
                lastKeys = keys;
            }

            bool Pressed(GamePadState pad, KeyboardState keys, Buttons button, Keys key)
            {
                return (pad.IsButtonDown(button) && !lastPad.IsButtonDown(button))
                    || (keys.IsKeyDown(key) && !lastKeys.IsKeyDown(key));
            }

            void Show()
            {
                Console.WriteLine("[Guide] Message box for {0} ({1}): {2}", player, icon, title);
                Console.WriteLine("[Guide]   {0}", text);
                Console.WriteLine("[Guide]   Buttons: {0}  (D-pad/arrows move, A/Enter picks, B/Escape cancels)", ButtonLine());
                SavedTitle = GamerServicesComponent.CurrentGame.Window.Title;
                if (String.IsNullOrEmpty(SavedTitle))
                {
                    // MonoGame reports no title until one is set; its window shows the program's title.
                    AssemblyTitleAttribute programTitle = Assembly.GetEntryAssembly().GetCustomAttribute<AssemblyTitleAttribute>();
                    SavedTitle = programTitle != null ? programTitle.Title : Assembly.GetEntryAssembly().GetName().Name;
                }
                ShowTitle();
            }

            void MoveFocus(int step)
            {
                focus = (focus + step + buttons.Count) % buttons.Count;
                Console.WriteLine("[Guide]   Buttons: {0}", ButtonLine());
                ShowTitle();
            }

            void Answer(int? choice)
            {
                // The box stays visible for the rest of this update; it closes on the next one.
                answered = true;
                if (choice == null)
                {
                    Console.WriteLine("[Guide] {0}: cancelled", title);
                }
                else
                {
                    Console.WriteLine("[Guide] {0}: answered {1} ({2})", title, choice, buttons[choice.Value]);
                }
                GamerServicesComponent.Post(delegate { Close(this, choice); });
            }

            void ShowTitle()
            {
                GamerServicesComponent.CurrentGame.Window.Title = title + ": " + text + "   " + ButtonLine();
            }

            string ButtonLine()
            {
                string line = "";
                for (int i = 0; i < buttons.Count; i++)
                {
                    line += i == focus ? "[" + buttons[i] + "] " : " " + buttons[i] + "  ";
                }
                return line.TrimEnd();
            }
        }
    }
}
