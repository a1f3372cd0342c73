// Stands in for the Xbox 360 Thread.SetProcessorAffinity of XNA 3.1, which .NET lacks. The
// operating system places threads itself, so it does nothing.
namespace System.Threading
{
    public static class ThreadCompat
    {
        extension(Thread lThread)
        {
            public void SetProcessorAffinity(params int[] hardwareThreads)
            {
            }
        }
    }
}
