namespace GaldaLin.TouchApp.Viewer
{
    /// <summary>
    /// How many of the cache requests are done.
    /// </summary>
    public class ProgressStatus
    {
        public ProgressStatus(int current, int total)
        {
            Current = current;
            Total = total;
        }

        public int Current { get; private set; }
        public int Total { get; private set; }
    }
}
