/*
 * Models a two-part gate in one grid cell. The constructor attaches a rectangular collision shape
 * to a physics body and tags it with the Gate. Open starts the opening, Think then advances
 * openingState each frame and removes the shape after about one second, and Draw slides the two
 * texture halves apart along the gate's long axis. Think must keep running after Open for the gate
 * ever to become passable.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Factories;

namespace ObmeVia
{
	public class Gate
	{
		/// <summary>
		/// The running game.
		/// </summary>
		private static ObmeVia Game { get { return ObmeVia.Game; } }

		Geom physicsGeometry;
		Vector2 position;
		
		bool horisontal;
		bool open = false;
		
		float openingState = 0f;
		
		int id;
		public int ID { get { return id; } }
		
		public Gate(PhysicsSimulator physicsSimulator, Body physicsBody, float xOffset, float yOffset, bool horisontal, int id)
		{
			position = new Vector2(xOffset + Game.CellSize/2f, yOffset + Game.CellSize/2f);
			
			if(horisontal)
				physicsGeometry = GeomFactory.Instance.CreateRectangleGeom(physicsSimulator, physicsBody, Game.CellSize, Game.CellSize/2f, position, 0);
			else
				physicsGeometry = GeomFactory.Instance.CreateRectangleGeom(physicsSimulator, physicsBody, Game.CellSize/2f, Game.CellSize, position, 0);
			
			physicsGeometry.RestitutionCoefficient = 0.1f;
			physicsGeometry.FrictionCoefficient = 0.2f;
			physicsGeometry.OnCollision += HandleCollision;
			physicsGeometry.Tag = this;
			
			this.horisontal = horisontal;
			this.id = id;
		}

		public void Draw(GraphicsDevice graphicsDevice)
		{
			if(horisontal)
			{
				// Each half sits CellSize/2 plus min(s·CellSize/2, s·CellSize/2 − 4) from the
				// centre, where s is openingState. With CellSize 32 that is 12 units at s = 0 and
				// 28 at s = 1.
				Vector2 offset = new Vector2(Game.CellSize / 2f + Math.Min(openingState * Game.CellSize / 2f, openingState * Game.CellSize / 2f - 4), 0);

				Game.SpriteBatch.Draw(Game.GateTexture, position + offset,
					null, Color.White, 0f, new Vector2(Game.CellSize / 2f, Game.CellSize / 2f),
					1f, SpriteEffects.None, 0);

				Game.SpriteBatch.Draw(Game.GateTexture, position - offset,
					null, Color.White, 0f, new Vector2(Game.CellSize / 2f, Game.CellSize / 2f),
					1f, SpriteEffects.None, 0);
			}
			else
			{
				Vector2 offset = new Vector2(0, Game.CellSize / 2f + Math.Min(openingState * Game.CellSize / 2f, openingState * Game.CellSize / 2f - 4));

				Game.SpriteBatch.Draw(Game.GateTexture, position + offset,
					null, Color.White, (float)Math.PI / 2f, new Vector2(Game.CellSize / 2f, Game.CellSize / 2f),
					1f, SpriteEffects.None, 0);

				Game.SpriteBatch.Draw(Game.GateTexture, position - offset,
					null, Color.White, (float)Math.PI / 2f, new Vector2(Game.CellSize / 2f, Game.CellSize / 2f),
					1f, SpriteEffects.None, 0);
			}
		}

		public void Think(GameTime gameTime)
		{
			if(open && physicsGeometry != null)
			{
				// Adding elapsed milliseconds over 1000 counts seconds, so opening takes about one
				// second whatever the frame rate.
				openingState += (float)gameTime.ElapsedGameTime.TotalMilliseconds / 1000f;

				if (openingState >= 1f)
				{
					// Disposing the Geom removes the obstacle. Nulling it stops later ticks here
					// and keeps Dispose from running twice.
					physicsGeometry.Dispose();
					physicsGeometry = null;
				}
			}
		}
		
		bool HandleCollision(Geom g1, Geom g2, ContactList contactList)
		{
			return true;
		}
		
		public void Open()
		{
			// The cue plays only on the first call; later calls leave open true without sound.
			if (!open)
				Game.OpenDoorCue.Play();
			
			open = true;
		}
	}
}
