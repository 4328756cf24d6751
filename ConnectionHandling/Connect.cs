using System;

namespace Normero.ConnectionHandling
{
    public static class Connect
    {
        /// <summary>
        /// Writes the message as one line to standard output.
        /// </summary>
        public static void Log(string message)
        {
            Console.WriteLine(message);
        }
    }
}
