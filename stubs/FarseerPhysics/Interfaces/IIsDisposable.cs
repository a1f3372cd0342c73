// A small replacement for Farseer Physics 2.x: what the simulator asks of bodies and shapes that
// can be taken out of it.
namespace FarseerGames.FarseerPhysics.Interfaces
{
    /// <summary>
    /// Something the simulator drops at the start of its next Update once it has been disposed.
    /// </summary>
    internal interface IIsDisposable
    {
        bool IsDisposed { get; }
    }
}
