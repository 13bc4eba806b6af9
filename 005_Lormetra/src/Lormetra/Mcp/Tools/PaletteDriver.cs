using System;
using System.Collections.Generic;
using System.Linq;

namespace Lormetra.Mcp.Tools
{
    /// <summary>What the next pass of <see cref="PaletteDriver"/> asks its owner to do, and for which palette.</summary>
    internal readonly record struct PaletteStep(PaletteStepKind Kind, StagePalette Palette);

    /// <summary>
    /// Drives palettes toward a wanted shown or hidden state. Each pass reads whether a palette already matches,
    /// posts a change when it does not, and waits up to <see cref="WaitForChange"/> for it before posting again,
    /// at most <see cref="MaxPosts"/> times per palette; the whole request is dropped after
    /// <see cref="GiveUpAfter"/>.
    /// </summary>
    internal sealed class PaletteDriver
    {
        /// <summary>How long a posted change gets to show before it may be posted again.</summary>
        public static readonly TimeSpan WaitForChange = TimeSpan.FromSeconds(3);

        /// <summary>How long a request may take in all before it is dropped.</summary>
        public static readonly TimeSpan GiveUpAfter = TimeSpan.FromSeconds(15);

        /// <summary>How often a change may be posted for one palette within one request.</summary>
        public const int MaxPosts = 2;

        private readonly Dictionary<StagePalette, bool> _wanted = new Dictionary<StagePalette, bool>();
        private readonly Dictionary<StagePalette, int> _posts = new Dictionary<StagePalette, int>();
        private StagePalette? _inFlight;
        private DateTime _sentAt, _startedAt;

        /// <summary>True while some <see cref="Want"/> is unfinished.</summary>
        public bool IsBusy => _wanted.Count > 0;

        /// <summary>
        /// Starts a request for a palette to be shown or hidden, or adds it to the running one.
        /// </summary>
        public void Want(StagePalette palette, bool show, DateTime now)
        {
            // A request that arrives while another is running keeps the original start time, so
            // GiveUpAfter covers the combined request.
            if (!IsBusy)
            {
                _startedAt = now;
                _inFlight = null;
            }

            _wanted[palette] = show;
            // Asking again for a palette resets its post count, even mid-request.
            _posts[palette] = 0;
        }

        /// <summary>
        /// Notes that the host refused the post, so <see cref="Next"/> can try again
        /// instead of waiting out <see cref="WaitForChange"/> for a change that is not coming.
        /// </summary>
        public void PostRefused(StagePalette palette)
        {
            if (_inFlight is { } inFlight && inFlight == palette)
            {
                _inFlight = null;
                // The refused post does not count toward MaxPosts; Math.Max keeps the count from
                // going below zero.
                _posts[palette] = Math.Max(0, _posts[palette] - 1);
            }
        }

        /// <summary>Advances the request and says what the owner should do next with the panel.</summary>
        /// <param name="read">Whether the given palette is shown; null when it cannot be read right now.</param>
        public PaletteStep Next(DateTime now, Func<StagePalette, bool?> read)
        {
            if (!IsBusy)
                return new PaletteStep(PaletteStepKind.Done, default);

            // Once 15 s have passed everything is dropped, including palettes not yet tried.
            if (now - _startedAt > GiveUpAfter)
            {
                _wanted.Clear();
                _inFlight = null;
                return new PaletteStep(PaletteStepKind.Done, default);
            }

            if (_inFlight is { } inFlight)
            {
                var current = read(inFlight);

                // A palette that cannot be read is treated as finished rather than retried.
                if (current is null || current == _wanted[inFlight])
                    Finish(inFlight);
                else
                {
                    // Within the 3 s after a post, the driver waits instead of posting again.
                    if (now - _sentAt < WaitForChange)
                        return new PaletteStep(PaletteStepKind.Wait, inFlight);

                    _inFlight = null;

                    // After two posts that did not take effect, the palette is given up; otherwise
                    // the loop below may post it again.
                    if (_posts[inFlight] >= MaxPosts) Finish(inFlight);
                }
            }

            // Deterministic when there are several: palettes are taken in their enum order.
            foreach (var palette in _wanted.Keys.OrderBy(p => p).ToList())
            {
                // Reads again after a post, so a palette that changed since then finishes here
                // without a new post.
                var current = read(palette);

                if (current is null || current == _wanted[palette])
                {
                    Finish(palette);
                    continue;
                }

                _inFlight = palette;
                _sentAt = now;
                _posts[palette]++;
                // Only one post per pass, so at most one palette is ever in flight.
                return new PaletteStep(PaletteStepKind.Post, palette);
            }

            // Wait here means palettes remain but none was posted in this pass.
            return new PaletteStep(IsBusy ? PaletteStepKind.Wait : PaletteStepKind.Done, default);
        }

        private void Finish(StagePalette palette)
        {
            _wanted.Remove(palette);
            _posts.Remove(palette);
            if (_inFlight is { } inFlight && inFlight == palette) _inFlight = null;
        }
    }
}
