namespace Cocktail
{
    /// <summary>
    /// What the progress dialog of <see cref="DialogUtility.RunAsyncWithDialog"/> shows.
    /// </summary>
    internal sealed class ProgressOptions
    {
        /// <summary>
        /// Message shown while the job runs.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Number of steps the job reports.
        /// </summary>
        public int MaxValue { get; set; }

        /// <summary>
        /// The file or folder the job writes, offered as a link when it has finished; may be <see langword="null"/>.
        /// </summary>
        public string Target { get; set; }

        /// <summary>
        /// Shows the dialog modeless instead of modal.
        /// </summary>
        public bool SimpleDialog { get; set; }

        /// <summary>
        /// Message shown when the job has finished, from its status code.
        /// </summary>
        public Func<int, string> CompletedMessage { get; set; } = status => status == 0 ? "Done." : "Done with " + status + " error(s). See the log for details.";
    }
}
