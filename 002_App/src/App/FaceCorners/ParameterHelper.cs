/*
 * Wraps Revit parameter access by shared-parameter GUID. The setters look the parameter up and
 * write only when it exists and is not read-only; otherwise they silently do nothing. The getters
 * return null when the element lacks the parameter.
 */
using System;
using Autodesk.Revit.DB;

namespace App.FaceCorners
{
	internal static class ParameterHelper
	{
		internal static Parameter GetParameter(Element element, Guid parameterGuid)
		{
			return element.get_Parameter(parameterGuid);
		}

		/// <summary>
		/// The bool that Parameter.Set returns is discarded, so a write the parameter rejects is
		/// not reported to the caller; the other setters behave the same way.
		/// </summary>
		internal static void SetTextParameter(Element element, Guid parameterGuid, string val)
		{
			Parameter parameter = GetParameter(element, parameterGuid);
			if (parameter != null && !parameter.IsReadOnly)
			{
				parameter.Set(val);
			}
		}

		internal static void SetIntegerParameter(Element element, Guid parameterGuid, int value)
		{
			Parameter parameter = GetParameter(element, parameterGuid);
			if (parameter != null && !parameter.IsReadOnly)
			{
				parameter.Set(value);
			}
		}

		internal static void SetDoubleParameter(Element element, Guid parameterGuid, double value)
		{
			Parameter parameter = GetParameter(element, parameterGuid);
			if (parameter != null && !parameter.IsReadOnly)
			{
				parameter.Set(value);
			}
		}

		internal static void SetElementIdParameter(Element element, Guid parameterGuid, ElementId value)
		{
			Parameter parameter = GetParameter(element, parameterGuid);
			if (parameter != null && !parameter.IsReadOnly)
			{
				parameter.Set(value);
			}
		}

		internal static string GetTextParameter(Element element, Guid parameterGuid)
		{
			return GetParameter(element, parameterGuid)?.AsString();
		}

		/// <summary>
		/// Null means the element has no parameter with this GUID, which keeps it distinct from a
		/// stored 0.0 that comes back as a value.
		/// </summary>
		internal static double? GetDoubleParameter(Element element, Guid parameterGuid)
		{
			Parameter parameter = GetParameter(element, parameterGuid);
			return parameter == null ? null : new double?(parameter.AsDouble());
		}

		/// <summary>
		/// Returns null only when the parameter is absent. A present parameter yields whatever
		/// AsInteger gives.
		/// </summary>
		internal static int? GetIntegerParameter(Element element, Guid parameterGuid)
		{
			Parameter parameter = GetParameter(element, parameterGuid);
			return parameter == null ? null : new int?(parameter.AsInteger());
		}
	}
}
