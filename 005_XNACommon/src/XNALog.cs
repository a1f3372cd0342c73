using System;


namespace XNACommon
{
    /// <summary>
    /// Debug output. Callers end their own lines, so nothing is appended.
    /// </summary>
    public static class XNALog
    {
        public static void debug(string lText)
        {
            Console.Write(lText);
        }
    }
}
