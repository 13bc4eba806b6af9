using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Lormetra.Updater;

namespace Lormetra.UpdateManager.Core
{
    /// <summary>
    /// Пакетная оценка обновлений по списку реально установленных плагинов. Переиспользует
    /// тройку <see cref="Lormetra.Updater"/> как есть: загрузка state, сетевой fetch одного и того
    /// же manifest (один HTTP-запрос на LatestManifestUrl на плагин, не на слот — дальше только
    /// локальная агрегация в памяти), парсинг, оценка UpdateRule на каждый слот отдельно, выбор
    /// наилучшего дайджеста.
    /// </summary>
    public sealed class BatchUpdateEvaluator
    {
        private readonly UpdateStateStore _store;
        private readonly HttpMessageHandler _handler;
        private readonly Func<DateTime> _utcNow;
        private readonly Func<string, string> _getEnvironmentVariable;

        /// <summary>Боевой конструктор: настоящий реестр, сетевой обработчик по умолчанию, реальное время и переменные окружения.</summary>
        public BatchUpdateEvaluator() : this(null, null, null, null)
        {
        }

        /// <summary>Конструктор с инжекцией store; HTTP-обработчик, системное время и переменные окружения — по умолчанию.</summary>
        public BatchUpdateEvaluator(UpdateStateStore store)
            : this(store, null, null, null)
        {
        }

        /// <summary>
        /// Глобальный рубильник отключённых фоновых проверок (см. <see cref="ManifestHttpClient.IsDisabledByEnvironment"/>).
        /// Принимает тот же read-delegate переменных окружения, что и остальные проверки.
        /// </summary>
        public static bool IsDisabledByEnvironment(Func<string, string> getEnvironmentVariable = null)
        {
            return ManifestHttpClient.IsDisabledByEnvironment(getEnvironmentVariable ?? Environment.GetEnvironmentVariable);
        }

        internal BatchUpdateEvaluator(UpdateStateStore store, HttpMessageHandler handler, Func<DateTime> utcNow, Func<string, string> getEnvironmentVariable)
        {
            _store = store ?? new UpdateStateStore(null);
            _handler = handler;
            _utcNow = utcNow ?? (() => DateTime.UtcNow);
            _getEnvironmentVariable = getEnvironmentVariable ?? Environment.GetEnvironmentVariable;
        }

        /// <summary>
        /// Проверяет обновления для переданного списка установленных плагинов (каждый plugin —
        /// один запрос), выбирает лучшего кандидата на плагин. Глобальный рубильник
        /// (<see cref="IsDisabledByEnvironment(Func{string,string})"/>) — честный off-switch:
        /// если проверки запрещены, сетевой запрос НЕ выполняется — сразу Disabled-сводка
        /// (ни кэша, ни negative state, ни throttle, ни lastCheckAttemptUtc не трогаем); движок и
        /// <c>installedPlugins</c> не меняются. <paramref name="manifestUrlResolver"/> — продуктовый
        /// fallback-URL, по продукту в затронутом плагине; на каждый плагин вычисляется ровно один раз.
        /// </summary>
        public Task<BatchUpdateReport> EvaluateAsync(IReadOnlyList<InstalledPluginInfo> installedPlugins, Func<LormetraProduct, Uri> manifestUrlResolver = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            if (installedPlugins == null) throw new ArgumentNullException(nameof(installedPlugins));

            // The switch is read through the injected delegate, so tests can turn it on without
            // touching the real process environment.
            if (ManifestHttpClient.IsDisabledByEnvironment(_getEnvironmentVariable))
            {
                // Честный off-switch, как у чекеров: никакой сетевой работы, никаких побочных
                // эффектов состояния — только отражение факта отключённости, движок не трогается.
                var disabledEntries = installedPlugins.Select(p => new PluginCheckEntry(p.Product, PluginEvaluationStatus.Disabled, UpdateCheckFailure.None, null)).ToArray();
                // Candidates are empty but every plugin still gets an entry, so the report lists
                // the same plugins whether checks ran or not.
                var disabledReport = new BatchUpdateReport(isDisabled: true, Array.Empty<PluginUpdateCandidate>(), disabledEntries);
                return Task.FromResult(disabledReport);
            }

            return EvaluateCoreAsync(installedPlugins, manifestUrlResolver, cancellationToken);
        }

