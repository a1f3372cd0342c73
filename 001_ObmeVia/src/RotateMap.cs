using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Dynamics;

namespace ObmeVia
{
    /// <summary>
    /// Powerup that makes the scene rotate.
    /// </summary>
    class RotateMap : Powerup
    {
        public RotateMap()
            : base()
        {

        }

        /// <summary>
        /// The placed form sits in the physics world with an offset. The parameterless form above
        /// has no body and serves only as an inventory or network item.
        /// </summary>
        public RotateMap(PhysicsSimulator physicsSimulator, Body physicsBody, float xOffset, float yOffset)
            : base(physicsSimulator, physicsBody, xOffset, yOffset, ObmeVia.Game.RotateMap, ObmeVia.Game.RotateMapIcon)
        {

        }

        /// <summary>
        /// This powerup simply rotates the scene.
        /// </summary>
        public override void Affect()
        {
            // Rotation strength and duration come from GameConfig, so every use behaves the same.
            ObmeVia.Game.RotateScene(GameConfig.sceneRotationModifier, GameConfig.sceneRotationDuration);
        }

        /// <summary>
        /// The identifier of the powerup.
        /// </summary>
        public override byte ID()
        {
            // Passed to PlayPowerupSound when the item is used. It must stay distinct from every
            // other powerup's ID so the right sound plays.
            return Scene.PowerupRotateMap;
        }

        /// <summary>
        /// Play the sound aassociated with the powerup.
        /// </summary>
        public override void PlaySound()
        {
            ObmeVia.Game.PowerupRotateMapCue.Play();
        }
    }
}
