/*
 * Keeps a document's shared-parameter bindings in line with the spec list from SegmentParameters.
 * The Has* methods only read. SyncSharedParameters returns early unless a spec is unbound, or its
 * GUID is already in the document under a different name. Otherwise it points the application at
 * the plugin's shared parameter file and gets or creates one external definition per spec. It
 * rebinds conflicting definitions with their existing binding and binds missing ones as Generic
 * Model instance parameters. Element values are snapshotted before conflicts are rebound and
 * restored after, and the caller's shared-parameter filename is always put back. Binding changes
 * modify the document, so Revit requires an open transaction.
 */
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Core.AgentApi;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Infrastructure;
using Lormetra.Segments.Storage;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Resources;

namespace App.FaceCorners
{
	/// <summary>
	/// Holds no fields; each method reads its state from the document and the shared parameter
	/// file.
	/// </summary>
	public sealed class SharedParameterBinder
	{
		public bool HasConflicts(Document document)
		{
			if (document == null)
			{
				throw new ArgumentNullException(StringTable.CachedText023());
			}

			// A conflict is a GUID already in the document whose stored name differs from the spec
			// name by ordinal, case-sensitive comparison. For example, "Len" against "len" counts
			// as a conflict.
			return SegmentParameters.GetParameterSpecs().Any(parameter => HasConflict(document, parameter));
		}

		public bool HasMissingParameters(Document document)
		{
			if (document == null)
			{
				throw new ArgumentNullException(StringTable.CachedText023());
			}

			return !AreAllBound(document, document.ParameterBindings);
		}

		public bool HasSharedParameterFile()
		{
			return SharedParameterFile.Exists();
		}

		public bool HasOrphanedParameters(Document document)
		{
			if (document == null)
			{
				throw new ArgumentNullException(StringTable.CachedText023());
			}

			return FindOrphanedDefinitions(document, document.ParameterBindings).Count > 0;
		}

		public void RemoveOrphanedParameters(Document document)
		{
			if (document == null)
			{
				throw new ArgumentNullException(StringTable.CachedText023());
			}

			BindingMap bindings = document.ParameterBindings;
			
			// The orphan list is built in full before any removal, so removing from the BindingMap
			// never happens while its iterator is walking it.
			foreach (Definition definition in FindOrphanedDefinitions(document, bindings))
				bindings.Remove(definition);
		}

		public void SyncSharedParameters(Document document)
		{
			if (document == null)
			{
				throw new ArgumentNullException(StringTable.CachedText023());
			}

			BindingMap bindings = document.ParameterBindings;

			// Both checks run before any binding changes, so the later snapshot decision reflects
			// the pre-sync state.
			bool hasConflicts = HasConflicts(document);
			bool hasMissingBindings = !AreAllBound(document, bindings);

			if (!hasConflicts && !hasMissingBindings)
			{
				return;
			}

			Autodesk.Revit.ApplicationServices.Application application = document.Application;
			// Saved so the user's own setting comes back in the finally block, even when opening
			// the file throws.
			string originalSharedParametersFilename = application.SharedParametersFilename;

			try
			{
				if (HasSharedParameterFile())
				{
					SharedParameterFile.EnsureCurrent();
				}

				DefinitionFile definitionFile = OpenDefinitionFile(application);
				// Definitions are created in the group named by StringTable.CachedText016(), which
				// is created on first use.
				DefinitionGroup group = definitionFile.Groups.get_Item(StringTable.CachedText016()) ?? definitionFile.Groups.Create(StringTable.CachedText016());
				Category category = Category.GetCategory(document, BuiltInCategory.OST_GenericModel);
				CategorySet categorySet = application.Create.NewCategorySet();
				categorySet.Insert(category);

				// This one instance binding on Generic Model is shared by every newly bound spec.
				// It is also the fallback when a conflicting definition has no ElementBinding.
				InstanceBinding instanceBinding = application.Create.NewInstanceBinding(categorySet);

				// Values are captured only when there is a conflict, because only the conflict
				// path removes an existing binding before reinserting it.
				ParameterCache valueSnapshot = hasConflicts ? CaptureValues(document) : null;

				foreach (SegmentParameters.ParameterSpec parameterDefinition in SegmentParameters.GetParameterSpecs())
				{
					ExternalDefinition definition = GetOrCreateDefinition(definitionFile, group, parameterDefinition);

					if (HasConflict(document, parameterDefinition))
					{
						// Reusing the existing ElementBinding keeps the rebound parameter on the
						// same categories and the same instance/type scope it had.
						Definition existingDefinition = FindBoundDefinition(document, bindings, parameterDefinition.GetGuid());
						ElementBinding existingBinding = (existingDefinition == null
							? null
							: bindings.get_Item(existingDefinition)) as ElementBinding ?? instanceBinding;

						if (existingDefinition != null)
						{
							bindings.Remove(existingDefinition);
						}

						// Continue skips the missing-binding check, because this spec was just
						// inserted.
						bindings.Insert(definition, existingBinding, parameterDefinition.GetGroupTypeId());
						continue;
					}

					// A spec that is already bound and not in conflict is left untouched.
					if (!IsBound(document, bindings, parameterDefinition.GetGuid()))
					{
						bindings.Insert(definition, instanceBinding, parameterDefinition.GetGroupTypeId());
					}
				}

				if (valueSnapshot == null)
				{
					return;
				}

				// Restoring runs after every spec has been processed, so values are written back
				// against the final bindings.
				valueSnapshot.RestoreParameters(document);
			}
			finally
			{
				application.SharedParametersFilename = originalSharedParametersFilename;
			}
		}

