namespace App.Updates
{
    public sealed class CommandGuardArgs
    {
        public string PolicyId { get; set; }

        public string CommandKey { get; set; }

        public string Details { get; set; }

        /// <summary>
        /// Document is untyped; readers must cast it to whatever the sender stored.
        /// </summary>
        public object Document { get; set; }

        public bool Cancel { get; set; }

        public void SetCancelled(bool cancel)
        {
            this.Cancel = cancel;
        }
    }
}
