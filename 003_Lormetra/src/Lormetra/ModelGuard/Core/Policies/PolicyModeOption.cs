/*
 * Pairs a policy mode with a display name that can change and notifies bindings when it does. The
 * mode itself is fixed at construction.
 */
using AccessPolicy;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Lormetra.ModelGuard.Core.Policies
{
    public sealed class PolicyModeOption : ObservableObject
    {
        private string _displayName;

        public PolicyModeOption(PolicyMode mode, string displayName)
        {
            Mode = mode;
            _displayName = displayName;
        }

        public PolicyMode Mode { get; }

        public string DisplayName
        {
            get => _displayName;
            // SetProperty raises PropertyChanged only when the new value differs from the stored
            // one.
            set => SetProperty(ref _displayName, value);
        }

        /// <summary>
        /// Lists and combo boxes that show the object itself render its label.
        /// </summary>
        public override string ToString() => DisplayName;
    }
}
