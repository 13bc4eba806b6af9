using System;

namespace Lormetra.WhatsChanged.Core.Interfaces
{
    // UI-thread dispatcher seam for live Revit state. Armed when the external-event bridge is wired.
    public interface IUiDispatcher
    {
        /// <summary>
        /// Runs the action on the UI thread, where live Revit state may be touched.
        /// </summary>
        void Invoke(Action action);
    }
}
