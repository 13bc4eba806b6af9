namespace App.Updates
{
    public sealed class ChangeContext
    {
        /// <summary>
        /// EventArgs, Document and Sender are untyped and default to null.
        /// </summary>
        public object EventArgs { get; set; }

        public object Document { get; set; }

        public object Sender { get; set; }

        public ChangeOperation UndoAction { get; set; }
    }
}
