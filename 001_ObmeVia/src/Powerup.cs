/*
 * Base for collectable power-ups. The constructor places a small circular shape at a cell centre,
 * and a contact while the inventory is empty starts a shrink animation. Think then finishes the
 * pickup by removing the shape and storing the power-up in Game.Inventory. Subclasses supply the
 * effect, ID and sound. Draw shows a pulsing sprite in the level, or the icon when menu is true.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Factories;

namespace ObmeVia
{
	public abstract class Powerup
	{
		/// <summary>
		/// The running game.
		/// </summary>
		protected static ObmeVia Game { get { return ObmeVia.Game; } }

		protected Geom physicsGeometry;
		
		protected Texture2D texture;
		protected Texture2D icon;
		
		protected Vector2 position;
		
		bool pickingUp = false;
		float pickingScale = 1;
		
		public Powerup() {}
		
		public Powerup(PhysicsSimulator physicsSimulator, Body physicsBody, float xOffset, float yOffset, Texture2D texture, Texture2D icon)
		{
			this.texture = texture;
			this.icon = icon;
			
			position = new Vector2(xOffset + Game.CellSize/2f, yOffset + Game.CellSize/2f);
			
			physicsGeometry = GeomFactory.Instance.CreateCircleGeom(physicsSimulator, physicsBody, 5f, 10, position, 0);
			physicsGeometry.OnCollision += HandleCollision;
		}
		
		bool HandleCollision(Geom g1, Geom g2, ContactList contactList)
		{
			// Pickup starts only when the inventory is empty, and once: repeat contacts during the
			// shrink do nothing.
			if(Game.Inventory == null && !pickingUp) {
				pickingUp = true; // Pickup animation
				OnPickup();
			}
			
			// Returning false makes the physics engine ignore the contact, so balls pass through
			// the power-up.
			return false;
		}
		
		protected virtual void OnPickup()
		{
			Game.PowerupPickupCue.Play();
		}
		
		public abstract void Affect();
		public abstract byte ID();
		public abstract void PlaySound();
		
		public virtual void Draw(GameTime gameTime, bool menu)
		{
			if (!menu)
			{
				// A sine over a 2000 ms cycle gives a factor between 0.7 and 0.9, for example 0.9
				// at 500 ms into the cycle. That factor is then multiplied by pickingScale.
				float scale = pickingScale * ((float)Math.Sin(MathHelper.TwoPi * (gameTime.TotalGameTime.TotalMilliseconds % 2000) / 2000) * 0.1f + 0.8f);
				Game.SpriteBatch.Draw(texture, position, null, Color.White, 0f, new Vector2(16, 16), scale, SpriteEffects.None, 0);
			}
			else
			{
				PresentationParameters pp = Game.GraphicsDevice.PresentationParameters;
				Game.SpriteBatch.Draw(icon, new Vector2(pp.BackBufferWidth / 2 - 32, pp.BackBufferHeight - 130), Color.White);
			}
		}

		public virtual void Think(GameTime gameTime)
		{
			if(pickingUp) // Pickup animation
			{
				// Shrinking by elapsed seconds makes the pickup take about one second.
				if (pickingScale > 0)
					pickingScale -= (float)gameTime.ElapsedGameTime.TotalMilliseconds / 1000;

				// Another power-up reached the inventory first: this one comes back.
				if (pickingScale <= 0 && physicsGeometry != null && Game.Inventory != null)
				{
					pickingUp = false;
					pickingScale = 1;
				}
				else if (pickingScale <= 0 && physicsGeometry != null)
				{
					// Disposing and nulling the Geom stops both branches on later frames, so the
					// power-up rests at scale 0 while held in the inventory.
					physicsGeometry.Dispose();
					physicsGeometry = null;
					
					Game.Inventory = this;
					
					pickingScale = 0;
				}
			}
		}
		
		public virtual void AffectSelf(NetworkGamer target) { }
	}
}
