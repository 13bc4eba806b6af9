/*
 * Names the main screen's phases, from the update check through downloading to the final waiting
 * state.
 */
using System.Windows;
using Lormetra.Updater;
using Lormetra.UpdateManager.Core;
using Lormetra.UpdateManager.Infrastructure;

namespace Lormetra.UpdateManager.ViewModels
{
    public enum MainScreenState
    {
        Checking,
        UpToDate,
        UpdatesAvailable,
        Downloading,
        WaitingForRevit,
    }
}
