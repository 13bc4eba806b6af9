namespace Lormetra.Mcp.Tools;

/// <summary>
/// What the poll does next: post a toggle of a palette, keep watching what was last posted, or stop.
/// </summary>
internal readonly record struct PaletteStep(PaletteStepKind Kind, StagePalette Palette);

/// <summary>
/// Drives palettes towards the shown or hidden state each of them should have, across the poll's ticks.
///
/// Every palette that is not yet as wanted gets a toggle posted, and the posting is verified: the poll reads
/// back whether the palette shows before it posts again, so posting twice is the worst a dropped first attempt
/// can cause.
/// </summary>
/// <remarks>
/// This is a state machine over palettes, with no window handle and no Win32 call, so a test drives it tick by
/// tick with its own clock and its own answers, and sees what each tick would post.
/// </remarks>
internal sealed class PaletteDriver
{
    /// <summary>How long to wait for a posted toggle to show up before posting it again.</summary>
    public static readonly TimeSpan WaitForChange = TimeSpan.FromSeconds(3);

    /// <summary>How long the driver keeps trying before it gives up, rather than waiting for ever.</summary>
    public static readonly TimeSpan GiveUpAfter = TimeSpan.FromSeconds(15);

    /// <summary>
    /// Posts at most this many toggles per palette for one drive; a palette that still does not show what is
    /// wanted after that is given up.
    /// </summary>
    public const int MaxPosts = 2;

    /// <summary>
    /// A palette leaves this map only through Finish or give-up; IsBusy is just whether the map is
    /// non-empty.
    /// </summary>
    private readonly Dictionary<StagePalette, bool> _wanted = new Dictionary<StagePalette, bool>();
    private readonly Dictionary<StagePalette, int> _posts = new Dictionary<StagePalette, int>();
    private StagePalette? _inFlight;
    private DateTime _sentAt;
    private DateTime _startedAt;

    /// <summary>True while at least one palette still has an unverified state.</summary>
    public bool IsBusy => _wanted.Count > 0;

    /// <summary>
    /// Makes a palette want shown or hidden and resets its toggle budget; the give-up clock starts when the
    /// driver was idle.
    /// </summary>
    public void Want(StagePalette palette, bool show, DateTime now)
    {
        // Calling Want while busy adds the palette under the running give-up clock rather than
        // restarting it.
        if (!IsBusy)
        {
            _startedAt = now;
            _inFlight = null;
        }

        _wanted[palette] = show;
        // A repeated Want resets the toggle budget of that palette, even one in flight.
        _posts[palette] = 0;
    }

    /// <summary>
    /// Tells the driver that a posted toggle never reached the palette, so it neither waits for it nor counts
    /// it against <see cref="MaxPosts" />.
    /// </summary>
    public void PostRefused(StagePalette palette)
    {
        if (_inFlight == palette)
        {
            _inFlight = null;
            // The count is floored at zero so a refusal without a matching post cannot make it
            // negative.
            _posts[palette] = Math.Max(0, _posts[palette] - 1);
        }
    }

    /// <summary>
    /// Decides the next step at tick <paramref name="now" />, given what the palettes show right now.
    /// </summary>
    /// <remarks>
    /// While a posted toggle is in flight the driver waits up to <see cref="WaitForChange" /> for it to show.
    /// A palette that reads as wanted, or that <paramref name="read" /> cannot tell, is finished; otherwise the
    /// next palette that is not yet as wanted gets a toggle posted.
    /// </remarks>
    public PaletteStep Next(DateTime now, Func<StagePalette, bool?> read)
    {
        if (!IsBusy)
        {
            // With nothing wanted, the palette in a Done step carries no meaning.
            return new PaletteStep(PaletteStepKind.Done, StagePalette.ProjectBrowser);
        }

        // Give-up drops every wanted palette at once, whether it was verified or not.
        if (now - _startedAt > GiveUpAfter)
        {
            _wanted.Clear();
            _inFlight = null;
            return new PaletteStep(PaletteStepKind.Done, StagePalette.ProjectBrowser);
        }

        if (_inFlight is { } flying)
        {
            bool? shown = read(flying);
            // A palette that cannot be read counts as finished, so an unreadable palette never
            // blocks the driver.
            if (shown is null || shown == _wanted[flying])
            {
                Finish(flying);
            }
            else if (now - _sentAt < WaitForChange)
            {
                return new PaletteStep(PaletteStepKind.Wait, flying);
            }
            else if (_posts[flying] >= MaxPosts)
            {
                // The budget is spent and the palette still does not show what is wanted: it is
                // given up without another post.
                Finish(flying);
            }
            else
            {
                // The wait ran out with budget left, so the in-flight slot is cleared and the loop
                // below can post the same palette again.
                _inFlight = null;
            }
        }

        // Iterating a sorted copy gives a fixed order and allows Finish to remove keys inside the
        // loop.
        foreach (var palette in _wanted.Keys.OrderBy(p => p).ToList())
        {
            bool? showing = read(palette);
            if (showing is null || showing == _wanted[palette])
            {
                Finish(palette);
                continue;
            }

            // Only one toggle is ever in flight; the driver returns straight after posting it.
            _inFlight = palette;
            _sentAt = now;
            _posts[palette]++;
            return new PaletteStep(PaletteStepKind.Post, palette);
        }

        // This is only reached after every palette was finished, so it is effectively Done.
        return new PaletteStep(IsBusy ? PaletteStepKind.Wait : PaletteStepKind.Done, StagePalette.ProjectBrowser);
    }

    private void Finish(StagePalette palette)
    {
        _wanted.Remove(palette);
        _posts.Remove(palette);
        if (_inFlight == palette)
        {
            _inFlight = null;
        }
    }
}

/// <summary>What a <see cref="PaletteStep" /> asks the caller to apply.</summary>
internal enum PaletteStepKind
{
    /// <summary>Post one toggle of the palette.</summary>
    Post = 2,

    /// <summary>Leave it be; something is already open or being changed.</summary>
    Wait = 1,

    /// <summary>Every palette the driver wanted is in the state it wanted.</summary>
    Done = 0,
}

/// <summary>
/// How a Revit palette's window title decides which palette a toggle row means.
/// </summary>
internal static class PaletteTitle
{
    /// <summary>
    /// Whether a row labelled <paramref name="label" /> is the palette a window titled <paramref name="title" />
    /// belongs to.
    /// </summary>
    /// <remarks>
    /// The title matches when it equals the label, or, when the title continues, when it starts with the label
    /// followed by <c> - </c>.
    /// </remarks>
    public static bool Matches(string label, string title, bool titleContinues)
    {
        string want = Normalize(label);
        string have = Normalize(title);
        // An empty or blank label or title never matches, not even another blank.
        if (want.Length == 0 || have.Length == 0)
        {
            return false;
        }

        if (string.Equals(want, have, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        // For example, label "Properties" matches the title "Properties - Wall" only when
        // titleContinues is set.
        return titleContinues && have.StartsWith(want + " - ", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Single spaces, no outer ones: what makes titles comparable; the comparison itself ignores case.</summary>
    public static string Normalize(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return string.Empty;
        }

        // A null separator splits on every whitespace character, so tabs and runs of spaces
        // collapse into single spaces.
        return string.Join(" ", text!.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));
    }
}
