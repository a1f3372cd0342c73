/*
 * Force-gravity power-up. Affect passes GameConfig.controllingDuration to Game.OnForceGravity.
 * AffectSelf overrides the base class's empty method and hands the same duration and a target
 * gamer to Game.ControlGamer. ID returns Scene.PowerupForceGravity, and PlaySound plays its cue.
 */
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
	class ForceGravity : Powerup
	{
		public ForceGravity() {}
		
		public ForceGravity(PhysicsSimulator physicsSimulator, Body physicsBody, float xOffset, float yOffset)
			: base(physicsSimulator, physicsBody, xOffset, yOffset, Game.ForceGravity, Game.ForceGravityIcon) { }
		
		public override void Affect()
		{
			Game.OnForceGravity(GameConfig.controllingDuration);
		}
		
		public override void AffectSelf(NetworkGamer target)
		{
			Game.ControlGamer(GameConfig.controllingDuration, target);
		}
		
		public override byte ID()
		{
			return Scene.PowerupForceGravity;
		}
		
		public override void PlaySound()
		{
			Game.PowerupForceGravityCue.Play();
		}
	}
}
