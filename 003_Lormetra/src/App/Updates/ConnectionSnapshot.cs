using AccessPolicy;

namespace App.Updates
{
    public sealed class ConnectionSnapshot
    {
        public AccessConfiguration Header { get; set; }

        public ConfigurationState Body { get; set; }

        public string Title { get; set; }

        public string Label { get; set; }

        /// <summary>
        /// True whenever Header is non-null; Body may still be null when this is true.
        /// </summary>
        public bool CategoryAttribute
        {
            get
            {
                return this.Header != null;
            }
        }
    }
}
