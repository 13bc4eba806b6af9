/*
 * Keeps a Revit ribbon PushButton's tooltip and small and large icons matched to the
 * ConnectionState from ConfigurationApplier, and rebuilds the tooltip when the language changes.
 * Initialize must run first: it stores the button, wraps the nested handler in an ExternalEvent
 * and subscribes to both change sources, and Release undoes all of that. State changes, language
 * changes and Refresh all go through RequestUpdate, which raises the external event so that
 * ApplyState later runs in Revit's API context. Errors while setting icons or the tooltip are
 * reported and swallowed.
 */
using AccessPolicy;
using Autodesk.Revit.UI;
using Localization;
using Nice3point.Revit.Extensions.UI;
using System;

namespace App.Updates;

/// <summary>
/// Keeps the ribbon button's icons and tooltip in line with the configuration state
/// and the current language.
/// </summary>
public sealed class ConnectionStatusButton
{
    private readonly ConfigurationApplier _connectionStateManager;
    private readonly ILocalizationService _localization;

    /// <summary>
    /// Null before Initialize and after Release, and RequestUpdate and ApplyState return early
    /// while it is null, so late events do nothing.
    /// </summary>
    private PushButton? _pushButton;
    private ExternalEvent? _applyEvent;
    private ApplyEventHandler? _applyHandler;

    public ConnectionStatusButton(ConfigurationApplier connectionStateManager, ILocalizationService localization)
    {
        _connectionStateManager = connectionStateManager;
        _localization = localization;
    }

    public void Initialize(PushButton pushButton, UIControlledApplication application)
    {
        _pushButton = pushButton;
        _applyHandler = new ApplyEventHandler(this);
        _applyEvent = ExternalEvent.Create(_applyHandler);

        // Each handler is removed before it is added, so calling Initialize again re-registers it
        // rather than just adding another subscription.
        _connectionStateManager.RemoveStateChanged(OnConnectionStateChanged);
        _connectionStateManager.AddStateChanged(OnConnectionStateChanged);
        _localization.RemoveStateChanged(OnLocalizationChanged);
        _localization.AddStateChanged(OnLocalizationChanged);

        // Pushes the current state at once, so the button is right before any change event fires.
        RequestUpdate();
    }

    public void Release()
    {
        // Unsubscribing comes before disposing the event, so no change notification reaches
        // RequestUpdate while the event is torn down.
        _connectionStateManager.RemoveStateChanged(OnConnectionStateChanged);
        _localization.RemoveStateChanged(OnLocalizationChanged);

        _applyEvent?.Dispose();
        _applyEvent = null;
        _applyHandler = null;
        _pushButton = null;
    }

    public void Refresh()
    {
        RequestUpdate();
    }

    private void OnConnectionStateChanged(object? sender, EventArgs args)
    {
        RequestUpdate();
    }

    private void OnLocalizationChanged(object? sender, EventArgs args)
    {
        RequestUpdate();
    }

    private void RequestUpdate()
    {
        if (_pushButton == null)
        {
            return;
        }

        // The ribbon is updated from Revit's API context when the external event is available.
        if (_applyEvent != null)
        {
            // Raise only queues the request; ApplyEventHandler.Execute reads the state when Revit
            // runs it, not when the request was made.
            _applyEvent.Raise();
            return;
        }

        // Applies the state directly on the calling thread, without the external event.
        ApplyState(_connectionStateManager.GetState());
    }

    private void ApplyState(ConnectionState state)
    {
        if (_pushButton == null)
        {
            return;
        }

        try
        {
            var (smallImage, largeImage) = GetIcons(state);
            _pushButton.ToolTip = BuildToolTip(state);
            _pushButton.SetImage(smallImage);
            _pushButton.SetLargeImage(largeImage);
        }
        catch (Exception exception)
        {
            ErrorReporter.Report(exception);
        }
    }

    /// <summary>
    /// Connected and CachedConfiguration each have their own icon pair, and every other state,
    /// SafeMode and NotConfigured included, shares the default pair.
    /// </summary>
    private static (string SmallImage, string LargeImage) GetIcons(ConnectionState state)
    {
        switch (state)
        {
            case ConnectionState.Connected:
                return (StringTable.Text51(), StringTable.Text52());
            case ConnectionState.CachedConfiguration:
                return (StringTable.Text53(), StringTable.Text54());
            default:
                return (StringTable.Text55(), StringTable.Text56());
        }
    }

    /// <summary>
    /// The tooltip is a localized status text followed by an unlocalized suffix chosen by IsReady;
    /// for example, Connected with localization ready gives Localize(Text57) followed by Text63.
    /// </summary>
    private string BuildToolTip(ConnectionState state)
    {
        string status;
        switch (state)
        {
            case ConnectionState.Connected:
                status = _localization.Localize(StringTable.Text57());
                break;
            case ConnectionState.CachedConfiguration:
                status = _localization.Localize(StringTable.Text58());
                break;
            case ConnectionState.SafeMode:
                status = _localization.Localize(StringTable.Text59());
                break;
            case ConnectionState.NotConfigured:
                status = _localization.Localize(StringTable.Text60());
                break;
            default:
                status = _localization.Localize(StringTable.Text61());
                break;
        }

        var suffix = _localization.IsReady() ? StringTable.Text63() : StringTable.Text62();
        return status + suffix;
    }

    /// <summary>
    /// Holds its owner so that Execute can reach the private ApplyState and read fresh state when
    /// Revit calls it.
    /// </summary>
    private sealed class ApplyEventHandler : IExternalEventHandler
    {
        private readonly ConnectionStatusButton _owner;

        public ApplyEventHandler(ConnectionStatusButton owner)
        {
            _owner = owner;
        }

        public void Execute(UIApplication application)
        {
            _owner.ApplyState(_owner._connectionStateManager.GetState());
        }

        public string GetName() => StringTable.LookupString965();
    }
}
