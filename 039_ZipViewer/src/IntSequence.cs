static partial class SequenceHelpers
{
    internal sealed partial class IntSequence : k<int>, g, y<int>, o, i
    {
        /// <summary>
        /// Drives the step sequence; set only from the constructor argument.
        /// </summary>
        private int state;
        private int current;
        private int initialThreadId;
        private int counter;
        public int limit;
        [System.Diagnostics.DebuggerHidden]
        public IntSequence(int initialState)
        {
            this.state = initialState;
            // Records the creating thread's id alongside the starting state.
            this.initialThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
        }
    }
}
