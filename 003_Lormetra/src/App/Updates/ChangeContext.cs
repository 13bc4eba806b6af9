namespace App.Updates
{
    public sealed class ChangeContext
    {
        /// <summary>
        /// First, Tag and Second are untyped and default to null.
        /// </summary>
        public object First { get; set; }

        public object Tag { get; set; }

        public object Second { get; set; }

        public ChangeOperation Link { get; set; }
    }
}
