/*
 * Static helpers for 2D vectors used by the physics code: turning a unit direction into an angle
 * and back, squared distance, and capping a vector's length.
 */
using System;
using Microsoft.Xna.Framework;


namespace ObmeVia.Physics
{
    public static class Vector2Ex
    {
        /// <summary>
        /// Expects a unit vector: asin of Y gives an angle between -π/2 and π/2, mirrored to π -
        /// angle when X is negative; (-0.6, 0.8) gives π - 0.927 ≈ 2.214.
        /// </summary>
        public static float VectorToFloat( Vector2 value )
        {
            float angle = (float) Math.Asin( value.Y );
            if ((value.X < 0)&&(value.Y > 0))
                angle = (float) Math.PI - angle;
            else if ((value.X < 0)&&(value.Y < 0))
                angle = (float) Math.PI - angle;
            return angle;
        }

        public static Vector2 FloatToVector( float angle )
        {
            Vector2 value = new Vector2();

            value.X = (float)Math.Cos( angle );
            value.Y = (float)Math.Sin( angle );

            return value;
        }

        public static float DistanceSqrd( Vector2 value1, Vector2 value2)
        {
            // Squared distance without a square root; (0,0) and (3,4) give 25.
            return (( value1.X - value2.X )*( value1.X - value2.X) + ( value1.Y - value2.Y )*( value1.Y - value2.Y ));
        }

        /// <summary>
        /// Changes the vector only when it is longer than scale; then it is shortened to scale.
        /// </summary>
        public static void MaxScale( ref Vector2 value, float scale )
        {
            float valueScale = value.Length();

            if (valueScale > scale)
            {
                Vector2 zero = new Vector2();
                // Interpolating from zero by scale/length scales the vector; (6, 8) with scale 5
                // becomes (3, 4).
                Vector2.Lerp( ref zero, ref value, scale / valueScale, out value);
            }
        }
    }
}
