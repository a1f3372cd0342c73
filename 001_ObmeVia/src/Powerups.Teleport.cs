/*
 * Teleport power-up: Affect calls Game.TeleportBall, ID returns Scene.PowerupTeleport, and
 * PlaySound plays its cue. The four-argument constructor passes the Teleport sprite and icon to
 * the base class; the parameterless one sets up nothing.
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
	class Teleport : Powerup
	{
		public Teleport() {}
		
		public Teleport(PhysicsSimulator physicsSimulator, Body physicsBody, float xOffset, float yOffset)
			: base(physicsSimulator, physicsBody, xOffset, yOffset, Game.Teleport, Game.TeleportIcon) { }
		
		public override void Affect()
		{
			Game.TeleportBall();
		}
		
		public override byte ID()
		{
			return Scene.PowerupTeleport;
		}
		
		public override void PlaySound()
		{
			Game.PowerupTeleportCue.Play();
		}
	}
}
