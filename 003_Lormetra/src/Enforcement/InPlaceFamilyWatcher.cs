/*
 * Raises a justification alert when a document change adds an in-place family, either directly or
 * through an added instance whose in-place family was added in the same change. Attach registers
 * two command guards under this rule's title and hands Evaluate change events. At most one alert
 * is produced per change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AccessPolicy;
using App.Updates;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using Localization;

namespace Enforcement;

public sealed class InPlaceFamilyWatcher : global::App.Updates.PluginBase
{
	public string Title => global::Localization.StringTable.Text105();

	public string DisplayName => global::AccessPolicy.PolicyContext.Translate(Title);

	public string Description => global::AccessPolicy.PolicyContext.TranslateDirect(Title);

	public void Attach(global::App.Updates.DocumentGuardBase guard)
	{
		guard.RegisterCommandGuard(Title, global::Localization.StringTable.LookupString963());
		guard.RegisterCommandGuard(Title, global::Localization.StringTable.LookupString964());
		guard.A(Title, new global::System.Func<global::App.Updates.ChangeContext, global::App.Updates.PolicyDetection>(this.Evaluate));
	}

	private global::App.Updates.PolicyDetection CreateAlert(string familyName)
	{
		global::App.Updates.PolicyDetection settings = new global::App.Updates.PolicyDetection
		{
			Name = Title,
			Style = global::App.Updates.AlertStyle.RequireJustification
		};
		settings.SetLabel(global::AccessPolicy.PolicyContext.CustomTranslator?.Localize(global::Localization.StringTable.GetCachedString517()) ?? global::Localization.StringTable.GetCachedString518());
		// The tag is a string-table prefix followed directly by the family name.
		settings.SetTag(global::Localization.StringTable.LookupString994() + familyName);
		return settings;
	}

	private global::App.Updates.PolicyDetection Evaluate(global::App.Updates.ChangeContext context)
	{
		if (!(context.EventArgs is global::Autodesk.Revit.DB.Events.DocumentChangedEventArgs documentChangedEventArgs))
		{
			return null;
		}
		// Changes coming from undo raise nothing, even if they bring in-place families back.
		if (context.UndoAction == global::App.Updates.ChangeOperation.Undo)
		{
			return null;
		}
		global::Autodesk.Revit.DB.Document document = documentChangedEventArgs.GetDocument();
		global::System.Collections.Generic.ICollection<global::Autodesk.Revit.DB.ElementId> addedElementIds = documentChangedEventArgs.GetAddedElementIds();
		// Returns on the first match in the added set's order, so a change adding several in-place
		// families names only one of them.
		foreach (global::Autodesk.Revit.DB.ElementId item in addedElementIds)
		{
			global::Autodesk.Revit.DB.Element element = document.GetElement(item);
			if (element is global::Autodesk.Revit.DB.Family family && family.IsInPlace)
			{
				return CreateAlert(family.Name);
			}
			if (element is global::Autodesk.Revit.DB.FamilyInstance familyInstance)
			{
				// A null Symbol leaves instanceFamily null, and the instance is skipped.
				global::Autodesk.Revit.DB.Family instanceFamily = familyInstance.Symbol?.Family;
				// The family must also be among the added ids, so placing a new instance of an
				// in-place family that already existed is not flagged here.
				if (instanceFamily != null && instanceFamily.IsInPlace && addedElementIds.Contains(instanceFamily.Id))
				{
					return CreateAlert(instanceFamily.Name);
				}
			}
		}
		return null;
	}
}