        /// <summary>Запоминает «не напоминать об этой версии» напрямую через UpdateChecker — отдельная, инженерно-ориентированная поверхность, не UI.</summary>
        public bool SkipVersion(string pluginName, string version)
        {
            return new UpdateChecker(_store).SkipVersion(pluginName, version);
        }

        private async Task<BatchUpdateReport> EvaluateCoreAsync(IReadOnlyList<InstalledPluginInfo> installedPlugins, Func<LormetraProduct, Uri> manifestUrlResolver, System.Threading.CancellationToken ct)
        {
            // All plugins are fetched concurrently. EvaluateOneSafeAsync turns every failure
            // except caller cancellation into an entry, so one bad plugin cannot fault the whole
            // WhenAll.
            PluginCheckEntry[] results = await Task.WhenAll(
                installedPlugins.Select(plugin => EvaluateOneSafeAsync(plugin, manifestUrlResolver, ct))).ConfigureAwait(false);
            // An UpdateAvailable entry always carries a candidate, so the null filter only guards
            // against entries built elsewhere.
            PluginUpdateCandidate[] candidates = results
                .Where(e => e.Status == PluginEvaluationStatus.UpdateAvailable && e.Candidate != null)
                .Select(e => e.Candidate)
                .ToArray();

            return new BatchUpdateReport(isDisabled: false, candidates, results);
        }

