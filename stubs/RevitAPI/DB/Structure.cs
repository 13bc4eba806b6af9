// Stand-in for the CAD host's API (Autodesk.Revit.DB.Structure).
namespace Autodesk.Revit.DB.Structure;

public enum StructuralWallUsage { NonBearing = 0, Bearing = 1, Shear = 2, Combined = 3 }
