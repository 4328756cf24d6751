/*
 * Forwards messages of level 5 or lower to the connection log, tagged with the thread id.
 */
namespace Normero.ProfileHandling
{
    public class Logger
    {
        static int max=5;

        public static void Do(int level, string message)
        {
            if(level<=max)
                Normero.ConnectionHandling.Connect.Log("---"+System.Threading.Thread.CurrentThread.ManagedThreadId+":"+message);
        }
    }
}
