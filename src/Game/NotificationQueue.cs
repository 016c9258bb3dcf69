/*
 * Passes label 28 to 31, or null, to the static Worker delegate through BeginInvoke, so each call
 * returns without waiting.
 */
using System.Threading;

namespace Game
{
    public class NotificationQueue
    {
        /// <summary>
        /// Must be assigned before any Queue method runs.
        /// </summary>
        internal static WaitCallback Worker;

        internal static void QueueFirstNotice()
        {
            Worker.BeginInvoke(ToggleBar.GetLabel(28), null, null);
        }

        internal static void QueueSecondNotice()
        {
            Worker.BeginInvoke(ToggleBar.GetLabel(29), null, null);
        }

        public static void QueueThirdNotice()
        {
            Worker.BeginInvoke(ToggleBar.GetLabel(30), null, null);
        }

        public static void QueueFourthNotice()
        {
            Worker.BeginInvoke(ToggleBar.GetLabel(31), null, null);
        }
        
        public static void QueueEmpty()
        {
            Worker.BeginInvoke(null, null, null);
        }
    }
}
