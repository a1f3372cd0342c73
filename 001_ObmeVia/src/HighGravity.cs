/*
 * A powerup that raises scene gravity for a configured time when applied. It passes its sprite and
 * icon to the Powerup base constructor and overrides the effect, identifier and sound hooks.
 */
namespace ObmeVia
{
    class HighGravity : Powerup
    {
        /// <summary>
        /// default constructor for reflection
        /// </summary>
        public HighGravity()
        { }

        /// <summary>
        /// public constructor
        /// </summary>
        public HighGravity(FarseerGames.FarseerPhysics.PhysicsSimulator physicsSimulator, FarseerGames.FarseerPhysics.Dynamics.Body physicsBody,
            float xOffset, float yOffset) : base(physicsSimulator, physicsBody, xOffset, yOffset,
                Game.HighGravity, Game.HighGravityIcon)
        {
        }

        /// <summary>
        /// ChangeGravity
        /// </summary>
        public override void Affect()
        {            
            // Both the strength and how long it lasts come from GameConfig, so tuning happens
            // there.
            ObmeVia.Game.ModifySceneGravity(GameConfig.highGravityModifier, GameConfig.highGravityModifierDuration);
        }

        public override byte ID()
        {
            return Scene.PowerupHighGravity;
        }

        public override void PlaySound()
        {
            Game.PowerupHighGravityCue.Play();
        }
    }
}
