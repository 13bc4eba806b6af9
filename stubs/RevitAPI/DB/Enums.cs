// Stand-in for the CAD host's API (Autodesk.Revit.DB enumerations): the members this project
// names. Numeric values are the stand-in's own; model files name members by their text.
namespace Autodesk.Revit.DB;

public enum BuiltInCategory : long
{
    INVALID = -1,
    OST_Walls = -2000011,
    OST_Doors = -2000023,
    OST_Windows = -2000014,
    OST_Floors = -2000032,
    OST_Roofs = -2000035,
    OST_Ceilings = -2000038,
    OST_Columns = -2000100,
    OST_StructuralColumns = -2001330,
    OST_StructuralFraming = -2001320,
    OST_Furniture = -2000080,
    OST_GenericModel = -2000151,
    OST_Lines = -2000051,
    OST_TextNotes = -2000300,
    OST_Dimensions = -2000260,
    OST_Rooms = -2000160,
    OST_Levels = -2000240,
    OST_Grids = -2000220,
    OST_Views = -2000279,
    OST_Sheets = -2003100,
    OST_RvtLinks = -2001352,
    OST_MechanicalEquipment = -2001140,
    OST_PipeCurves = -2008044,
    OST_DuctCurves = -2008000,
    OST_DetailComponents = -2002000,
    OST_Tags = -2000400,
}

/// <summary>
/// This enum has only these members, unlike the host's, which has many more built-in parameters. A
/// parameter name outside this list fails Enum.TryParse in ElementParameterFilter and is then
/// looked up by its name instead.
/// </summary>
public enum BuiltInParameter : long
{
    INVALID = -1,
    ALL_MODEL_INSTANCE_COMMENTS = -1010106,
    ALL_MODEL_MARK = -1001203,
    ALL_MODEL_TYPE_NAME = -1002002,
    ELEM_CATEGORY_PARAM = -1140362,
    VIEW_NAME = -1005100,
    VIEW_PHASE = -1012101,
    VIEW_PHASE_FILTER = -1012102,
    VIEW_DISCIPLINE = -1005112,
    VIEW_DETAIL_LEVEL = -1011102,
    VIEW_TEMPLATE = -1005113,
    VIS_GRAPHICS_FILTERS = -1011300,
    VIEWER_ANNOTATION_CROP_ACTIVE = -1007222,
    VIEWER_CROP_REGION = -1007203,
    VIEWER_MODEL_CLIP_BOX_ACTIVE = -1007229,
    PHASE_CREATED = -1012100,
    PHASE_DEMOLISHED = -1012103,
    WALL_STRUCTURAL_SIGNIFICANT = -1001502,
    WALL_BASE_CONSTRAINT = -1001107,
    WALL_BASE_OFFSET = -1001108,
    WALL_USER_HEIGHT_PARAM = -1001105,
    OPTION_SET_ID = -1013201,
    INSTANCE_SILL_HEIGHT_PARAM = -1001364,
    INSTANCE_HEAD_HEIGHT_PARAM = -1001363,
    INSTANCE_ELEVATION_PARAM = -1001360,
    INSTANCE_FREE_HOST_OFFSET_PARAM = -1001365,
    FAMILY_LEVEL_PARAM = -1001352,
    FAMILY_HEIGHT_PARAM = -1001401,
    LEVEL_PARAM = -1140363,
    LEVEL_ELEV = -1007109,
    ELEM_PARTITION_PARAM = -1002067,
}

public enum StorageType { None, Integer, Double, String, ElementId }

public enum ViewType
{
    Undefined = 0, FloorPlan = 1, EngineeringPlan = 115, AreaPlan = 116, CeilingPlan = 2, Elevation = 3,
    Section = 117, Detail = 118, ThreeD = 4, Schedule = 5, DraftingView = 10, DrawingSheet = 6,
    Legend = 11, Report = 8, ProjectBrowser = 7, SystemBrowser = 12, CostReport = 13, LoadsReport = 14,
    PresureLossReport = 15, ColumnSchedule = 16, PanelSchedule = 17, Walkthrough = 20, Rendering = 21,
    Internal = 214, SystemsAnalysisReport = 22,
}

public enum ViewDetailLevel { Undefined = 0, Coarse = 1, Medium = 2, Fine = 3 }

public enum ViewDiscipline { Architectural = 1, Structural = 2, Mechanical = 4, Electrical = 8, Plumbing = 16, Coordination = 4095 }

public enum TemporaryViewMode
{
    RevealHiddenElements = 1, TemporaryHideIsolate = 2, WorksharingDisplay = 3, TemporaryViewProperties = 4,
    RevealConstraints = 5, PreviewFamilyVisibility = 6,
}

public enum ElementOnPhaseStatus { None = 0, Past = 1, Existing = 2, Demolished = 3, New = 4, Temporary = 5, Future = 6 }

public enum PhaseStatusPresentation { DontShow = 0, ShowByCategory = 1, Overridden = 2 }

public enum WorksetVisibility { Visible = 0, Hidden = 1, UseGlobalSetting = 2 }

public enum PlanViewPlane { TopClipPlane = 0, CutPlane = 1, BottomClipPlane = 2, UnderlayBottom = 3, ViewDepthPlane = 4 }

public enum UndoOperation
{
    TransactionCommitted = 0, TransactionUndone = 1, TransactionRedone = 2, TransactionRolledBack = 3,
    TransactionGroupRolledBack = 4, Other = 5,
}

public enum TransactionStatus { Uninitialized = 0, Started = 1, RolledBack = 2, Committed = 3, Pending = 4, Error = 5, Proceed = 6 }

public enum FailureSeverity { None = 0, Warning = 1, Error = 2, DocumentCorruption = 3 }

public enum FailureProcessingResult { Continue = 0, ProceedWithRollBack = 1, ProceedWithCommit = 2, WaitForUserInput = 3 }

public enum ImageFileType { BMP = 0, JPEGLossless = 1, JPEGMedium = 2, JPEGSmallest = 3, PNG = 4, TARGA = 5, TIFF = 6 }

public enum ImageResolution { DPI_72 = 0, DPI_150 = 1, DPI_300 = 2, DPI_600 = 3 }

public enum ExportRange { VisibleRegionOfCurrentView = 0, CurrentView = 1, SetOfViews = 2 }

public enum ZoomFitType { FitToPage = 0, Zoom = 1 }

public enum FitDirectionType { Horizontal = 0, Vertical = 1 }

public enum CategoryType { Invalid = 0, Model = 1, Annotation = 2, Internal = 3, AnalyticalModel = 4 }