		private static bool HasConflict(Document document, SegmentParameters.ParameterSpec definition)
		{
			// A null lookup means the GUID is new to the document, which is not a conflict.
			SharedParameterElement sharedParameterElement = SharedParameterElement.Lookup(document, definition.GetGuid());
			return sharedParameterElement != null && !string.Equals(sharedParameterElement.GetDefinition().Name, definition.GetName(), StringComparison.Ordinal);
		}

		private static bool AreAllBound(Document document, BindingMap bindings)
		{
			return SegmentParameters.GetParameterSpecs().All(parameter => IsBound(document, bindings, parameter.GetGuid()));
		}

		private static bool IsBound(Document document, BindingMap bindings, Guid guid)
		{
			return FindBoundDefinition(document, bindings, guid) != null;
		}

		private static Definition FindBoundDefinition(Document document, BindingMap bindings, Guid guid)
		{
			// Map keys are either InternalDefinitions, matched by the SharedParameterElement id,
			// or ExternalDefinitions, matched by GUID. When the GUID is absent from the document,
			// elementId is null and only the GUID test can match.
			ElementId elementId = SharedParameterElement.Lookup(document, guid)?.Id;
			DefinitionBindingMapIterator iterator = bindings.ForwardIterator();

			while (iterator.MoveNext())
			{
				if (elementId != null && iterator.Key is InternalDefinition internalDefinition && internalDefinition.Id == elementId)
				{
					return internalDefinition;
				}

				if (iterator.Key is ExternalDefinition externalDefinition && externalDefinition.GUID == guid)
				{
					return externalDefinition;
				}
			}

			return null;
		}

		private static ParameterCache CaptureValues(Document document)
		{
			ParameterCache collection = new ParameterCache();
			
			// The OR of an uninverted and an inverted ElementIsElementTypeFilter matches both
			// element types and instances, so type-level values are captured too.
			foreach (Element piece in new FilteredElementCollector(document).WherePasses(new LogicalOrFilter(new ElementIsElementTypeFilter(false), new ElementIsElementTypeFilter(true))))
				collection.CaptureParameters(piece);

			return collection;
		}

