/*
 * Holds per-player display data: a colour, the player's RemoteBall and an optional avatar.
 * InitAvatar builds the AvatarRenderer and starts the Stand0 preset, and both avatar properties
 * stay null until then. Animate advances the current animation by each frame's elapsed time and
 * does nothing before an animation exists.
 */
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
	class PlayerInfo
	{
		Color color;
		RemoteBall remoteBall;
		
		public Color Color
		{
			get { return color; }
			set { color = value; }
		}
		
		public RemoteBall RemoteBall
		{
			get	{ return remoteBall; }
			set	{ remoteBall = value; }
		}
		
		
		AvatarRenderer avatarRenderer;
		AvatarAnimation avatarAnimation;
		AvatarDescription avatarDescription;
		
		public AvatarRenderer AvatarRenderer { get { return avatarRenderer; } }
		public AvatarAnimation AvatarAnimation { get { return avatarAnimation; } }
		
		public PlayerInfo(RemoteBall remoteBall, Color color)
		{
			this.remoteBall = remoteBall;
			this.color = color;
		}
		
		public void InitAvatar(AvatarDescription avatarDescription)
		{
			this.avatarDescription = avatarDescription;
			avatarRenderer = new AvatarRenderer(avatarDescription, true);
			
			ChangeAvatarAnimation(AvatarAnimationPreset.Stand0);
		}
		
		public void ChangeAvatarAnimation(AvatarAnimationPreset animation)
		{
			// Each call creates a fresh AvatarAnimation, so a preset restarts from its beginning.
			avatarAnimation = new AvatarAnimation(animation);
		}
		
		public void Animate(GameTime gameTime)
		{
			if (avatarAnimation != null)
			{
				// The false argument is the loop flag, so the animation does not wrap back to its
				// start.
				avatarAnimation.Update(gameTime.ElapsedGameTime, false);
			}
		}
	}
}
