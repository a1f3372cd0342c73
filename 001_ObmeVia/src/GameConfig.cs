using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace ObmeVia
{
    /// <summary>
    /// Tuning values of the game and the map rotation. Durations and times are in milliseconds,
    /// distances in pixels.
    /// </summary>
    static class GameConfig
    {
        /// <summary>
        /// Pixel size of one map tile; one texel of a map texture is one tile.
        /// </summary>
        public static int tileTextureSize = ObmeVia.blockSize;

        /// <summary>
        /// Strength of gravity, in pixels per second squared.
        /// </summary>
        public static float gravity = 400f;

        /// <summary>
        /// High gravity multiplies gravity by this; low gravity divides it by its value.
        /// </summary>
        public static float highGravityModifier = 2f;
        public static float lowGravityModifier = 2f;
        public static int highGravityModifierDuration = 5000;
        public static int lowGravityModifierDuration = 5000;

        /// <summary>
        /// Angle in radians added to the view while a rotate map powerup works.
        /// </summary>
        public static float sceneRotationModifier = MathHelper.Pi;
        public static int sceneRotationDuration = 5000;

        public static int reflectDuration = 10000;
        public static int controllingDuration = 5000;

        /// <summary>
        /// Range of the random wait between two lightnings on a storm map.
        /// </summary>
        public static int minThunderTime = 3000;
        public static int maxThunderTime = 10000;

        /// <summary>
        /// Lamp light on a storm map, as fractions of the screen width.
        /// </summary>
        public static float lampRange = 0.25f;
        public static float lampInnerRange = 0.5f;

        /// <summary>
        /// Rotation of the menu background map when it is loaded.
        /// </summary>
        public static float menuMapStartRotation = 0f;

        public static NetworkSessionType NetworkSessionTypeToUse = NetworkSessionType.SystemLink;

        /// <summary>
        /// The maps in the order they are played.
        /// </summary>
        public static ObmeVia.MapData[] mapRotation = new ObmeVia.MapData[]
        {
            new ObmeVia.MapData("level01", false, "Level 1"),
            new ObmeVia.MapData("level02", true, "Level 2"),
            new ObmeVia.MapData("level03", false, "Level 3"),
        };
    }
}