        private async Task<PluginCheckEntry> EvaluateOneSafeAsync(InstalledPluginInfo installed, Func<LormetraProduct, Uri> manifestUrlResolver, System.Threading.CancellationToken ct)
        {
            // App-store plugins and plugins with no slots or no known minimum version are reported
            // without any network call or state write.
            if (installed.IsManagedByAppStore || installed.Slots.Count == 0 || string.IsNullOrWhiteSpace(installed.MinimumInstalledVersion))
            {
                // Both an empty slot list and a blank minimum version count as NotInstalled.
                PluginEvaluationStatus skipStatus = installed.IsManagedByAppStore ? PluginEvaluationStatus.ManagedByAppStore : PluginEvaluationStatus.NotInstalled;
                return new PluginCheckEntry(installed.Product, skipStatus, UpdateCheckFailure.None, null);
            }

            // The resolver runs exactly once per plugin here. A null resolver or a null result
            // leaves ManifestLocation to decide from the plugin name alone.
            Uri fallbackProductUrl = manifestUrlResolver?.Invoke(installed.Product);
            Uri url;
            if (!ManifestLocation.TryBuild(installed.Product.PluginName, fallbackProductUrl?.AbsoluteUri, out url))
            {
                return new PluginCheckEntry(installed.Product, PluginEvaluationStatus.Failed, UpdateCheckFailure.InvalidUrl, null);
            }

            try
            {
                return await EvaluateOneAsync(installed, url, ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                // Настоящая отмена вызывающего кода (например, модальное диалоговое окно проходов закрылось
                // во время идущего сетевого вызова) — прокатываем наружу, батч целиком отменён.
                throw;
            }
            catch (Exception)
            {
                // Любая иная ошибка get/save/evaluate — fail-open: чекер не падает,
                // батч обрабатывает следующий плагин.
                return new PluginCheckEntry(installed.Product, PluginEvaluationStatus.Failed, UpdateCheckFailure.Unexpected, null);
            }
        }

        private async Task<PluginCheckEntry> EvaluateOneAsync(InstalledPluginInfo installed, Uri url, System.Threading.CancellationToken ct)
        {
            // State is loaded before the fetch so that a failed attempt can still be recorded.
            UpdateState state = _store.Load(installed.Product.PluginName);
            DateTime now = _utcNow();

            (string body, UpdateCheckFailure failure) = await ManifestHttpClient.FetchAsync(
                    url,
                    installed.Product.PluginName,
                    installed.MinimumInstalledVersion,
                    ManifestHttpClient.DefaultTimeout,
                    ManifestHttpClient.DefaultMaxResponseBytes,
                    _handler,
                    ct)
                .ConfigureAwait(false);

            ReleaseManifest manifest = null;
            // The parse is attempted only after a clean fetch, so a transport failure code is
            // never overwritten by BadManifest.
            if (failure == UpdateCheckFailure.None && !ManifestParser.TryParse(body, out manifest))
            {
                failure = UpdateCheckFailure.BadManifest;
            }

            if (failure != UpdateCheckFailure.None || manifest == null)
            {
                // On failure only LastAttemptUtc moves, and LastCheckUtc keeps the time of the
                // last successful check.
                state.LastAttemptUtc = now;
                _store.Save(installed.Product.PluginName, state);
                return new PluginCheckEntry(installed.Product, PluginEvaluationStatus.Failed, failure, null);
            }

            // Success sets both timestamps to the same instant and records the manifest's latest
            // version before the per-slot decision.
            state.LastCheckUtc = now;
            state.LastAttemptUtc = now;
            state.LastSeenLatest = manifest.Latest.Version;
            _store.Save(installed.Product.PluginName, state);

            // The skipped version comes from this plugin's saved state and applies to every slot.
            return AggregateSlotsDecision(installed, manifest, state.SkippedVersion);
        }

        /// <summary>
        /// One manifest is evaluated against each installed host-year slot. The highest offered
        /// version wins. On a tie, the slot with the oldest installed version wins. Priority order:
        /// UpdateAvailable, SkippedByUser, UpToDate, NoCompatibleRelease.
        /// </summary>
        private static PluginCheckEntry AggregateSlotsDecision(InstalledPluginInfo installed, ReleaseManifest manifest, string skippedVersion)
        {
            UpdateNotice best = null;
            SemVer? bestVersion = null;
            SemVer? bestInstalled = null;
            bool anySkipped = false;
            bool anyUpToDate = false;

            foreach (InstalledRevitSlot slot in installed.Slots)
            {
                UpdateDecision decision = UpdateRule.Evaluate(manifest, slot.InstalledVersion, slot.RevitYear, skippedVersion);
                switch (decision.Kind)
                {
                    case UpdateDecisionKind.UpdateAvailable:
                        // An offer whose notice version or slot version fails SemVer parsing is
                        // dropped without setting any flag. A plugin with only such offers ends as
                        // NoCompatibleRelease.
                        if (decision.Notice != null
                            && SemVer.TryParse(decision.Notice.Version, out SemVer noticeVersion)
                            && SemVer.TryParse(slot.InstalledVersion, out SemVer slotInstalled))
                        {
                            bool better = bestVersion == null || noticeVersion > bestVersion.Value;
                            // Example: slots at 1.2.0 and 1.0.0 are both offered 2.0.0. The notice
                            // from the 1.0.0 slot is kept.
                            bool tieButOlder = bestVersion != null && noticeVersion == bestVersion.Value && (bestInstalled == null || slotInstalled < bestInstalled.Value);
                            if (better || tieButOlder)
                            {
                                bestVersion = noticeVersion;
                                bestInstalled = slotInstalled;
                                best = decision.Notice;
                            }
                        }
                        break;
                    case UpdateDecisionKind.SkippedByUser:
                        anySkipped = true;
                        break;
                    case UpdateDecisionKind.UpToDate:
                        anyUpToDate = true;
                        break;
                }
            }

            if (best != null)
            {
                // The candidate lists all installed host years, not only the years of the slot
                // that produced the notice.
                var candidate = new PluginUpdateCandidate(installed.Product, installed, best, installed.InstalledRevitYears);
                return new PluginCheckEntry(installed.Product, PluginEvaluationStatus.UpdateAvailable, UpdateCheckFailure.None, candidate);
            }

            if (anySkipped)
            {
                // Проверяется раньше, чем anyUpToDate: [Пропустить эту версию] — сознательный выбор владельца,
                // глобальный skippedVersion в state, т.е. действует независимо от того, какой именно слот
                // соответствует — и по слотам, которым пропущенная версия всё ещё новее, и по тем,
                // что и так показали «Всё актуально».
                return new PluginCheckEntry(installed.Product, PluginEvaluationStatus.SkippedByUser, UpdateCheckFailure.None, null);
            }

            if (anyUpToDate)
            {
                return new PluginCheckEntry(installed.Product, PluginEvaluationStatus.UpToDate, UpdateCheckFailure.None, null);
            }

            // No slot produced a usable offer, a skip or an up-to-date result, which covers slots
            // the manifest does not serve.
            return new PluginCheckEntry(installed.Product, PluginEvaluationStatus.NoCompatibleRelease, UpdateCheckFailure.None, null);
        }
    }
}
