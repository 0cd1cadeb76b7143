namespace Cocktail.Utility
{
    /// <summary>
    /// Runs a job on a thread of its own in a single-threaded apartment, as WPF controls and
    /// RenderTargetBitmap need (exports render off the UI thread). The task ends with the job,
    /// faulted if the job throws.
    /// </summary>
    public static class StaTask
    {
        public static Task Start(Action action)
        {
            TaskCompletionSource<object> completion = new TaskCompletionSource<object>();
            Thread thread = new Thread(() =>
            {
                try
                {
                    action();
                    completion.SetResult(null);
                }
                catch (Exception ex)
                {
                    completion.SetException(ex);
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            return completion.Task;
        }
    }
}
