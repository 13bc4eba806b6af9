using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Revit
{
    /// <summary>
    /// A fingerprint saved under a label, with the watch that has followed its document since.
    /// Disposing it ends the watch.
    /// </summary>
    internal sealed class FingerprintBaseline : System.IDisposable
    {
        public FingerprintBaseline(string documentTitle, Fingerprint fingerprint, ModelWatch watch)
        {
            DocumentTitle = documentTitle;
            Fingerprint = fingerprint;
            Watch = watch;
        }

        public string DocumentTitle { get; }

        public Fingerprint Fingerprint { get; }

        public ModelWatch Watch { get; }

        public void Dispose() => Watch.Dispose();
    }
}
