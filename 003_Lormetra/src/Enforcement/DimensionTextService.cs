/*
 * Tracks, per document, a signature string for each dimension that has one and raises a
 * justification alert when a signature differs from the accepted one. Evaluate, fed
 * document-changed events, compares fresh signatures against KnownOverrides, moves the known state
 * forward, and parks each prior signature in PendingBaselines for TakeBaseline or ForgetBaselines.
 * DimensionUpdater reads accepted signatures through ReadBaseline and writes pending ones through
 * WriteBaseline, so both paths share these static stores. Undo and HandleDocument resnapshot
 * everything, and a change that touches shared parameters updates the known state without
 * alerting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AccessPolicy;
using App.Updates;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using Localization;

namespace Enforcement;

public sealed class DimensionTextService : global::App.Updates.PluginBase
{
	/// <summary>
	/// Accepted signature per dimension id for each document; documents are matched by Equals, and
	/// the second lambda reports whether a document is still valid.
	/// </summary>
	private static readonly global::AccessPolicy.LockedEntryList<global::Autodesk.Revit.DB.Document, global::System.Collections.Generic.Dictionary<global::Autodesk.Revit.DB.ElementId, string>> KnownOverrides = new global::AccessPolicy.LockedEntryList<global::Autodesk.Revit.DB.Document, global::System.Collections.Generic.Dictionary<global::Autodesk.Revit.DB.ElementId, string>>((global::Autodesk.Revit.DB.Document left, global::Autodesk.Revit.DB.Document right) => left.Equals(right), (global::Autodesk.Revit.DB.Document document) => document.IsValidObject);

	/// <summary>
	/// GUIDs of bound shared parameters at the last snapshot, which SharedParametersChanged uses to
	/// spot bindings that disappeared.
	/// </summary>
	private static readonly global::AccessPolicy.LockedEntryList<global::Autodesk.Revit.DB.Document, global::System.Collections.Generic.HashSet<global::System.Guid>> KnownBoundSharedParameters = new global::AccessPolicy.LockedEntryList<global::Autodesk.Revit.DB.Document, global::System.Collections.Generic.HashSet<global::System.Guid>>((global::Autodesk.Revit.DB.Document left, global::Autodesk.Revit.DB.Document right) => left.Equals(right), (global::Autodesk.Revit.DB.Document document) => document.IsValidObject);

	/// <summary>
	/// Previous signatures of dimensions found changed, waiting to be consumed; an entry holds null
	/// when the dimension had no accepted signature before.
	/// </summary>
	private static readonly global::AccessPolicy.LockedEntryList<global::Autodesk.Revit.DB.Document, global::System.Collections.Generic.Dictionary<global::Autodesk.Revit.DB.ElementId, string>> PendingBaselines = new global::AccessPolicy.LockedEntryList<global::Autodesk.Revit.DB.Document, global::System.Collections.Generic.Dictionary<global::Autodesk.Revit.DB.ElementId, string>>((global::Autodesk.Revit.DB.Document left, global::Autodesk.Revit.DB.Document right) => left.Equals(right), (global::Autodesk.Revit.DB.Document document) => document.IsValidObject);

	public string Title => global::Localization.StringTable.Text106();

	public string DisplayName => global::AccessPolicy.PolicyContext.Translate(Title);

	public string Description => global::AccessPolicy.PolicyContext.TranslateDirect(Title);

	public void Attach(global::App.Updates.DocumentGuardBase guard)
	{
		guard.A(new global::System.Action<object>(HandleDocument));
		guard.A(Title, new global::System.Func<global::App.Updates.ChangeContext, global::App.Updates.PolicyDetection>(this.Evaluate));
	}

	internal static string ReadBaseline(global::Autodesk.Revit.DB.Document document, global::Autodesk.Revit.DB.ElementId id)
	{
		// Returns null both for an unknown document and for an unknown dimension, so callers
		// cannot tell the two apart.
		if (!KnownOverrides.TryGetValue(document, out global::System.Collections.Generic.Dictionary<global::Autodesk.Revit.DB.ElementId, string> overrides) || !overrides.TryGetValue(id, out string signature))
		{
			return null;
		}
		return signature;
	}

	internal static void WriteBaseline(global::Autodesk.Revit.DB.Document document, global::Autodesk.Revit.DB.ElementId id, string previousSignature)
	{
		// A later write for the same id overwrites the earlier pending value instead of keeping
		// the oldest one.
		global::System.Collections.Generic.Dictionary<global::Autodesk.Revit.DB.ElementId, string> dictionary = PendingBaselines.GetOrAdd(document, (global::Autodesk.Revit.DB.Document _) => new global::System.Collections.Generic.Dictionary<global::Autodesk.Revit.DB.ElementId, string>());
		dictionary[id] = previousSignature;
	}

	internal static string TakeBaseline(global::Autodesk.Revit.DB.Document document, global::Autodesk.Revit.DB.ElementId id)
	{
		if (!PendingBaselines.TryGetValue(document, out global::System.Collections.Generic.Dictionary<global::Autodesk.Revit.DB.ElementId, string> pending) || !pending.TryGetValue(id, out string signature))
		{
			return null;
		}
		// Removing on read makes the baseline single-use: a second TakeBaseline for the same id
		// returns null.
		pending.Remove(id);
		return signature;
	}

	internal static void ForgetBaselines(global::Autodesk.Revit.DB.Document document, global::System.Collections.Generic.IEnumerable<global::Autodesk.Revit.DB.ElementId> ids)
	{
		// A document with no pending store has nothing to forget; ids missing from the store are
		// simply ignored by Remove.
		if (!PendingBaselines.TryGetValue(document, out global::System.Collections.Generic.Dictionary<global::Autodesk.Revit.DB.ElementId, string> pending))
		{
			return;
		}
		foreach (global::Autodesk.Revit.DB.ElementId id in ids)
		{
			pending.Remove(id);
		}
	}

	/// <summary>
	/// Records the dimensions' current signatures as the known state, so later checks compare
	/// against what was accepted; a dimension with no override drops out of the known state.
	/// </summary>
	internal static void StoreSignatures(global::Autodesk.Revit.DB.Document document, global::System.Collections.Generic.IEnumerable<global::Autodesk.Revit.DB.ElementId> ids)
	{
		// GetOrAdd makes the document known, so Evaluate's next call compares against this state
		// instead of taking its first-time snapshot.
		global::System.Collections.Generic.Dictionary<global::Autodesk.Revit.DB.ElementId, string> overrides = KnownOverrides.GetOrAdd(document, (global::Autodesk.Revit.DB.Document _) => new global::System.Collections.Generic.Dictionary<global::Autodesk.Revit.DB.ElementId, string>());
		foreach (global::Autodesk.Revit.DB.ElementId id in ids)
		{
			// An id that no longer resolves to a Dimension gets a null signature and is removed
			// like one without an override.
			string signature = document.GetElement(id) is global::Autodesk.Revit.DB.Dimension dimension ? global::App.Updates.DimensionOverrides.GetSignature(dimension) : null;
			if (string.IsNullOrEmpty(signature))
			{
				overrides.Remove(id);
			}
			else
			{
				overrides[id] = signature;
			}
		}
	}

	private global::App.Updates.PolicyDetection CreateAlert(global::Autodesk.Revit.DB.ElementId firstId, global::System.Collections.Generic.IReadOnlyList<global::Autodesk.Revit.DB.ElementId> ids)
	{
		global::App.Updates.PolicyDetection alert = new global::App.Updates.PolicyDetection
		{
			Name = Title,
			Style = global::App.Updates.AlertStyle.RequireJustification
		};
		// Uses the custom translator's text when a translator is set and it returns non-null;
		// otherwise the fallback string.
		alert.SetLabel(global::AccessPolicy.PolicyContext.CustomTranslator?.Localize(global::Localization.StringTable.GetCachedString515()) ?? global::Localization.StringTable.GetCachedString516());
		// Only the first changed id appears in the tag; the full list travels in Payload as a new
		// list.
		alert.SetTag(string.Format(global::Localization.StringTable.LookupString984(), global::App.Updates.ElementIdConverter.ToLongValue(firstId)));
		alert.Payload = ids.ToList();
		return alert;
	}

	private global::App.Updates.PolicyDetection Evaluate(global::App.Updates.ChangeContext context)
	{
		global::Autodesk.Revit.DB.Events.DocumentChangedEventArgs documentChangedEventArgs = context.EventArgs as global::Autodesk.Revit.DB.Events.DocumentChangedEventArgs;
		if (documentChangedEventArgs == null)
		{
			return null;
		}
		global::Autodesk.Revit.DB.Document document = documentChangedEventArgs.GetDocument();
		// After an undo the restored state becomes the accepted one, so no alert is raised for it.
		if (context.UndoAction == global::App.Updates.ChangeOperation.Undo)
		{
			Rebaseline(document);
			return null;
		}
		// The first change seen for a document only takes a snapshot, so signatures present at
		// that point are accepted without alert.
		if (!KnownOverrides.TryGetValue(document, out global::System.Collections.Generic.Dictionary<global::Autodesk.Revit.DB.ElementId, string> knownSignatures))
		{
			KnownOverrides.Set(document, CollectSignatures(document));
			StoreBoundSharedParameters(document, null);
			return null;
		}
		global::System.Collections.Generic.Dictionary<global::Autodesk.Revit.DB.ElementId, string> currentSignatures = CollectSignatures(document);
		// Must run before StoreBoundSharedParameters at the end, which replaces the snapshot this
		// compares against.
		bool sharedParametersChanged = SharedParametersChanged(document, documentChangedEventArgs);
		// Drops dimensions that were deleted or lost their signature; ToList copies the keys so
		// removing from the dictionary does not break enumeration. E.g. known ids {10, 12} and
		// current ids {10, 11} remove 12.
		foreach (global::Autodesk.Revit.DB.ElementId item in knownSignatures.Keys.Except(currentSignatures.Keys).ToList())
		{
			knownSignatures.Remove(item);
		}
		global::App.Updates.PolicyDetection result = null;
		List<global::Autodesk.Revit.DB.ElementId> changedIds = new List<global::Autodesk.Revit.DB.ElementId>();
		foreach (KeyValuePair<global::Autodesk.Revit.DB.ElementId, string> pair in currentSignatures)
		{
			global::Autodesk.Revit.DB.ElementId dimensionId = pair.Key;
			string signature = pair.Value;
			// previous stays null for a dimension new to the known state, such as id 11 above; the
			// known entry is overwritten before comparing, so the known state advances whether or
			// not an alert follows.
			knownSignatures.TryGetValue(dimensionId, out var previous);
			knownSignatures[dimensionId] = signature;
			string[] current = signature.Split(new char[] { global::AccessPolicy.SignatureSegments.SegmentSeparator });
			if (global::AccessPolicy.SignatureSegments.FindChangedIndices(previous, current).Count != 0)
			{
				changedIds.Add(dimensionId);
				// The old signature, possibly null, is parked as pending for this dimension.
				WriteBaseline(document, dimensionId, previous);
			}
		}
		// When shared parameters changed, differences are absorbed silently because the known
		// state is already updated; changedIds order follows dictionary enumeration, so the first
		// id is not necessarily the lowest.
		if (!sharedParametersChanged && changedIds.Count > 0)
		{
			result = CreateAlert(changedIds[0], changedIds);
		}
		// Runs on both the alert and no-alert paths so the next SharedParametersChanged compares
		// against this change's bindings.
		StoreBoundSharedParameters(document, null);
		return result;
	}

	private static void HandleDocument(object sender)
	{
		// Senders other than a Document are ignored.
		if (!(sender is global::Autodesk.Revit.DB.Document document))
		{
			return;
		}
		Rebaseline(document);
	}

	/// <summary>
	/// Replaces the known signatures wholesale and refreshes the shared-parameter snapshot; pending
	/// baselines are left untouched.
	/// </summary>
	private static void Rebaseline(global::Autodesk.Revit.DB.Document document)
	{
		KnownOverrides.Set(document, CollectSignatures(document));
		StoreBoundSharedParameters(document, null);
	}

	private static void StoreBoundSharedParameters(global::Autodesk.Revit.DB.Document document, global::System.Collections.Generic.HashSet<global::System.Guid> current = null)
	{
		// Every caller in this class passes null, so the bindings are read from the document here.
		if (current == null)
		{
			current = global::Enforcement.SharedParameterSync.GetBoundGuids(document);
		}
		KnownBoundSharedParameters.Set(document, current);
	}

	private static bool SharedParametersChanged(global::Autodesk.Revit.DB.Document document, global::Autodesk.Revit.DB.Events.DocumentChangedEventArgs args)
	{
		foreach (global::Autodesk.Revit.DB.ElementId modifiedElementId in args.GetModifiedElementIds())
		{
			// Any modified SharedParameterElement counts as a change at once, before bindings are
			// compared.
			if (document.GetElement(modifiedElementId) is global::Autodesk.Revit.DB.SharedParameterElement)
			{
				return true;
			}
		}
		global::System.Collections.Generic.HashSet<global::System.Guid> currentBound = global::Enforcement.SharedParameterSync.GetBoundGuids(document);
		if (!KnownBoundSharedParameters.TryGetValue(document, out global::System.Collections.Generic.HashSet<global::System.Guid> knownBound))
		{
			// Without a previous snapshot there is nothing to compare, so no change is reported.
			return false;
		}
		// Only bindings that disappeared count: known {A, B} with current {A, C} gives true, while
		// known {A} with current {A, B} gives false.
		return knownBound.Any((global::System.Guid guid) => !currentBound.Contains(guid));
	}

	private static global::System.Collections.Generic.Dictionary<global::Autodesk.Revit.DB.ElementId, string> CollectSignatures(global::Autodesk.Revit.DB.Document document)
	{
		global::System.Collections.Generic.Dictionary<global::Autodesk.Revit.DB.ElementId, string> dictionary = new global::System.Collections.Generic.Dictionary<global::Autodesk.Revit.DB.ElementId, string>();
		foreach (global::Autodesk.Revit.DB.Element item in new global::Autodesk.Revit.DB.FilteredElementCollector(document).OfClass(typeof(global::Autodesk.Revit.DB.Dimension)))
		{
			if (item is global::Autodesk.Revit.DB.Dimension dimension)
			{
				string text = global::App.Updates.DimensionOverrides.GetSignature(dimension);
				// Dimensions whose signature is null or empty are left out, matching how
				// StoreSignatures removes them from the known state.
				if (!string.IsNullOrEmpty(text))
				{
					dictionary[dimension.Id] = text;
				}
			}
		}
		return dictionary;
	}
}
