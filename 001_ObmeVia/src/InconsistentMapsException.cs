using System;

namespace ObmeVia
{
    // Thrown when physics is enabled, but the maps haven't loaded everything by the end of initialization
    class InconsistentMapsException : Exception
    {
        /// <summary>
        /// Carries no message. The class comment above describes when it is thrown.
        /// </summary>
        public InconsistentMapsException() : base()
        {}
    }
}
