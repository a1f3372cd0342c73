using System;


namespace XNACommon
{
    /// <summary>
    /// Texture coordinate helper that PG2DParticleSystem creates in Init; nothing reads it yet.
    /// </summary>
    public class XNAUVCoord
    {
    }
}
