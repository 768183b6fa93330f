using System.Threading.Tasks;

namespace GaldaLin.TouchApp.Viewer
{
    internal static class TaskDefer
    {
        const string TAG = "TaskDefer";

        /// <summary>
        /// Lets the task run on without anyone waiting for it; a fault is logged.
        /// </summary>
        public static void DeferToBackground(this Task task)
        {
            task.ContinueWith(t =>
                TraceLog.Error(TAG, "Background task failed: {0} - {1}", t.Exception.GetBaseException().GetType().Name, t.Exception.GetBaseException().Message),
                TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
