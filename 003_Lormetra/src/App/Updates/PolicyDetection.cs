#nullable enable
namespace App.Updates
{
    /// <summary>
    /// Holds a name, an alert style, a label, a tag and an optional payload.
    /// </summary>
    public sealed class PolicyDetection
    {
        /// <summary>
        /// These stay null until SetLabel or SetTag is called, so the getters can return null
        /// despite the non-nullable type.
        /// </summary>
        private string _label = null!;
        private string _tag = null!;

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; } = null!;

        /// <summary>
        /// Gets or sets the alert style.
        /// </summary>
        public AlertStyle Style { get; set; }

        public object? Payload { get; set; }

        public string GetLabel()
        {
            return _label;
        }

        public void SetLabel(string label)
        {
            _label = label;
        }

        public string GetTag()
        {
            return _tag;
        }

        public void SetTag(string tag)
        {
            _tag = tag;
        }
    }
}
