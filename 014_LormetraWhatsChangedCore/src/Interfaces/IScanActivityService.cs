using System;

namespace Lormetra.WhatsChanged.Core.Interfaces
{
    public interface IScanActivityService
    {
        /// <summary>
        /// Read by the UI to switch between scanning and idle states.
        /// </summary>
        bool IsScanning { get; }
        /// <summary>
        /// Percent value, expected in the range 0 to 100.
        /// </summary>
        int ProgressPercent { get; }

        /// <summary>Raised on the thread that called BeginScan / EndScan / ReportProgress.</summary>
        event Action StateChanged;

        /// <summary>
        /// Each BeginScan should be matched by EndScan, including on cancel or failure, or the UI
        /// stays in the scanning state.
        /// </summary>
        void BeginScan();
        void EndScan();

        /// <summary>Safe to call from a background thread; implementation marshals to the UI thread.</summary>
        void ReportProgress(int percent);
    }
}
