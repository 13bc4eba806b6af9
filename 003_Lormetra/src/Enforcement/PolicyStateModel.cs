/*
 * Keeps the latest connection state and status text from each snapshot applied to it. Listeners
 * receive one StateChanged event whenever either value differs.
 */
using AccessPolicy;
using App.Updates;
using System;

namespace Enforcement
{
    public sealed class PolicyStateModel : ConfigurationApplier
    {
        public ConnectionState CurrentPolicy { get; private set; }

        public string? StatusText { get; private set; }

        public event EventHandler? StateChanged;

        public ConnectionState GetState() => CurrentPolicy;

        public void AddStateChanged(EventHandler handler) => StateChanged += handler;

        public void RemoveStateChanged(EventHandler handler) => StateChanged -= handler;

        /// <summary>
        /// Both values are stored before the event is raised, so handlers read the new state. For
        /// example, the same state with the status changing from "a" to "b" raises one event, and
        /// an identical snapshot raises none.
        /// </summary>
        public void Apply(ConnectionSnapshot snapshot)
        {
            var policyChanged = !(CurrentPolicy == snapshot.State);
            var statusChanged = !string.Equals(StatusText, snapshot.StatusText, StringComparison.Ordinal);

            CurrentPolicy = snapshot.State;
            StatusText = snapshot.StatusText;

            if (policyChanged | statusChanged)
            {
                StateChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
