// A small replacement for Farseer Physics 2.x: the gravity that acts on every moving body.
using System.Collections.Generic;
using FarseerGames.FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;

namespace FarseerGames.FarseerPhysics.Controllers
{
    /// <summary>
    /// Accelerates every body that is not static by the simulator's gravity.
    /// </summary>
    internal static class GravityController
    {
        public static void Apply(List<Body> bodies, Vector2 gravity, float dt)
        {
            foreach (Body body in bodies)
            {
                if (!body.isStatic)
                {
                    body.linearVelocity += gravity * dt;
                }
            }
        }
    }
}
