/*
 * Drives the options screen. Each frame Think reads the active gamepad, moves the highlight with
 * the left stick, and lets LB and RB lower or raise the highlighted setting in
 * Game.PlayerSettings. Draw lists the four entries with their current values. Stick and buttons
 * act only on the press edge, through lock flags. B saves the settings, disposes this controller
 * and constructs a MainMenuController. No input is read while the Guide overlay is visible.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;


namespace ObmeVia
{
	class OptionsMenuController : MenuController
	{
		SpriteFont menuFont;
		SpriteFont selectedMenuFont;
		SpriteFont titleFont;
		
		enum MenuItems { EffectVolume, MusicVolume, ControllerSensitivity, InvertRotation, Back };
		MenuItems activeMenuItem = MenuItems.EffectVolume;
		
		struct MenuItem
		{
			public MenuItems itemID;
			public String title;
			public Vector2 position;
		}
		/// <summary>
		/// Holds four entries, EffectVolume through InvertRotation. Back from the enum has no
		/// entry, and Draw iterates only this array.
		/// </summary>
		MenuItem[] menu = new MenuItem[4];
		
		/// <summary>
		/// All locks start set, so an input already held when the screen opens does nothing until
		/// it is released and pressed again.
		/// </summary>
		bool enterLocked = true;
		bool upLocked = true;
		bool downLocked = true;
		bool lbLocked = true;
		bool rbLocked = true;
		
		public OptionsMenuController()
		{
			menuFont = Game.Content.Load<SpriteFont>(@"Font\MenuFont");
			selectedMenuFont = Game.Content.Load<SpriteFont>(@"Font\SelectedMenuFont");
			titleFont = Game.Content.Load<SpriteFont>(@"Font\MenuFont");
			
			menu[0].itemID = MenuItems.EffectVolume;
			menu[1].itemID = MenuItems.MusicVolume;
			menu[2].itemID = MenuItems.ControllerSensitivity;
			menu[3].itemID = MenuItems.InvertRotation;
			
			menu[0].title = "Sound effect volume";
			menu[1].title = "Music volume";
			menu[2].title = "Controller sensitivity";
			menu[3].title = "Rotation direction";
			
			menu[0].position = new Vector2(150, 150);
			menu[1].position = new Vector2(150, 200);
			menu[2].position = new Vector2(150, 250);
			menu[3].position = new Vector2(150, 300);
			
			Game.NetworkController.SetPresence((GamerPresenceMode)51, 0);
		}
		
		public override void Think(Scene scene, GameTime gameTime)
		{
			base.Think(scene, gameTime);
			
			// base.Think still runs first. Returning here keeps gamepad input meant for the
			// overlay from changing options.
			if(Guide.IsVisible)
				return;
			
			GamePadState gamepad = GamePad.GetState(Game.ActivePlayerIndex);
			// The 0.8 threshold needs a near-full stick push. The lock clears only once the stick
			// falls back to 0.8 or less.
			if (gamepad.ThumbSticks.Left.Y > 0.8f)
			{
				if (!upLocked)
				{
					Game.MenuNavigateCue.Play();
					
					// Moving up from EffectVolume wraps to InvertRotation, the last entry in menu,
					// so Back is never highlighted.
					if (activeMenuItem > 0)
						activeMenuItem = activeMenuItem - 1;
					else
						activeMenuItem = MenuItems.InvertRotation;
					
					upLocked = true;
				}
			}
			else
			{
				upLocked = false;
			}
			
			if (gamepad.ThumbSticks.Left.Y < -0.8f)
			{
				if (!downLocked)
				{
					Game.MenuNavigateCue.Play();
					
					// Down from InvertRotation wraps to EffectVolume. Comparing with
					// InvertRotation rather than Back keeps the highlight on an existing entry.
					if (activeMenuItem < MenuItems.InvertRotation)
						activeMenuItem = activeMenuItem + 1;
					else
						activeMenuItem = MenuItems.EffectVolume;
						
					downLocked = true;
				}
			}
			else
			{
				downLocked = false;
			}
			
			// enterLocked clears on release and is set again by a press, so holding A calls
			// SelectMenuItem once.
			if (gamepad.IsButtonDown(Buttons.A))
			{
				if (!enterLocked)
				{
					SelectMenuItem();
					enterLocked = true;
				}
			}
			else
			{
				enterLocked = false;
			}
			
			// LB and RB are edge-triggered like the stick, so each press changes a value by
			// exactly one step.
			if (gamepad.IsButtonDown(Buttons.LeftShoulder))
			{
				if (!lbLocked)
				{
					ChangeItem(false);
					lbLocked = true;
				}
			}
			else
			{
				lbLocked = false;
			}
			
			if (gamepad.IsButtonDown(Buttons.RightShoulder))
			{
				if (!rbLocked)
				{
					ChangeItem(true);
					rbLocked = true;
				}
			}
			else
			{
				rbLocked = false;
			}
			
			// B has no lock. Settings are saved before this controller is disposed and
			// MainMenuController is constructed.
			if(gamepad.Buttons.B == ButtonState.Pressed)
			{
				Game.MenuSelectCue.Play();
				Game.PlayerSettings.Save();
				Dispose();
				new MainMenuController();
			}
		}
		
		void SelectMenuItem()
		{
			Game.MenuSelectCue.Play();
			
			switch(activeMenuItem)
			{
				case MenuItems.EffectVolume:
					break;
				case MenuItems.MusicVolume:
					break;
				case MenuItems.ControllerSensitivity:
					break;
				case MenuItems.InvertRotation:
					break;
			}
		}
		
		/// <summary>
		/// Moves the highlighted setting by one step. Volumes stay within 0 to 10 and sensitivity
		/// within 1 to 10, so at a limit the press only plays the cue; for example, EffectVolume 10
		/// with RB stays 10.
		/// </summary>
		void ChangeItem(bool inc)
		{
			Game.MenuSelectCue.Play();
			
			switch(activeMenuItem)
			{
				case MenuItems.EffectVolume:
					if (inc && Game.PlayerSettings.EffectVolume < 10)
						Game.PlayerSettings.EffectVolume += 1;
					else if(!inc && Game.PlayerSettings.EffectVolume > 0)
						Game.PlayerSettings.EffectVolume -= 1;
					break;
					
				case MenuItems.MusicVolume:
					if (inc && Game.PlayerSettings.MusicVolume < 10)
						Game.PlayerSettings.MusicVolume += 1;
					else if(!inc && Game.PlayerSettings.MusicVolume > 0)
						Game.PlayerSettings.MusicVolume -= 1;
					break;
					
				case MenuItems.ControllerSensitivity:
					if (inc && Game.PlayerSettings.ControllerSensitivity < 10)
						Game.PlayerSettings.ControllerSensitivity += 1;
					else if(!inc && Game.PlayerSettings.ControllerSensitivity > 1)
						Game.PlayerSettings.ControllerSensitivity -= 1;
					break;
					
				// RB selects inverted and LB selects normal rotation; pressing toward the side
				// already chosen changes nothing.
				case MenuItems.InvertRotation:
					if (inc && !Game.PlayerSettings.RotationInverted)
						Game.PlayerSettings.RotationInverted = true;
					else if(!inc && Game.PlayerSettings.RotationInverted)
						Game.PlayerSettings.RotationInverted = false;
					break;
			}
		}
		
		public override void Draw(GameTime gameTime)
		{
			base.Draw(gameTime);
			
			Game.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
			Game.SpriteBatch.DrawString(menuFont, "Options", new Vector2(100, 100), Color.Yellow);
			
			foreach(MenuItem item in menu)
			{
				// Five spaces pad the numeric values. The rotation entry replaces the text
				// entirely, with a leading space on Normal.
				String addText = "     ";
				
				switch(item.itemID)
				{
					case MenuItems.EffectVolume:
						addText = addText + Game.PlayerSettings.EffectVolume;
						break;
						
					case MenuItems.MusicVolume:
						addText = addText + Game.PlayerSettings.MusicVolume;
						break;
						
					case MenuItems.ControllerSensitivity:
						addText = addText + Game.PlayerSettings.ControllerSensitivity;
						break;
						
					case MenuItems.InvertRotation:
						addText = (Game.PlayerSettings.RotationInverted) ? "Inverted" : " Normal";
						break;
						
					default:
						addText = "";
						break;
				}
				
				if (activeMenuItem == item.itemID)
				{
					// An item with value text gets LB and RB icons at x offsets 400 and 605 around
					// the value. An item with empty text gets an A icon instead, with its title
					// shifted right by 50.
					if (addText.Length > 0)
					{
						Game.SpriteBatch.DrawString(selectedMenuFont, item.title, item.position, Color.White);
						Game.SpriteBatch.Draw(Game.ControllerButtons[(int)ObmeVia.ControllerButtonIds.LB], item.position + new Vector2(400, 7), Color.White);
						Game.SpriteBatch.DrawString(selectedMenuFont, addText, item.position + new Vector2(450, 0), Color.White);
						Game.SpriteBatch.Draw(Game.ControllerButtons[(int)ObmeVia.ControllerButtonIds.RB], item.position + new Vector2(605, 7), Color.White);
					}
					else
					{
						Rectangle rec = new Rectangle((int)item.position.X, (int)item.position.Y, 48, 48);
						Game.SpriteBatch.Draw(Game.ControllerButtons[(int)ObmeVia.ControllerButtonIds.A], rec, Color.White);
						Game.SpriteBatch.DrawString(selectedMenuFont, item.title, item.position + new Vector2(50, 0), Color.White);
					}
				}
				else
				{
					// Unselected items use menuFont and show the value at the same x offset of 450
					// as the selected one.
					Game.SpriteBatch.DrawString(menuFont, item.title, item.position, Color.White);
					Game.SpriteBatch.DrawString(menuFont, addText, item.position + new Vector2(450, 0), Color.White);
				}
			}
			
			Game.SpriteBatch.Draw(Game.ControllerButtons[(int)ObmeVia.ControllerButtonIds.B], new Vector2(100, 657), Color.White);
			Game.SpriteBatch.DrawString(titleFont, "back to main menu", new Vector2(140, 650), Color.Yellow);
			Game.SpriteBatch.End();
		}
	}
}
