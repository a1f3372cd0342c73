#region Using Statements
using System.Threading;

#endregion

namespace ObmeVia
{
    /// <summary>
    /// The main class.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // The main thread is pinned to hardware thread 1; the physics thread pins itself to
            // hardware thread 4, so the two do not compete for a core.
            Thread.CurrentThread.SetProcessorAffinity(new int[] { 1 });
            using (ObmeVia game = new ObmeVia())
            {
                game.Run();
            }
        }
    }
}
