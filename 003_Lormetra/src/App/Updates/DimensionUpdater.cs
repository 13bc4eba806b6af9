/*
 * Revit updater that checks dimensions added or modified in a change against the accepted
 * signatures held by DimensionTextService. Two injected switches pick the mode, and strict
 * blocking takes precedence. In strict mode, changed overrides are reset to their accepted
 * signature, and _onCleared runs once if any reset took effect. In justify mode, each changed
 * dimension's accepted signature is parked as a pending baseline and _onJustifyDetected receives
 * the ids. The switches are re-read on every Execute that gets past the reentrancy check, so
 * toggling them needs no re-registration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using Enforcement;
using Localization;

namespace App.Updates;

public sealed class DimensionUpdater : global::Autodesk.Revit.DB.IUpdater
{
	private readonly global::Autodesk.Revit.DB.AddInId _addInId;

	private readonly global::System.Func<bool> _isStrictBlockEnabled;

	private readonly global::System.Func<bool> _isJustifyEnabled;

	private readonly global::System.Action<global::Autodesk.Revit.DB.Document> _onCleared;

	private readonly global::System.Action<global::Autodesk.Revit.DB.Document, global::System.Collections.Generic.IReadOnlyList<global::Autodesk.Revit.DB.ElementId>> _onJustifyDetected;

	/// <summary>
	/// Set while Execute runs; a call arriving while it is set returns at once, so resetting
	/// overrides inside Execute cannot start a nested pass.
	/// </summary>
	private bool _reentrancy;

	public DimensionUpdater(global::Autodesk.Revit.DB.AddInId addInId, global::System.Func<bool> isStrictBlockEnabled, global::System.Func<bool> isJustifyEnabled, global::System.Action<global::Autodesk.Revit.DB.Document> onCleared, global::System.Action<global::Autodesk.Revit.DB.Document, global::System.Collections.Generic.IReadOnlyList<global::Autodesk.Revit.DB.ElementId>> onJustifyDetected)
	{
		_addInId = addInId;
		_isStrictBlockEnabled = isStrictBlockEnabled;
		_isJustifyEnabled = isJustifyEnabled;
		_onCleared = onCleared;
		_onJustifyDetected = onJustifyDetected;
	}

	public void Execute(global::Autodesk.Revit.DB.UpdaterData data)
	{
		if (_reentrancy)
		{
			return;
		}
		bool strictBlock = _isStrictBlockEnabled();
		// Justify is only consulted when strict is off, so with both switches on only strict
		// blocking applies.
		bool justify = !strictBlock && _isJustifyEnabled();
		if (!strictBlock && !justify)
		{
			return;
		}
		global::Autodesk.Revit.DB.Document document = data.GetDocument();
		if (document == null || document.IsReadOnly)
		{
			return;
		}
		_reentrancy = true;
		try
		{
			global::System.Collections.Generic.List<(global::Autodesk.Revit.DB.Dimension Dimension, string Signature)> list = new global::System.Collections.Generic.List<(global::Autodesk.Revit.DB.Dimension, string)>();
			foreach (global::Autodesk.Revit.DB.ElementId item in data.GetModifiedElementIds().Concat(data.GetAddedElementIds()))
			{
				if (document.GetElement(item) is global::Autodesk.Revit.DB.Dimension dimension)
				{
					// Null when the document or this dimension has no accepted signature yet; that
					// null is passed on as the baseline.
					string baseline = global::Enforcement.DimensionTextService.ReadBaseline(document, item);
					// Only dimensions reported as changed are kept, each paired with the baseline
					// it was judged against, which later serves as the reset target or the parked
					// value.
					if (DimensionOverrides.IsSignatureChanged(dimension, baseline))
					{
						list.Add((dimension, baseline));
					}
				}
			}
			// With no changed dimension neither callback is invoked.
			if (list.Count == 0)
			{
				return;
			}
			if (strictBlock)
			{
				bool cleared = false;
				foreach (var (changed, signature) in list)
				{
					// Every changed dimension is reset even after one succeeds, because the flag
					// only decides whether _onCleared runs.
					if (DimensionOverrides.ResetOverrides(changed, signature))
					{
						cleared = true;
					}
				}
				if (cleared)
				{
					_onCleared(document);
				}
				return;
			}
			foreach (var (changed, signature) in list)
			{
				// Parks the accepted signature as pending, where TakeBaseline or ForgetBaselines
				// can later consume it.
				global::Enforcement.DimensionTextService.WriteBaseline(document, changed.Id, signature);
			}
			_onJustifyDetected(document, list.Select(((global::Autodesk.Revit.DB.Dimension Dimension, string Signature) item) => item.Dimension.Id).ToList());
		}
		finally
		{
			// Cleared in finally so an exception from a callback or a reset does not leave the
			// updater returning early on every later call.
			_reentrancy = false;
		}
	}

	public string GetAdditionalInformation()
	{
		return global::Localization.StringTable.Text91();
	}

	public global::Autodesk.Revit.DB.ChangePriority GetChangePriority()
	{
		return global::Autodesk.Revit.DB.ChangePriority.Annotations;
	}

	public global::Autodesk.Revit.DB.UpdaterId GetUpdaterId()
	{
		// The GUID text must parse or new Guid throws FormatException; each call builds a fresh
		// UpdaterId with the same value.
		return new global::Autodesk.Revit.DB.UpdaterId(_addInId, new global::System.Guid(global::Localization.StringTable.Text92()));
	}

	public string GetUpdaterName()
	{
		return global::Localization.StringTable.Text93();
	}
}
