namespace Cocktail.Utility
{
    /// <summary>
    /// One progress report of a long job (project load, export, print): the steps done so far
    /// and whether any step failed.
    /// </summary>
    public class ProgressData
    {
        public ProgressData(int progress, bool hasErrors)
        {
            Progress = progress;
            HasErrors = hasErrors;
        }

        public int Progress { get; }

        public bool HasErrors { get; }
    }
}
