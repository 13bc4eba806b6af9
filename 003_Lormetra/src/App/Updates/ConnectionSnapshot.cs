using Lormetra.ModelGuard.Core.Services;

namespace App.Updates
{
    public sealed class ConnectionSnapshot
    {
        public ConfigurationDocument Header { get; set; }

        public ConnectionState State { get; set; }

        public string StatusText { get; set; }

        public string Label { get; set; }

        /// <summary>
        /// True whenever Header is non-null; StatusText may still be null when this is true.
        /// </summary>
        public bool CategoryAttribute
        {
            get
            {
                return this.Header != null;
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
            return new ConnectionSnapshot { Header = result.Document, State = result.State, StatusText = result.ErrorMessage };
        }
    }
}
