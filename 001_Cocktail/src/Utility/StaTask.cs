using System.Threading;

namespace Cocktail.Utility
{
    /// <summary>
    /// Runs work on its own STA thread, as WPF rendering off the UI thread needs.
    /// </summary>
    public static class StaTask
    {
        /// <summary>
        /// Starts <paramref name="action"/> on a new STA thread; the task completes when it returns (or faults with its exception).
        /// </summary>
        public static Task Start(Action action)
        {
            var completion = new TaskCompletionSource();
            var thread = new Thread(() =>
            {
                try
                {
                    action();
                    completion.SetResult();
                }
                catch (Exception e)
                {
                    completion.SetException(e);
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            return completion.Task;
        }
    }
}
