using Lormetra.ModelGuard.Core.Services;

namespace App.Updates
{
    public sealed class ConnectionSnapshot
    {
        public ConfigurationDocument Document { get; set; }

        public ConnectionState State { get; set; }

        public string StatusText { get; set; }

        public string Label { get; set; }

        /// <summary>
        /// True whenever Document is non-null; StatusText may still be null when this is true.
        /// </summary>
        public bool HasDocument
        {
            get
            {
                return this.Document != null;
            }
        }

        public void Complete(ConnectionState state)
        {
            this.State = state;
        }

        public void Fail(string statusText)
        {
            this.StatusText = statusText;
        }

        /// <summary>
        /// The outcome of a configuration load: its document, state and error key.
        /// </summary>
        public static ConnectionSnapshot From(ConfigurationLoadResult result)
        {
            return new ConnectionSnapshot { Document = result.Document, State = result.State, StatusText = result.ErrorMessage };
        }
    }
}
