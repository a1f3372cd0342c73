/*
 * Reflect power-up: Affect calls Game.ReflectPowerups with GameConfig.reflectDuration, ID returns
 * Scene.PowerupReflect, and PlaySound plays the reflect cue. The parameterless constructor skips
 * the base physics setup, leaving no geometry or textures.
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
	class Reflect : Powerup
	{
		public Reflect() {}
		
		public Reflect(PhysicsSimulator physicsSimulator, Body physicsBody, float xOffset, float yOffset)
			: base(physicsSimulator, physicsBody, xOffset, yOffset, Game.Reflect, Game.ReflectIcon) { }
		
		public override void Affect()
		{
			Game.ReflectPowerups(GameConfig.reflectDuration);
		}
		
		public override byte ID()
		{
			return Scene.PowerupReflect;
		}
		
		public override void PlaySound()
		{
			Game.PowerupReflectCue.Play();
		}
	}
}
