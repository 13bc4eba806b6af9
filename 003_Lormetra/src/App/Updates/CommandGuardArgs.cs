namespace App.Updates
{
    public sealed class CommandGuardArgs
    {
        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Data is untyped; readers must cast it to whatever the sender stored.
        /// </summary>
        public object Data { get; set; }

        public bool IsActive { get; set; }
    }
}
