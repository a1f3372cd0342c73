/*
 * A powerup that, when applied, passes the reciprocal of the configured low-gravity modifier and
 * its configured duration to the scene gravity change, reports its scene ID and plays its own cue.
 * The four-argument constructor places it using the game's low-gravity textures.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Dynamics;


namespace ObmeVia
{
    class LowGravity : Powerup
    {

        public LowGravity()
            : base()
        {

        }

        public LowGravity(PhysicsSimulator physicsSimulator, Body physicsBody, float xOffset, float yOffset)
            : base(physicsSimulator, physicsBody, xOffset, yOffset, Game.LowGravity, Game.LowGravityIcon)
        {

        }

        public override void Affect()
        {
            Game.ModifySceneGravity(1f / GameConfig.lowGravityModifier, GameConfig.lowGravityModifierDuration);
        }

        public override byte ID()
        {
            return Scene.PowerupLowGravity;
        }

        public override void PlaySound()
        {
            Game.PowerupLowGravityCue.Play();
        }
    }
}
