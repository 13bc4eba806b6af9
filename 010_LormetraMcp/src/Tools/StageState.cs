/*
 * Turns the raw 'revit_stage' arguments into a validated StagePlan, and builds the before/after
 * answer with its one-line summary. StageArguments.Parse checks each argument on its own and
 * throws McpInvalidParamsException at the first bad one, so an accepted request is always complete
 * and consistent. After Revit acts on the plan, StageReport.RecordPalette collects change phrases
 * and the palettes-scheduled flag, and FormatSummary joins them with any warnings. StageState and
 * StageWindowState give the JSON shape of what Revit reports, with palette visibility written as
 * the same 'show'/'hide' words the request uses.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Serialization;
/**
 * StageState.cs does the pure part of 'revit_stage': it reads the assistant's
 * request - which pieces of Revit to change, and to what size and position - and
 * shapes the answer about what changed.
 *
 * JsonPropertyName rather than a C# name, to keep the published lower-camel
 * spelling on the wire.
 */
namespace Lormetra.Mcp.Tools
{
    // -------------------------------------------------------------------
    // The request
    // -------------------------------------------------------------------

    /// <summary>
    /// Which palettes and tabs to act on; null leaves each one alone.
    /// </summary>
    internal readonly record struct StagePlan(
        WindowChange Window,
        int? Width, int? Height, int? X, int? Y,
        bool? ProjectBrowser, bool? Properties, string RibbonTab)
    {
        /// <summary>
        /// Width, Height, X and Y are left out because ParseWindow only sets them with
        /// WindowChange.Resize, so Window == None already implies they are null.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return Window == WindowChange.None
                    && ProjectBrowser == null
                    && Properties == null
                    && RibbonTab == null;
            }
        }
    }

    /// <summary>
    /// Reads and validates the arguments of 'revit_stage'.
    /// </summary>
    internal sealed class StageArguments
    {
        /// <summary>
        /// All bounds are inclusive: a width of 640 or 7680 passes, 639 or 7681 is rejected.
        /// </summary>
        public const int MinWidth = 640;
        public const int MaxWidth = 7680;
        public const int MinHeight = 360;
        public const int MaxHeight = 4320;
        /// <summary>
        /// X and Y share one symmetric bound, so each must lie in -32000..32000.
        /// </summary>
        public const int MaxPosition = 32000;

        [JsonPropertyName("window")]
        public StageWindowArguments Window
        {
            get; set;
        }

        [JsonPropertyName("projectBrowser")]
        public string ProjectBrowser
        {
            get; set;
        }

        [JsonPropertyName("properties")]
        public string Properties
        {
            get; set;
        }

        [JsonPropertyName("ribbonTab")]
        public string RibbonTab
        {
            get; set;
        }

        /// <summary>
        /// The arguments are evaluated left to right, so a bad 'window' is reported before a bad
        /// palette or tab, and only the first error reaches the caller.
        /// </summary>
        public StagePlan Parse()
        {
            (WindowChange window, int? width, int? height, int? x, int? y) =
                ParseWindow(Window);
            return new StagePlan(
                window, width, height, x, y,
                ParsePalette("projectBrowser", ProjectBrowser),
                ParsePalette("properties", Properties),
                ParseTab(RibbonTab));
        }

        /// <summary>
        /// The result is either a maximize/restore action with no geometry, or a Resize carrying
        /// width and height plus an optional x/y pair.
        /// </summary>
        private static (WindowChange, int?, int?, int?, int?) ParseWindow(
            StageWindowArguments window)
        {
            if (window == null)
            {
                return (WindowChange.None, null, null, null, null);
            }

            // An action excludes geometry, so a request never asks Revit to maximize and resize at
            // once.
            if (window.Action != null)
            {
                if (window.Width.HasValue
                    || window.Height.HasValue
                    || window.X.HasValue
                    || window.Y.HasValue)
                {
                    throw new Protocol.McpInvalidParamsException(
                        "Argument 'window': 'action' cannot be combined with "
                        + "width, height, x or y.");
                }
                // Trimmed and compared without case, so " Maximize " is accepted.
                string action = window.Action.Trim();
                if (string.Equals(
                        action, "maximize", StringComparison.OrdinalIgnoreCase))
                {
                    return (WindowChange.Maximize, null, null, null, null);
                }
                if (string.Equals(
                        action, "restore", StringComparison.OrdinalIgnoreCase))
                {
                    return (WindowChange.Restore, null, null, null, null);
                }
                throw new Protocol.McpInvalidParamsException(
                    "Argument 'window': 'action' must be 'maximize' or "
                    + "'restore'.");
            }

            // A 'window' object with neither an action nor any geometry is rejected rather than
            // read as "leave the window alone"; omitting 'window' does that.
            if (!window.Width.HasValue && !window.Height.HasValue
                && !window.X.HasValue && !window.Y.HasValue)
            {
                throw new Protocol.McpInvalidParamsException(
                    "Argument 'window' needs an 'action' (maximize or restore) "
                    + "or a 'width' and 'height'.");
            }
            // This also catches a position given alone: x=10, y=20 with no size fails here,
            // because moving without sizing is not supported.
            if (!window.Width.HasValue || !window.Height.HasValue)
            {
                throw new Protocol.McpInvalidParamsException(
                    "Argument 'window': 'width' and 'height' must be given "
                    + "together.");
            }
            // The position stays optional: width and height without x and y yield a Resize with
            // null X and Y.
            if (window.X.HasValue != window.Y.HasValue)
            {
                throw new Protocol.McpInvalidParamsException(
                    "Argument 'window': 'x' and 'y' must be given together.");
            }
            if (window.Width.HasValue
                && (window.Width < MinWidth || window.Width > MaxWidth))
            {
                throw new Protocol.McpInvalidParamsException(
                    "Argument 'window': 'width' must be between "
                    + MinWidth.ToString(CultureInfo.InvariantCulture)
                    + " and "
                    + MaxWidth.ToString(CultureInfo.InvariantCulture)
                    + " pixels.");
            }
            if (window.Height.HasValue
                && (window.Height < MinHeight || window.Height > MaxHeight))
            {
                throw new Protocol.McpInvalidParamsException(
                    "Argument 'window': 'height' must be between "
                    + MinHeight.ToString(CultureInfo.InvariantCulture)
                    + " and "
                    + MaxHeight.ToString(CultureInfo.InvariantCulture)
                    + " pixels.");
            }
            // Either coordinate out of range fails the pair, e.g. x=40000 with y=0 is rejected.
            if ((window.X.HasValue
                 && (window.X < -MaxPosition || window.X > MaxPosition))
                || (window.Y.HasValue
                    && (window.Y < -MaxPosition || window.Y > MaxPosition)))
            {
                throw new Protocol.McpInvalidParamsException(
                    "Argument 'window': the position must be between "
                    + (-MaxPosition).ToString(CultureInfo.InvariantCulture)
                    + " and "
                    + MaxPosition.ToString(CultureInfo.InvariantCulture)
                    + " pixels.");
            }
            return (WindowChange.Resize, window.Width, window.Height, window.X,
                window.Y);
        }

        /// <summary>
        /// Null means "leave this palette alone"; the argument name is only used to make the error
        /// message point at the right key.
        /// </summary>
        private static bool? ParsePalette(string argument, string value)
        {
            if (value == null)
            {
                return null;
            }
            string requested = value.Trim();
            if (string.Equals(
                    requested, "show", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (string.Equals(
                    requested, "hide", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            throw new Protocol.McpInvalidParamsException(
                "Argument '" + argument + "' must be 'show' or 'hide'.");
        }

        /// <summary>
        /// The tab name is returned trimmed but is not checked against Revit's tabs here; only a
        /// blank or whitespace-only value is rejected.
        /// </summary>
        private static string ParseTab(string value)
        {
            if (value == null)
            {
                return null;
            }
            string requested = value.Trim();
            if (requested.Length == 0)
            {
                throw new Protocol.McpInvalidParamsException(
                    "Argument 'ribbonTab' must be the name of a ribbon tab.");
            }
            return requested;
        }
    }

    // -------------------------------------------------------------------
    // The answer
    // -------------------------------------------------------------------

    /// <summary>
    /// The pixel geometry of the main window.
    /// </summary>
    internal sealed class StageWindowState
    {
        public StageWindowState(int x, int y, int width, int height,
            string state)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
            State = state;
        }

        /// <summary>
        /// Screen pixels, left edge of the window.
        /// </summary>
        [JsonPropertyName("x")]
        public int X
        {
            get;
        }

        [JsonPropertyName("y")]
        public int Y
        {
            get;
        }

        [JsonPropertyName("width")]
        public int Width
        {
            get;
        }

        [JsonPropertyName("height")]
        public int Height
        {
            get;
        }

        /// <summary>
        /// 'normal' or 'maximized'.
        /// </summary>
        [JsonPropertyName("state")]
        public string State
        {
            get;
        }
    }

    /// <summary>
    /// The state of the Revit pieces the agent can change.
    /// </summary>
    internal sealed class StageState
    {
        /// <summary>
        /// Palette visibility is stored as 'show'/'hide' text, so the before and after states read
        /// in the same words as the request; null means the state was not reported.
        /// </summary>
        public StageState(StageWindowState window, bool? projectBrowser,
            bool? properties, string ribbonTab)
        {
            Window = window;
            ProjectBrowser = projectBrowser == null
                ? null
                : Word(projectBrowser.Value);
            Properties = properties == null ? null : Word(properties.Value);
            RibbonTab = ribbonTab;
        }

        [JsonPropertyName("window")]
        public StageWindowState Window
        {
            get;
        }

        [JsonPropertyName("projectBrowser")]
        public string ProjectBrowser
        {
            get;
        }

        [JsonPropertyName("properties")]
        public string Properties
        {
            get;
        }

        [JsonPropertyName("ribbonTab")]
        public string RibbonTab
        {
            get;
        }

        private static string Word(bool shown)
        {
            return shown ? "show" : "hide";
        }
    }

    /// <summary>
    /// The answer to 'revit_stage': what the pieces were, what was asked of
    /// them, and anything that did not apply.
    /// </summary>
    internal sealed class StageResult
    {
        public StageResult(StageState before, StageState after,
            IReadOnlyList<string> warnings)
        {
            Before = before;
            After = after;
            // An empty warning list is stored as null, so an answer without warnings carries no
            // empty array.
            Warnings = warnings.Count > 0 ? warnings : null;
        }

        [JsonPropertyName("before")]
        public StageState Before
        {
            get;
        }

        [JsonPropertyName("after")]
        public StageState After
        {
            get;
        }

        [JsonPropertyName("warnings")]
        public IReadOnlyList<string> Warnings
        {
            get; 
        }
    }

    // -------------------------------------------------------------------
    // Shaping the answer
    // -------------------------------------------------------------------

    /// <summary>
    /// The pure shaping of the 'revit_stage' answer.
    /// </summary>
    internal static class StageReport
    {
        /// <summary>
        /// Records what one palette request came to. Returns the show click to
        /// remember, or null.
        /// </summary>
        public static bool? RecordPalette(string paletteName, bool wantedShow,
            PaletteSetOutcome outcome, ICollection<string> changes,
            ref bool palettesScheduled)
        {
            // The word goes into a change phrase such as "Project Browser already hidden" or
            // "Project Browser hidden".
            string word = wantedShow ? "shown" : "hidden";
            // An outcome other than AlreadySet or Scheduled adds no phrase and returns null; any
            // reason for it is left for the caller to report, since nothing here records it.
            switch (outcome)
            {
                case PaletteSetOutcome.AlreadySet:
                {
                    changes.Add(paletteName + " already " + word);
                    break;
                }
                case PaletteSetOutcome.Scheduled:
                {
                    changes.Add(paletteName + " " + word);
                    // The flag is only ever set, never cleared, so the caller starts it at false
                    // and passes the same variable for both palettes; one scheduled palette is
                    // enough to turn it on.
                    palettesScheduled = true;
                    // Only a scheduled change returns the wanted state, because an already-set
                    // palette needs no click.
                    return wantedShow;
                }
            }
            return null;
        }

        /// <summary>
        /// The summary ends up as "Stage set: &lt;changes&gt;. &lt;warnings&gt; &lt;deferred
        /// note&gt;", e.g. changes ["Project Browser shown"], warning "W." and a scheduled palette
        /// give "Stage set: Project Browser shown. W. The palettes change a moment after…".
        /// </summary>
        public static string FormatSummary(bool isEmptyPlan,
            IReadOnlyList<string> changes, IReadOnlyList<string> warnings,
            bool palettesScheduled)
        {
            // A plan that asks for nothing is only a read, so changes and warnings are not
            // consulted.
            if (isEmptyPlan)
            {
                return "Stage state read; nothing was changed.";
            }
            string tail = warnings.Count > 0
                ? " " + string.Join(" ", warnings)
                : string.Empty;
            // When every requested part failed, the warnings still follow, so the caller learns
            // why nothing changed.
            if (changes.Count == 0)
            {
                return "Stage was not changed." + tail;
            }
            // Scheduled palette changes take effect after this answer, so the 'after' state may
            // not show them yet; this note tells the caller to check on the next call.
            string deferred = palettesScheduled
                ? " The palettes change a moment after this answer: the next "
                  + "call shows the state that Revit reached."
                : string.Empty;
            return "Stage set: " + string.Join(", ", changes) + "." + tail
                + deferred;
        }
    }
}
