// Stands in for XNA 3.1's GameTime.ElapsedRealTime and GameTime.TotalRealTime, which MonoGame 3.8.3
// lacks. With a variable time step, game time is real time.
using System;

namespace Microsoft.Xna.Framework
{
    public static class GameTimeCompat
    {
        extension(GameTime lGameTime)
        {
            public TimeSpan ElapsedRealTime => lGameTime.ElapsedGameTime;

            public TimeSpan TotalRealTime => lGameTime.TotalGameTime;
        }
    }
}
