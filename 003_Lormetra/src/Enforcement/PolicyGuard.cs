/*
 * Links configured policy rules to the document guard. Initialize attaches every policy plugin and
 * registers callbacks for the guard: a pair of predicates plus blocked and justify handlers per
 * guarded area, a command-guard handler and a change handler. Each decision reads the current
 * configuration and the license-based enforcement switch when it is called. StrictBlock writes an
 * event-log entry and shows a blocked message. Justify asks for a reason, either through the
 * dialog or through the guard's justification UI, with a minimum length only when a reason is
 * required. The in-place grant fields carry an accepted command justification over to the next
 * matching document change.
 */
using AccessPolicy;
using App.Updates;
using Lormetra.Licensing;
using Lormetra.ModelGuard.Core.AgentRead;
using Lormetra.ModelGuard.Core.Logging;
using Localization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enforcement
{
    public sealed class PolicyGuard : IRefreshable
    {
        private readonly ConfigurationService _configurationService;
        private readonly IAuthorizationService _administratorAuthorizer;
        private readonly IEventLog _eventLog;
        private readonly DialogBase _dialog;
        private readonly DocumentGuardBase _documentGuard;
        private readonly ILocalizationService _localization;
        private readonly LicenseManager _licenseManager;
        /// <summary>
        /// Copied once at construction. Initialize attaches each entry to the document guard.
        /// </summary>
        private readonly List<PluginBase> _policies;

        /// <summary>
        /// Holds at most one granted document; null means there is no grant. OnCommandGuard sets it
        /// after a justification for Text105 is accepted, and TryConsumeInPlaceGrant clears it when
        /// it is used.
        /// </summary>
        private object? _inPlaceGrantDocument;
        private DateTime _inPlaceGrantExpiresUtc;
        /// <summary>
        /// A grant created at 10:00 UTC is valid until 18:00 UTC of the same day.
        /// </summary>
        private static readonly TimeSpan InPlaceGrantLifetime = TimeSpan.FromHours(8);

        public PolicyGuard(
            ConfigurationService configurationService,
            IAuthorizationService administratorAuthorizer,
            IEventLog eventLog,
            DialogBase dialog,
            IEnumerable<PluginBase> policies,
            DocumentGuardBase documentGuard,
            ILocalizationService localization,
            LicenseManager licenseManager)
        {
            _configurationService = configurationService;
            _administratorAuthorizer = administratorAuthorizer;
            _eventLog = eventLog;
            _dialog = dialog;
            _documentGuard = documentGuard;
            _localization = localization;
            _licenseManager = licenseManager;
            _policies = policies.ToList();
        }

        /// <summary>
        /// Evaluated on every read, so a change to the license or the configuration state takes
        /// effect without registering anything again.
        /// </summary>
        private bool IsPolicyEnforcementActive => PolicyEnforcement.IsActive(_licenseManager.State.IsLicensed, _configurationService.State);

        private string Localize(string value)
            => _localization.Localize(value);

        private string GetNotificationTitle()
            => Localize(StringTable.GetCachedString511());

        /// <summary>
        /// A non-blank custom message from the rule wins. A null rule, or a null, empty or
        /// whitespace-only message such as "   ", falls back to localizedDefault.
        /// </summary>
        private static string LocalizeSetting(
            PolicySettings? settings,
            string localizedDefault)
        {
            var customText = settings?.GetNotificationMessage();

            return !string.IsNullOrWhiteSpace(customText)
                ? customText
                : localizedDefault;
        }

        /// <summary>
        /// Plugins are attached first, then the command and area guards are registered, then
        /// monitoring is enabled, and the change handler is added last. Reload removes what is
        /// registered here.
        /// </summary>
        public void Initialize()
        {
            foreach (var policy in _policies)
            {
                policy.Attach(_documentGuard);
            }

            _documentGuard.AddCommandGuardHandler(OnCommandGuard);
            // Each area guard gets two predicates, one for StrictBlock and one for Justify, and
            // matching blocked and justify callbacks.
            _documentGuard.RegisterDimensionTextGuard(
                IsDimensionTextActive,
                IsDimensionTextJustifyModeActive,
                OnDimensionTextBlocked,
                OnDimensionTextJustify);
            _documentGuard.RegisterLevelsGridsGuard(
                IsLevelsGridsActive,
                IsLevelsGridsJustifyModeActive,
                OnLevelsGridsBlocked,
                OnLevelsGridsJustify);
            _documentGuard.RegisterRvtCadLinksGuard(
                IsRvtCadLinksActive,
                IsRvtCadLinksJustifyModeActive,
                OnRvtCadLinksBlocked,
                OnRvtCadLinksJustify);
            // The shared-parameter guard also takes an audit logger and a prompt that returns
            // whether the user accepted. Both are defined further down this class.
            _documentGuard.RegisterSharedParameterGuard(
                IsSharedParameterActive,
                LogSharedParameterBlocked,
                OnSharedParameterChanged,
                LogSharedParameterAudit,
                IsSharedParameterJustifyModeActive,
                RequestSharedParameterJustification);
            _documentGuard.RegisterPathGuard(
                IsPathPolicyActive,
                IsPathPolicyJustifyModeActive,
                IsPathApproved,
                OnPathBlocked,
                OnPathJustify);
            _documentGuard.EnableMonitoring();
            _documentGuard.AddChangeHandler(OnDocumentChanged);
        }

        /// <summary>
        /// Removes the change and command handlers and unregisters every area guard. Nothing is
        /// registered again here.
        /// </summary>
        public void Reload()
        {
            _documentGuard.RemoveChangeHandler(OnDocumentChanged);
            _documentGuard.RemoveCommandGuardHandler(OnCommandGuard);
            _documentGuard.UnregisterDimensionTextGuard();
            _documentGuard.UnregisterLevelsGridsGuard();
            _documentGuard.UnregisterRvtCadLinksGuard();
            _documentGuard.UnregisterSharedParameterGuard();
            _documentGuard.UnregisterPathGuard();
        }

        /// <summary>
        /// Returns false when enforcement is off, when there is no configuration or when there is
        /// no rule. It returns true only when the rule's mode equals the requested mode exactly.
        /// </summary>
        private bool IsPolicyModeActive(string settingKey, PolicyMode mode)
        {
            if (!IsPolicyEnforcementActive)
                return false;

            return _configurationService.Current?.GetPolicy(settingKey)?.Mode == mode;
        }

        /// <summary>
        /// A missing configuration, rule or list becomes an empty list before the matcher is
        /// called.
        /// </summary>
        private bool IsPathApproved(string path)
        {
            var rule = _configurationService.Current?.GetPolicy(StringTable.Text110());
            IReadOnlyList<string> approvedPaths = rule?.GetStringList(StringTable.LookupString779()) ?? Array.Empty<string>();
            return ApprovedPathMatcher.IsUnderApprovedPath(path, approvedPaths);
        }

        private void OnPathBlocked(string path, string title)
        {
            var displayName = PolicyContext.Translate(StringTable.Text110());
            var text = LocalizeSetting(_configurationService.Current?.GetPolicy(StringTable.Text110()), Localize(StringTable.GetCachedString523()));
            // A blank path gives details that carry only the title. Otherwise the details carry
            // both the title and the path.
            var details = string.IsNullOrWhiteSpace(path)
                ? string.Concat(StringTable.LookupString1011(), title)
                : string.Concat(StringTable.LookupString1009(), title, StringTable.LookupString1010(), path);

            // The entry is written before the notification is shown, so the block is logged even
            // if the notification fails.
            _eventLog.Append(new EventLogEntry
            {
                UserName = _administratorAuthorizer.CurrentUserName,
                PolicyId = StringTable.Text110(),
                PolicyMode = PolicyMode.StrictBlock.ToString(),
                Result = StringTable.LookupString1012(),
                Details = details
            });

            _documentGuard.ShowBlockedNotification(GetNotificationTitle(), string.Concat(displayName, StringTable.LookupString1013(), text));
        }

        /// <summary>
        /// Returns without any UI when enforcement is off, the configuration or rule is missing, or
        /// the rule is not in Justify mode.
        /// </summary>
        private void OnPathJustify(object document, string path, string title)
        {
            if (!IsPolicyEnforcementActive)
            {
                return;
            }

            var configuration = _configurationService.Current;
            if (configuration is null)
            {
                return;
            }

            var rule = configuration.GetPolicy(StringTable.Text110());
            if (rule is null || rule.Mode != PolicyMode.Justify)
            {
                return;
            }

            // Skips the prompt when the guard already holds a justification for this policy and
            // document.
            if (_documentGuard.HasJustification(StringTable.Text110(), document))
            {
                return;
            }

            var displayName = PolicyContext.Translate(rule.Id);
            var text = LocalizeSetting(rule, Localize(StringTable.GetCachedString523()));
            var reasonRequired = rule.RequiresJustification();
            // The minimum length applies only when a reason is required; otherwise it is zero. 10 is
            // the value passed when the rule gives none.
            var minJustificationLength = reasonRequired ? rule.GetMinJustificationLength(10) : 0;
            var details = string.IsNullOrWhiteSpace(path)
                ? string.Concat(StringTable.LookupString1015(), title)
                : string.Concat(StringTable.LookupString1014(), title, StringTable.LookupString1010(), path);

            var context = new ChangeContext { Document = document };
            // Asks the guard for the Undo action, a no-op callback, no payload and false as the
            // last flag.
            _documentGuard.ShowJustification(context, rule.Id, rule.Mode.ToString(), displayName, text, minJustificationLength, reasonRequired, details, JustificationAction.Undo, _ => { }, null, false);
        }

        /// <summary>
        /// Returns true only when the dialog is completed. It returns false when enforcement is
        /// off, when the rule is missing or not in Justify mode, or when the dialog is cancelled.
        /// Only the accepted case writes a log entry.
        /// </summary>
        private bool RequestSharedParameterJustification()
        {
            if (!IsPolicyEnforcementActive)
            {
                return false;
            }

            var rule = _configurationService.Current?.GetPolicy(StringTable.Text104());
            if (rule is null || rule.Mode != PolicyMode.Justify)
            {
                return false;
            }

            var displayName = PolicyContext.Translate(StringTable.Text104());
            var text = LocalizeSetting(rule, Localize(StringTable.GetCachedString513()));
            var reasonRequired = rule.RequiresJustification();
            var minJustificationLength = reasonRequired ? rule.GetMinJustificationLength(10) : 0;

            if (!_dialog.PromptJustification(displayName, text, minJustificationLength, reasonRequired, out var reason))
            {
                return false;
            }

            _eventLog.Append(new EventLogEntry
            {
                UserName = _administratorAuthorizer.CurrentUserName,
                PolicyId = StringTable.Text104(),
                PolicyMode = PolicyMode.Justify.ToString(),
                Result = reasonRequired ? StringTable.LookupString954() : StringTable.LookupString953(),
                Justification = reason,
                Details = StringTable.LookupString1016()
            });

            return true;
        }

        /// <summary>
        /// Unlike the other blocked handlers, this one uses a blocking dialog rather than a
        /// notification.
        /// </summary>
        private void LogSharedParameterBlocked()
        {
            var displayName = PolicyContext.Translate(StringTable.Text104());
            var text = LocalizeSetting(_configurationService.Current?.GetPolicy(StringTable.Text104()), Localize(StringTable.GetCachedString513()));

            _eventLog.Append(new EventLogEntry
            {
                UserName = _administratorAuthorizer.CurrentUserName,
                PolicyId = StringTable.Text104(),
                PolicyMode = PolicyMode.StrictBlock.ToString(),
                Result = StringTable.LookupString1012(),
                Details = StringTable.LookupString1017()
            });

            _documentGuard.ShowBlockedDialog(GetNotificationTitle(), string.Concat(displayName, StringTable.LookupString1013(), text));
        }

        /// <summary>
        /// Logs details supplied by the caller with StrictBlock mode and the blocked result,
        /// without showing anything to the user.
        /// </summary>
        private void LogSharedParameterAudit(string details)
        {
            _eventLog.Append(new EventLogEntry
            {
                UserName = _administratorAuthorizer.CurrentUserName,
                PolicyId = StringTable.Text104(),
                PolicyMode = PolicyMode.StrictBlock.ToString(),
                Result = StringTable.LookupString1012(),
                Details = details
            });
        }

        private void OnDimensionTextBlocked(object document)
        {
            var displayName = PolicyContext.Translate(StringTable.Text106());
            var text = LocalizeSetting(_configurationService.Current?.GetPolicy(StringTable.Text106()), Localize(StringTable.GetCachedString515()));

            _eventLog.Append(new EventLogEntry
            {
                UserName = _administratorAuthorizer.CurrentUserName,
                PolicyId = StringTable.Text106(),
                PolicyMode = PolicyMode.StrictBlock.ToString(),
                Result = StringTable.LookupString1012(),
                Details = StringTable.LookupString1018()
            });

            _documentGuard.ShowBlockedNotification(GetNotificationTitle(), string.Concat(displayName, StringTable.LookupString1013(), text));
        }

        private void OnDimensionTextJustify(object document, IReadOnlyList<object> elements)
        {
            if (!IsPolicyEnforcementActive)
            {
                return;
            }

            var configuration = _configurationService.Current;
            if (configuration is null)
            {
                return;
            }

            var rule = configuration.GetPolicy(StringTable.Text106());
            if (rule is null || rule.Mode != PolicyMode.Justify)
            {
                return;
            }

            var displayName = PolicyContext.Translate(rule.Id);
            var text = LocalizeSetting(rule, Localize(StringTable.GetCachedString515()));
            var reasonRequired = rule.RequiresJustification();
            var minJustificationLength = reasonRequired ? rule.GetMinJustificationLength(10) : 0;
            // Each element is turned into text with ToString and joined with a separator. An empty
            // list gives fixed text instead.
            var details = elements.Count > 0
                ? string.Concat(StringTable.LookupString1020(), string.Join(StringTable.LookupString824(), elements.Select(element => element.ToString())))
                : StringTable.LookupString1019();

            var context = new ChangeContext { Document = document };
            // Uses the ClearDimensionText action and passes the elements as payload, with true as
            // the last flag.
            _documentGuard.ShowJustification(context, rule.Id, rule.Mode.ToString(), displayName, text, minJustificationLength, reasonRequired, details, JustificationAction.ClearDimensionText, _ => { }, elements, true);
        }

        private void OnLevelsGridsBlocked(object document, IReadOnlyList<object> elements)
        {
            var displayName = PolicyContext.Translate(StringTable.Text107());
            var text = LocalizeSetting(_configurationService.Current?.GetPolicy(StringTable.Text107()), Localize(StringTable.Text68()));

            _eventLog.Append(new EventLogEntry
            {
                UserName = _administratorAuthorizer.CurrentUserName,
                PolicyId = StringTable.Text107(),
                PolicyMode = PolicyMode.StrictBlock.ToString(),
                Result = StringTable.LookupString1012(),
                Details = elements.Count > 0
                    ? string.Format(StringTable.LookupString1022(), elements.Count)
                    : StringTable.LookupString1021()
            });

            _documentGuard.ShowBlockedNotification(GetNotificationTitle(), string.Concat(displayName, StringTable.LookupString1013(), text));
        }

        private void OnLevelsGridsJustify(object document, IReadOnlyList<object> elements)
        {
            if (!IsPolicyEnforcementActive)
            {
                return;
            }

            var configuration = _configurationService.Current;
            if (configuration is null)
            {
                return;
            }

            var rule = configuration.GetPolicy(StringTable.Text107());
            if (rule is null || rule.Mode != PolicyMode.Justify)
            {
                return;
            }

            if (_documentGuard.HasJustification(StringTable.Text107(), document))
            {
                return;
            }

            var displayName = PolicyContext.Translate(rule.Id);
            var text = LocalizeSetting(rule, Localize(StringTable.Text68()));
            var reasonRequired = rule.RequiresJustification();
            var minJustificationLength = reasonRequired ? rule.GetMinJustificationLength(10) : 0;
            var details = elements.Count > 0
                ? string.Format(StringTable.LookupString966(), elements.Count)
                : StringTable.LookupString1023();

            var context = new ChangeContext { Document = document };
            _documentGuard.ShowJustification(context, rule.Id, rule.Mode.ToString(), displayName, text, minJustificationLength, reasonRequired, details, JustificationAction.Undo, _ => { }, null, true);
        }

        private void OnRvtCadLinksBlocked(object document, IReadOnlyList<object> elements)
        {
            var displayName = PolicyContext.Translate(StringTable.Text108());
            var text = LocalizeSetting(_configurationService.Current?.GetPolicy(StringTable.Text108()), Localize(StringTable.Text77()));

            _eventLog.Append(new EventLogEntry
            {
                UserName = _administratorAuthorizer.CurrentUserName,
                PolicyId = StringTable.Text108(),
                PolicyMode = PolicyMode.StrictBlock.ToString(),
                Result = StringTable.LookupString1012(),
                Details = elements.Count > 0
                    ? string.Format(StringTable.LookupString1025(), elements.Count)
                    : StringTable.LookupString1024()
            });

            _documentGuard.ShowBlockedNotification(GetNotificationTitle(), string.Concat(displayName, StringTable.LookupString1013(), text));
        }

        private void OnRvtCadLinksJustify(object document, IReadOnlyList<object> elements)
        {
            if (!IsPolicyEnforcementActive)
            {
                return;
            }

            var configuration = _configurationService.Current;
            if (configuration is null)
            {
                return;
            }

            var rule = configuration.GetPolicy(StringTable.Text108());
            if (rule is null || rule.Mode != PolicyMode.Justify)
            {
                return;
            }

            if (_documentGuard.HasJustification(StringTable.Text108(), document))
            {
                return;
            }

            var displayName = PolicyContext.Translate(rule.Id);
            var text = LocalizeSetting(rule, Localize(StringTable.Text77()));
            var reasonRequired = rule.RequiresJustification();
            var minJustificationLength = reasonRequired ? rule.GetMinJustificationLength(10) : 0;
            var details = elements.Count > 0
                ? string.Format(StringTable.LookupString967(), elements.Count)
                : StringTable.LookupString1026();

            var context = new ChangeContext { Document = document };
            _documentGuard.ShowJustification(context, rule.Id, rule.Mode.ToString(), displayName, text, minJustificationLength, reasonRequired, details, JustificationAction.Undo, _ => { }, null, true);
        }

        /// <summary>
        /// Resets the guard state, then clears any pending request, then releases the document.
        /// </summary>
        private void ResetSharedParameter(object document)
        {
            _documentGuard.ResetState();
            _documentGuard.ClearPendingRequest();
            _documentGuard.ReleaseDocument(document);
        }

        /// <summary>
        /// Every early exit resets the shared-parameter state, so a disabled rule or missing configuration
        /// never leaves a document held.
        /// </summary>
        private void OnSharedParameterChanged(object document, IReadOnlyList<object> elements)
        {
            if (!IsPolicyEnforcementActive)
            {
                ResetSharedParameter(document);
                return;
            }

            var configuration = _configurationService.Current;
            if (configuration is null)
            {
                ResetSharedParameter(document);
                return;
            }

            var rule = configuration.GetPolicy(StringTable.Text104());
            if (rule is null || rule.Mode == PolicyMode.Disabled)
            {
                ResetSharedParameter(document);
                return;
            }

            // A pending request is dropped along with the rest of the state instead of being
            // enforced.
            if (_documentGuard.HasPendingRequest())
            {
                ResetSharedParameter(document);
                return;
            }

            // An empty element list resets the state and releases the document without clearing a
            // pending request. An existing justification returns without changing anything.
            if (_documentGuard.HasJustification(StringTable.Text104(), document) || elements.Count == 0)
            {
                if (elements.Count == 0)
                {
                    _documentGuard.ResetState();
                    _documentGuard.ReleaseDocument(document);
                }
                return;
            }

            // Builds the same kind of detection a detector would return, with the element count in
            // its tag. ApplyRule then picks StrictBlock or Justify from the rule's mode.
            var detection = new PolicyDetection { Name = StringTable.Text104(), Style = AlertStyle.Block };
            detection.SetLabel(Localize(StringTable.GetCachedString513()));
            detection.SetTag(string.Format(StringTable.LookupString1027(), elements.Count));
            detection.Payload = elements;

            var context = new ChangeContext { Document = document };
            ApplyRule(rule, detection, context);
        }

        /// <summary>
        /// Handles one guarded command for the policy id given in args. StrictBlock cancels the
        /// command, logs it and notifies the user. Justify prompts for a reason and cancels the
        /// command if the prompt is refused. Disabled or missing rules let the command run.
        /// </summary>
        private void OnCommandGuard(object? sender, CommandGuardArgs args)
        {
            if (!IsPolicyEnforcementActive)
            {
                return;
            }

            var configuration = _configurationService.Current;
            if (configuration is null)
            {
                return;
            }

            var rule = configuration.GetPolicy(args.PolicyId);
            if (rule is null || rule.Mode == PolicyMode.Disabled)
            {
                return;
            }

            var displayName = PolicyContext.Translate(rule.Id);
            // Text105 has its own default message, and every other policy id shares a second one.
            var fallbackText = args.PolicyId == StringTable.Text105()
                ? Localize(StringTable.GetCachedString517())
                : Localize(StringTable.GetCachedString525());
            var text = LocalizeSetting(rule, fallbackText);

            if (rule.Mode == PolicyMode.StrictBlock)
            {
                _eventLog.Append(new EventLogEntry
                {
                    UserName = _administratorAuthorizer.CurrentUserName,
                    PolicyId = rule.Id,
                    PolicyMode = rule.Mode.ToString(),
                    Result = StringTable.LookupString1012(),
                    Details = string.Concat(StringTable.LookupString1028(), args.Details)
                });
                // Cancelling is set before the notification is shown, so the command stays
                // cancelled whatever the notification does.
                args.SetCancelled(true);
                _documentGuard.ShowBlockedNotification(GetNotificationTitle(), string.Concat(displayName, StringTable.LookupString1013(), text));
                return;
            }

            if (rule.Mode == PolicyMode.Justify)
            {
                var reasonRequired = rule.RequiresJustification();
                var minJustificationLength = reasonRequired ? rule.GetMinJustificationLength(10) : 0;

                if (!_dialog.PromptJustification(displayName, text, minJustificationLength, reasonRequired, out var reason))
                {
                    args.SetCancelled(true);
                    return;
                }

                _eventLog.Append(new EventLogEntry
                {
                    UserName = _administratorAuthorizer.CurrentUserName,
                    PolicyId = rule.Id,
                    PolicyMode = rule.Mode.ToString(),
                    Result = reasonRequired ? StringTable.LookupString954() : StringTable.LookupString953(),
                    Justification = reason,
                    Details = string.Concat(StringTable.LookupString1028(), args.Details)
                });

                // An accepted Text105 justification with a document replaces any earlier grant, so
                // only the latest document is granted.
                if (args.PolicyId == StringTable.Text105() && args.Document != null)
                {
                    _inPlaceGrantDocument = args.Document;
                    _inPlaceGrantExpiresUtc = DateTime.UtcNow + InPlaceGrantLifetime;
                }
            }
        }

        /// <summary>
        /// Single use. It returns false when there is no grant, when the grant has expired or when
        /// the document differs. Otherwise it clears the grant and returns true. A grant made at
        /// 10:00 UTC that is checked at 17:59 for the same document succeeds once, and a second
        /// check then fails.
        /// </summary>
        private bool TryConsumeInPlaceGrant(object document)
        {
            var grantedDocument = _inPlaceGrantDocument;
            if (grantedDocument == null || DateTime.UtcNow > _inPlaceGrantExpiresUtc || !_documentGuard.IsSameDocument(grantedDocument, document))
            {
                return false;
            }

            _inPlaceGrantDocument = null;
            return true;
        }

        private void OnDocumentChanged(object? sender, ChangeContext context)
        {
            // When enforcement is off, the configuration is treated as null, so every detection
            // goes down the disabled branch below.
            var configuration = IsPolicyEnforcementActive ? _configurationService.Current : null;
            var isUndoOrRedo = TransactionHelper.IsUndoOrRedo(context.UndoAction);

            foreach (var (policyId, detector) in _documentGuard.GetDetectors())
            {
                PolicyDetection? detection;
                try
                {
                    // A detector that throws is reported and skipped, so the remaining detectors
                    // still run for this change.
                    detection = detector(context);
                }
                catch (Exception ex)
                {
                    ErrorReporter.Report(ex, null, StringTable.LookupString1029(), 591, StringTable.LookupString1030());
                    continue;
                }

                if (detection == null)
                {
                    continue;
                }

                var rule = configuration?.GetPolicy(policyId);
                if (rule is null || rule.Mode == PolicyMode.Disabled)
                {
                    // A disabled shared-parameter rule still releases the document, so nothing stays held
                    // once the rule is turned off.
                    if (policyId == StringTable.Text104())
                    {
                        _documentGuard.ReleaseDocument(context.Document);
                    }
                    continue;
                }

                // Outside undo and redo, Text106 is skipped only in StrictBlock mode, while
                // Text107 is skipped in every mode.
                if (!isUndoOrRedo && policyId == StringTable.Text106() && rule.Mode == PolicyMode.StrictBlock)
                {
                    continue;
                }

                if (!isUndoOrRedo && policyId == StringTable.Text107())
                {
                    continue;
                }

                // The grant is used up only when this point is reached: not undo or redo, a
                // Text105 rule and Justify mode.
                if (!isUndoOrRedo && policyId == StringTable.Text105() && rule.Mode == PolicyMode.Justify && TryConsumeInPlaceGrant(context.Document))
                {
                    continue;
                }

                if (policyId == StringTable.Text108() && _documentGuard.HasJustification(StringTable.Text108(), context.Document))
                {
                    continue;
                }

                if (policyId == StringTable.Text106() && rule.Mode == PolicyMode.Justify && _documentGuard.HasJustification(StringTable.Text106(), context.Document))
                {
                    continue;
                }

                // An exempt document skips shared-parameter enforcement before the pending-request
                // check.
                if (policyId == StringTable.Text104() && _documentGuard.IsExempt(context.Document))
                {
                    continue;
                }

                // A pending shared-parameter request takes the place of enforcing this change; the
                // request is cleared and the document released.
                if (policyId == StringTable.Text104() && _documentGuard.HasPendingRequest())
                {
                    _documentGuard.ClearPendingRequest();
                    _documentGuard.ReleaseDocument(context.Document);
                    continue;
                }

                ApplyRule(rule, detection, context);
            }
        }

        /// <summary>
        /// StrictBlock logs the detection's tag and hands the payload to the guard's blocked
        /// display. Justify opens the guard's justification UI with the tag as details and false as
        /// the last flag. Any other mode does nothing.
        /// </summary>
        private void ApplyRule(PolicySettings rule, PolicyDetection detection, ChangeContext context)
        {
            var displayName = PolicyContext.Translate(rule.Id);
            var text = LocalizeSetting(rule, detection.GetLabel());

            if (rule.Mode == PolicyMode.StrictBlock)
            {
                _eventLog.Append(new EventLogEntry
                {
                    UserName = _administratorAuthorizer.CurrentUserName,
                    PolicyId = rule.Id,
                    PolicyMode = rule.Mode.ToString(),
                    Result = StringTable.LookupString1012(),
                    Details = detection.GetTag()
                });
                _documentGuard.ShowBlocked(context, GetNotificationTitle(), string.Concat(displayName, StringTable.LookupString1013(), text), detection.Payload);
                return;
            }

            if (rule.Mode == PolicyMode.Justify)
            {
                var reasonRequired = rule.RequiresJustification();
                var minJustificationLength = reasonRequired ? rule.GetMinJustificationLength(10) : 0;
                // Text106 clears the dimension text instead of undoing, matching
                // OnDimensionTextJustify.
                var undoAction = rule.Id == StringTable.Text106()
                    ? JustificationAction.ClearDimensionText
                    : JustificationAction.Undo;

                _documentGuard.ShowJustification(context, rule.Id, rule.Mode.ToString(), displayName, text, minJustificationLength, reasonRequired, detection.GetTag(), undoAction, _ => { }, detection.Payload, false);
            }
        }

        /// <summary>
        /// Each area has two predicates: the first is true only in StrictBlock mode and the second
        /// only in Justify mode.
        /// </summary>
        private bool IsDimensionTextActive()
            => IsPolicyModeActive(StringTable.Text106(), PolicyMode.StrictBlock);

        private bool IsDimensionTextJustifyModeActive()
            => IsPolicyModeActive(StringTable.Text106(), PolicyMode.Justify);

        private bool IsLevelsGridsActive()
            => IsPolicyModeActive(StringTable.Text107(), PolicyMode.StrictBlock);

        private bool IsLevelsGridsJustifyModeActive()
            => IsPolicyModeActive(StringTable.Text107(), PolicyMode.Justify);

        private bool IsRvtCadLinksActive()
            => IsPolicyModeActive(StringTable.Text108(), PolicyMode.StrictBlock);

        private bool IsRvtCadLinksJustifyModeActive()
            => IsPolicyModeActive(StringTable.Text108(), PolicyMode.Justify);

        private bool IsSharedParameterActive()
            => IsPolicyModeActive(StringTable.Text104(), PolicyMode.StrictBlock);

        private bool IsSharedParameterJustifyModeActive()
            => IsPolicyModeActive(StringTable.Text104(), PolicyMode.Justify);

        private bool IsPathPolicyActive()
            => IsPolicyModeActive(StringTable.Text110(), PolicyMode.StrictBlock);

        private bool IsPathPolicyJustifyModeActive()
            => IsPolicyModeActive(StringTable.Text110(), PolicyMode.Justify);
    }
}
