/*
 * Runs the level-select screen over GameConfig.mapRotation. Think moves the selection with the
 * left stick through Select, starts the chosen map with A and returns to the main menu with B. A
 * map is selectable if it is the first, has a record in PlayerSettings, or follows a map with a
 * record; Select skips the others and Draw greys them. Ten rows show at a time, starting at
 * startingLevel.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics.Joints;

namespace ObmeVia
{
	class SinglePlayerMenuController : MenuController
	{
		const int itemsPerPage = 10;
		
		SpriteFont menuFont;
		SpriteFont selectedMenuFont;
		
		int startingLevel = 0, selectedLevel = 0;

		/// <summary>
		/// Starts set so an A still held from the previous menu does not start a map at once.
		/// </summary>
		bool enterLocked = true;
		bool upLocked = true;
		bool downLocked = true;
		
		public SinglePlayerMenuController()
			: base()
		{
			menuFont = Game.Content.Load<SpriteFont>(@"Font\MenuFont");
			selectedMenuFont = Game.Content.Load<SpriteFont>(@"Font\SelectedMenuFont");
			
			Game.NetworkController.SetPresence((GamerPresenceMode)46, 0);
		}
		
		public override void Think(Scene scene, GameTime gameTime)
		{
			base.Think(scene, gameTime);
			
			if(Guide.IsVisible)
				return;
			
			GamePadState gamepad = GamePad.GetState(Game.ActivePlayerIndex);
			
			if (gamepad.ThumbSticks.Left.Y > 0.8f)
			{
				if (!upLocked)
				{
					Select(-1);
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
					Select(+1);
					downLocked = true;
				}
			}
			else
			{
				downLocked = false;
			}
			
			if (gamepad.IsButtonDown(Buttons.A))
			{
				if (!enterLocked)
					StartMap();
			}
			else
			{
				enterLocked = false;
			}
			
			if(gamepad.IsButtonDown(Buttons.B))
			{
				Dispose();
				new MainMenuController();
			}
		}
		
		void StartMap()
		{
			Game.LoadFirstLevel(selectedLevel);
			Dispose();
			new GameplayController();
		}
		
		void Select(int direction)
		{
			selectedLevel += direction;
			
			// Moving past either end wraps to the other end.
			if(selectedLevel < 0)
				selectedLevel = GameConfig.mapRotation.Length - 1;
			
			if(selectedLevel >= GameConfig.mapRotation.Length)
				selectedLevel = 0;
			
			// Steps away from locked maps until an unlocked one is found. With records only on
			// maps 0 and 1 of 5: from 2, down gives 3, which is locked, so the selection becomes
			// 0. From 0, up wraps to 4, then 3, and stops at 2 because map 1 has a record.
			int record = -1;
			while (record < 0 && selectedLevel > 0)
			{
				ObmeVia.MapData currMapData = GameConfig.mapRotation[selectedLevel];
				record = Game.PlayerSettings.GetMapRecord(currMapData.Name);

				if (record < 0 && selectedLevel > 0)
				{
					ObmeVia.MapData prevMapData = GameConfig.mapRotation[selectedLevel - 1];
					record = Game.PlayerSettings.GetMapRecord(prevMapData.Name);
				}

				if (record < 0)
				{
					// Going down onto a locked map jumps to map 0, which ends the loop. Going up
					// steps back one map at a time.
					if (direction > 0)
						selectedLevel = 0;
					else
						selectedLevel--;
				}
			}
			
			// Scrolls the page just enough to keep selectedLevel among the visible rows; selecting
			// 14 gives startingLevel 14 − 10 + 1 = 5.
			if(selectedLevel < startingLevel)
			{
				startingLevel = selectedLevel;
				return;
			}
			
			if(selectedLevel >= startingLevel + itemsPerPage)
			{
				startingLevel = selectedLevel - itemsPerPage + 1;
				return;
			}
		}
		
		public override void Draw(GameTime gameTime)
		{
			base.Draw(gameTime);
			
			Game.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
			Game.SpriteBatch.DrawString(menuFont, "Single player menu", new Vector2(100,100), Color.Yellow);
			for(int i = 0; i < itemsPerPage && i+startingLevel < GameConfig.mapRotation.Length; i++)
			{
				ObmeVia.MapData currMapData = GameConfig.mapRotation[i + startingLevel];

				int record = Game.PlayerSettings.GetMapRecord(currMapData.Name);
				bool unlocked = false;

				// Same unlock rule as Select: the first map, a map with its own record, or one
				// whose previous map has a record.
				if (record > -1 || i + startingLevel == 0)
				{
					unlocked = true;
				}
				else if(i+startingLevel > 0)
				{
					ObmeVia.MapData prevMapData = GameConfig.mapRotation[i + startingLevel - 1];
					if (Game.PlayerSettings.GetMapRecord(prevMapData.Name) > -1)
					{
						unlocked = true;
					}
				}

				Color color = unlocked ? Color.White : Color.Gray;
				// Rows are 50 pixels apart, starting at y 150.
				Vector2 pos = new Vector2(150, 150 + i * 50);
				
				if(i+startingLevel == selectedLevel)
				{
					Rectangle rec = new Rectangle((int)pos.X, (int)pos.Y, 48, 48);
					Game.SpriteBatch.Draw(Game.ControllerButtons[(int)ObmeVia.ControllerButtonIds.A], rec, Color.White);
					Game.SpriteBatch.DrawString(selectedMenuFont, currMapData.PublicName, pos + new Vector2(50,0), color);
				}
				else
				{
					Game.SpriteBatch.DrawString(menuFont, currMapData.PublicName, pos, color);
				}

				// A record of -1 means none. Otherwise its time string is drawn at x offset 450.
				if(record > -1)
				{
					if(i+startingLevel == selectedLevel)
					{
						Game.SpriteBatch.DrawString(selectedMenuFont, ObmeVia.ConvertTimeToString(record), pos + new Vector2(450,0), Color.White);
					}
					else
					{
						Game.SpriteBatch.DrawString(menuFont, ObmeVia.ConvertTimeToString(record), pos + new Vector2(450,0), Color.White);
					}
				}
			}
			
			Game.SpriteBatch.Draw(Game.ControllerButtons[(int)ObmeVia.ControllerButtonIds.B], new Vector2(100, 657), Color.White);
			Game.SpriteBatch.DrawString(menuFont, "back to main menu", new Vector2(140, 650), Color.Yellow);
			Game.SpriteBatch.End();
		}
	}
}
