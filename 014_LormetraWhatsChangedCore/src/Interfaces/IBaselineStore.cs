namespace Lormetra.WhatsChanged.Core.Interfaces;

using Lormetra.WhatsChanged.Core.Models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Contract for the per-model SQLite baseline database. The store is intentionally thin --
/// it never decides what counts as a change; the ChangeDetector and ChangeExporter do that
/// using only these data shapes. All methods take explicit paths so the add-in can resolve a
/// database independent of the current working directory.
/// </summary>
public interface IBaselineStore
{
  /// <summary>Resolves the database path for a host model.</summary>
  string GetDatabasePath(string hostModelPath, Guid? projectGuid);

  /// <summary>Creates the database and its schema if they do not exist (and migrates older schemas).</summary>
  Task InitializeAsync(string databasePath, CancellationToken cancellationToken = default);

  /// <summary>True when the database holds at least one baseline element row.</summary>
  Task<bool> HasBaselineAsync(string databasePath, CancellationToken cancellationToken = default);

  /// <summary>Loads baseline rows, optionally scoped to the given documents (by model path or instance label).</summary>
  Task<IReadOnlyList<ElementBaseline>> LoadBaselineAsync(
      string databasePath,
      IReadOnlyCollection<string>? documentKeys = null,
      CancellationToken cancellationToken = default);

  /// <summary>Baseline fingerprint per document, keyed by document key. Used for dirty-tracking and the pre-diff.</summary>
  Task<IReadOnlyDictionary<string, string>> LoadDocumentFingerprintsAsync(
      string databasePath,
      CancellationToken cancellationToken = default);

  /// <summary>Last-seen human name per document, keyed by document key (for reporting deletions in export reason text).</summary>
  Task<IReadOnlyDictionary<string, string>> LoadDocumentNamesAsync(
      string databasePath,
      CancellationToken cancellationToken = default);

  /// <summary>
  /// Replaces the entire baseline atomically with the given captures. Used after a full Capture,
  /// and by Accept All. Also bumps the baseline epoch and stamps baseline_accepted_at.
  /// </summary>
  Task ReplaceBaselineAsync(
      string databasePath,
      IReadOnlyList<DocumentCapture> captures,
      CancellationToken cancellationToken = default);

  /// <summary>Document keys present in the baseline.</summary>
  Task<ICollection<string>> GetBaselineDocumentKeysAsync(
      string databasePath,
      CancellationToken cancellationToken = default);

  /// <summary>
  /// Merges the given documents' captures into the baseline, replacing only those documents'
  /// rows and updating only those documents' fingerprints. Used by Fast Zoom scoped to the
  /// documents that belong to the opened view. Bumps the epoch / stamps time exactly like
  /// ReplaceBaselineAsync. Elements in OTHER documents are left untouched.
  /// </summary>
  Task MergeDocumentBaselineAsync(
      string databasePath,
      IReadOnlyList<DocumentCapture> captures,
      CancellationToken cancellationToken = default);

  /// <summary>
  /// Applies targeted element changes to a document's baseline (used by the incremental Fast
  /// Zoom): upserts the given elements' rows and removes the given unique-ids, then recomputes
  /// that document's fingerprint from its remaining baseline rows. Elements not mentioned are
  /// untouched.
  /// </summary>
  Task ApplyElementChangesAsync(
      string databasePath,
      DocumentCapture document,
      IReadOnlyList<ElementCapture> upserts,
      IReadOnlyCollection<string> deletedUniqueIds,
      CancellationToken cancellationToken = default);

  /// <summary>
  /// Records a full current capture as a browsable snapshot WITHOUT touching the baseline. This is
  /// the write behind the always-on Full Scan watcher: it must not re-key anything or refresh a
  /// single baseline row, so a Full Scan that happens to detect no changes is a true no-op against
  /// the baseline. Returns the new snapshot id, or null when nothing was recorded.
  /// </summary>
  Task<string?> SaveScanSnapshotAsync(
      string databasePath,
      IReadOnlyList<DocumentCapture> captures,
      CancellationToken cancellationToken = default);

  /// <summary>
  /// Promotes a browsable snapshot to become the new baseline (its change set becomes the export / Accept proposal).
  /// Returns the number of promoted elements, or null when no usable snapshot exists.
  /// </summary>
  Task<int?> PromoteScanSnapshotAsync(string databasePath, string snapshotId, CancellationToken cancellationToken = default);

  /// <summary>Parameter-capture schema version stamped in the baseline's meta; 0 when never stamped (a pre-fix baseline).</summary>
  Task<int> GetParameterCaptureVersionAsync(string databasePath, CancellationToken cancellationToken = default);

  /// <summary>Stamps the parameter-capture schema version — done after a capture that includes parameter values (Full Scan or synthesized Accept).</summary>
  Task SetParameterCaptureVersionAsync(string databasePath, int version, CancellationToken cancellationToken = default);

  /// <summary>The accepted state's `baseline_accepted_at` timestamp from `meta`; null when never stamped (a pre-fix baseline).</summary>
  Task<DateTime?> GetLatestBaselineAcceptedAtAsync(string databasePath, CancellationToken cancellationToken = default);

  /// <summary>
  /// The project/federation document key stamped in `meta` for this host database; null when the
  /// database predates the stamping.
  /// </summary>
  Task<string?> GetHostDocumentKeyAsync(string databasePath, CancellationToken cancellationToken = default);

  /// <summary>Stamps the project document key for this host database.</summary>
  Task SetHostDocumentKeyAsync(string databasePath, string hostDocumentKey, CancellationToken cancellationToken = default);

  /// <summary>
  /// Names every distinct project/federation document currently in the baseline. Unlike <see cref="GetHostDocumentKeyAsync"/>
  /// this needs no prior stamping.
  /// </summary>
  Task<IReadOnlyList<string>> GetHostDocumentKeysInBaselineAsync(string databasePath, CancellationToken cancellationToken = default);
}
