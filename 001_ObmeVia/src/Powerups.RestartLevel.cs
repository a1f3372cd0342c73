/*
 * Restart power-up: Affect calls Game.DoRestartLevel with no duration, ID returns
 * Scene.PowerupRestartLevel, and PlaySound plays its cue. Only the four-argument constructor
 * creates geometry and assigns the sprite and icon through the base class.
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
	class RestartLevel : Powerup
	{
		public RestartLevel() {}
		
		public RestartLevel(PhysicsSimulator physicsSimulator, Body physicsBody, float xOffset, float yOffset)
			: base(physicsSimulator, physicsBody, xOffset, yOffset, Game.RestartLevel, Game.RestartLevelIcon) { }
		
		public override void Affect()
		{
			Game.DoRestartLevel();
		}
		
		public override byte ID()
		{
			return Scene.PowerupRestartLevel;
		}
		
		public override void PlaySound()
		{
			Game.PowerupRestartLevelCue.Play();
		}
	}
}
