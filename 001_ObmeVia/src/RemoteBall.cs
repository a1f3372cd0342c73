/*
 * Animates and draws a ball whose position, rotation, color and map are set from outside. Think
 * advances its timers each frame and Draw renders it in three sprite-batch passes: the ball, an
 * ice overlay while frozen, and additive fire particles. LightUp queues 100 fire particles, which
 * Think releases one every 20 ms and removes once their own Think returns false. Setting
 * FreezeTime starts a freeze, and Think plays the ice cue on the next frame.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ObmeVia
{
	class RemoteBall
	{
		/// <summary>
		/// The running game.
		/// </summary>
		private static ObmeVia Game { get { return ObmeVia.Game; } }

		Vector2 position = new Vector2(100, 100);
		float rotation;
		float radius;
		Color color = new Color(255, 255, 255, 128);
		int mapIndex;
		bool exists;
		
		List<BallFireParticle> fireParticles = new List<BallFireParticle>();
		/// <summary>
		/// Scratch list shared by all instances; it is filled and then cleared within one Think
		/// call.
		/// </summary>
		static List<BallFireParticle> deadFireParticles = new List<BallFireParticle>();
		int fireParticleCache;
		int timeToEmit;
		int timeToNextEmit;

		/// <summary>
		/// -500 means not frozen; a freeze counts down from its set value through zero to -500.
		/// </summary>
		int freezeTime = -500;
		int lastFreezeTime = -500;
		const int freezeStartTime = 2000;

		int finishTime = -1;

		public Color Color
		{
			get { return color; }
			set { color = value; }
		}

		public Vector2 Position
		{
			get { return position; }
			set { position = value; }
		}

		public float Rotation
		{
			get { return rotation; }
			set { rotation = value; }
		}

		public int MapIndex
		{
			get { return mapIndex; }
			set { mapIndex = value; }
		}

		public bool Exists
		{
			get { return exists; }
			set { exists = value; }
		}

		public int FreezeTime
		{
			set
			{
				freezeTime = value;
			}
		}

		public int FinishTime
		{
			get { return finishTime; }
			set { finishTime = value; }
		}

		public RemoteBall(float radius)
		{
			this.radius = radius;
		}

		public void Draw(GraphicsDevice graphicsDevice, Matrix sceneTransform)
		{
			// Balls on other maps are skipped entirely, including their particles.
			if (mapIndex != Game.ActiveMapIndex)
				return;

			Game.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Texture, SaveStateMode.None, sceneTransform);

			Game.SpriteBatch.Draw(Game.BallTexture, position, null, color, rotation,
				new Vector2(16, 16), 1, SpriteEffects.None, 0);

			Game.SpriteBatch.End();

			if (freezeTime > -500)
			{
				Game.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Texture, SaveStateMode.None, sceneTransform);
				byte alpha = 160;

				// Fades in over the first 500 ms and out over the last 500 ms; e.g. freezeTime
				// 1800 gives 160*200/500 = 64, and -250 gives 80, each then halved.
				if (freezeTime > freezeStartTime - 500)
				{
					alpha = (byte) (160f * ((freezeStartTime - freezeTime) / 500f));
				}
				else if (freezeTime < 0)
				{
					alpha = (byte) (160f * ((500 + freezeTime) / 500f));
				}

				alpha /= 2;

				int halfWidth = Game.IceOnBall.Width / 2;
				Game.SpriteBatch.Draw(Game.IceOnBall, position, null, new Color(255, 255, 255, (int)alpha), rotation,
					new Vector2(halfWidth, halfWidth), 1, SpriteEffects.None, 0);

				Game.SpriteBatch.End();
			}

			Game.SpriteBatch.Begin(SpriteBlendMode.Additive, SpriteSortMode.Texture, SaveStateMode.None, sceneTransform);

			foreach (BallFireParticle bfp in fireParticles)
			{
				bfp.Draw(2);
			}

			Game.SpriteBatch.End();

			return;
		}

		public void Think(GameTime gameTime)
		{
			if (freezeTime > -500)
			{
				// The countdown can overshoot below -500, which still ends the freeze.
				freezeTime -= (int) gameTime.ElapsedGameTime.TotalMilliseconds;
			}

			if (fireParticleCache > 0)
			{
				timeToEmit -= (int) gameTime.ElapsedGameTime.TotalMilliseconds;

				if (timeToEmit <= 0) 
				{
					fireParticles.Add(new BallFireParticle(position, rotation));
					timeToEmit = timeToNextEmit;
					--fireParticleCache;
				}
			}

			foreach (BallFireParticle bfp in fireParticles)
			{
				if (!bfp.Think(gameTime))
				{
					deadFireParticles.Add(bfp);
				}
			}

			// Removal happens after the loop because changing a list inside foreach over it
			// throws.
			foreach (BallFireParticle dfp in deadFireParticles)
			{
				fireParticles.Remove(dfp);
			}

			deadFireParticles.Clear();

			// The timer only rises when FreezeTime was set since the last frame.
			if (lastFreezeTime < freezeTime)
			{
				Game.IceCollisionCue.Play();
			}

			lastFreezeTime = freezeTime;
		}

		public void LightUp()
		{
			fireParticleCache = 100;
			timeToEmit = 0;
			timeToNextEmit = 20;

			Game.FireWallCollisionCue.Play();
		}
	}
}
