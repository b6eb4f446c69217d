namespace DalmeLio.Transfers.EventArgs
{
    /// <summary>
    /// Progress of an archive extraction, in percent, with the entry being written.
    /// </summary>
    public class ExtractionProgressEventArgs : System.EventArgs
    {
        private readonly float progress;
        private readonly string currentEntry;

        public ExtractionProgressEventArgs(float progress, string currentEntry = null)
        {
            this.progress = progress;
            this.currentEntry = currentEntry;
        }

        public float Progress => progress;

        public string CurrentEntry => currentEntry;
    }
}