		private static List<Definition> FindOrphanedDefinitions(Document document, BindingMap bindings)
		{
			List<Definition> orphaned = new List<Definition>();
			DefinitionBindingMapIterator iterator = bindings.ForwardIterator();

			while (iterator.MoveNext())
			{
				Guid? guid;

				// Internal keys count only when their id resolves to a SharedParameterElement, so
				// project parameters without a GUID are skipped.
				if (iterator.Key is ExternalDefinition external)
				{
					guid = external.GUID;
				}
				else if (iterator.Key is InternalDefinition internalDefinition && document.GetElement(internalDefinition.Id) is SharedParameterElement sharedParameterElement)
				{
					guid = sharedParameterElement.GuidValue;
				}
				else
				{
					continue;
				}

				// Only GUIDs that IsPluginParameter accepts and that are no longer in the spec
				// list are collected; bindings of any other GUID are never removed.
				if (guid.HasValue && !SegmentParameters.AllParameterGuids().Contains(guid.Value) && SegmentParameters.IsPluginParameter(guid.Value))
				{
					orphaned.Add(iterator.Key);
				}
			}

			return orphaned;
		}

		private static DefinitionFile OpenDefinitionFile(Autodesk.Revit.ApplicationServices.Application application)
		{
			// Changes the application's SharedParametersFilename as a side effect, which
			// SyncSharedParameters undoes in its finally block. Throws InvalidOperationException
			// with the path when the file cannot be opened.
			SharedParameterFile.EnsureCurrent();
			string path = SharedParameterFile.GetPath();

			application.SharedParametersFilename = path;

			return application.OpenSharedParameterFile() ?? throw new InvalidOperationException(StringTable.CachedText271() + path + StringTable.CachedText272());
		}

		private static ExternalDefinition GetOrCreateDefinition(DefinitionFile definitionFile, DefinitionGroup group, SegmentParameters.ParameterSpec definition)
		{
			// The search spans every group, so a spec already defined in some other group is
			// reused rather than duplicated.
			ExternalDefinition existingDefinition = FindDefinition(definitionFile, definition.GetGuid());
			if (existingDefinition != null)
			{
				return existingDefinition;
			}

			ExternalDefinitionCreationOptions creationOptions = new ExternalDefinitionCreationOptions(definition.GetName(), definition.GetEffectiveDataType())
			{
				GUID = definition.GetGuid()
			};
			// If Create throws ArgumentException, the GUID is searched again, then the name. A
			// same-name definition with a different GUID becomes an InvalidOperationException
			// citing the file path and both GUIDs. Anything else is rethrown with its original
			// stack.
			try
			{
				return (ExternalDefinition)group.Definitions.Create(creationOptions);
			}
			catch (Autodesk.Revit.Exceptions.ArgumentException)
			{
				ExternalDefinition byGuid = FindDefinition(definitionFile, definition.GetGuid());
				if (byGuid != null)
				{
					return byGuid;
				}

				ExternalDefinition byName = FindDefinition(definitionFile, definition.GetName());
				if (byName != null && byName.GUID != definition.GetGuid())
				{
					throw new InvalidOperationException(StringTable.CachedText273() + definition.GetName() + StringTable.CachedText274() + string.Format(StringTable.CachedText275(), SharedParameterFile.GetPath(), byName.GUID) + string.Format(StringTable.CachedText276(), definition.GetGuid()) + StringTable.CachedText277());
				}
				throw;
			}
		}

		private static ExternalDefinition FindDefinition(DefinitionFile definitionFile, Guid guid)
		{
			foreach (DefinitionGroup definitionGroup in definitionFile.Groups)
			{
				foreach (Definition definition in definitionGroup.Definitions)
				{
					if (definition is ExternalDefinition externalDefinition && externalDefinition.GUID == guid)
					{
						return externalDefinition;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the first group's match, so a name repeated across groups resolves to the
		/// earliest group in the file.
		/// </summary>
		private static ExternalDefinition FindDefinition(DefinitionFile definitionFile, string name)
		{
			foreach (DefinitionGroup definitionGroup in definitionFile.Groups)
			{
				if (definitionGroup.Definitions.get_Item(name) is ExternalDefinition externalDefinition)
				{
					return externalDefinition;
				}
			}

			return null;
		}
	}
}
