using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace Lormetra.Mcp.Tools
{
    /// <summary>
    /// Listens to the exceptions of the whole process, first-chance and unobserved task ones,
    /// and keeps those thrown through the add-in's own methods. Those methods are recognised
    /// by their assembly prefix.
    /// </summary>
    internal sealed partial class ExceptionWatch : IDisposable
    {
        /// <summary>
        /// Guards against reporting an exception that came out of this class' own machinery.
        /// </summary>
        [ThreadStatic] private static bool _inside;

        private readonly ExceptionLog _log;
        private readonly EventRing _ring;
        /// <summary>
        /// Caches each assembly's short name so a burst of first-chance exceptions does not call
        /// GetName again for every frame.
        /// </summary>
        private readonly ConcurrentDictionary<Assembly, string> _names = new ConcurrentDictionary<Assembly, string>();
        private readonly string _assemblyPrefix;
        /// <summary>
        /// Serialises Start and Stop, so the two event subscriptions are always added or removed as
        /// a pair.
        /// </summary>
        private readonly object _gate = new object();

        private bool _started;

        public ExceptionWatch(ExceptionLog log, EventRing ring, string assemblyPrefix = "Lormetra.")
        {
            _log = log ?? throw new ArgumentNullException(nameof(log));
            _ring = ring ?? throw new ArgumentNullException(nameof(ring));
            _assemblyPrefix = assemblyPrefix ?? throw new ArgumentNullException(nameof(assemblyPrefix));
        }

        /// <summary>
        /// Starts listening to the whole process. Safe to call again.
        /// </summary>
        public void Start()
        {
            lock (_gate)
            {
                // Without this check a second Start would subscribe twice and every exception
                // would be seen twice.
                if (_started)
                {
                    return;
                }

                _started = true;
                AppDomain.CurrentDomain.FirstChanceException += OnFirstChance;
                TaskScheduler.UnobservedTaskException += OnUnobserved;
            }
        }

        /// <summary>Stops listening. Safe to call again.</summary>
        public void Stop()
        {
            lock (_gate)
            {
                // Removing a handler that was never added is harmless, but the flag keeps the
                // started state and the subscriptions in step.
                if (!_started)
                {
                    return;
                }

                _started = false;
                AppDomain.CurrentDomain.FirstChanceException -= OnFirstChance;
                TaskScheduler.UnobservedTaskException -= OnUnobserved;
            }
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// The frames of the current stack, innermost first, leaving out this class and the
        /// runtime's exception-handling frames.
        /// </summary>
        /// <returns>At most eight frames; empty when the stack cannot be read.</returns>
        private IReadOnlyList<FrameInfo> CaptureTop()
        {
            // The trace is taken without file information, which keeps it cheaper on the
            // first-chance path where it may run for every throw.
            StackFrame[] frames = new StackTrace(false).GetFrames();
            List<FrameInfo> top = new List<FrameInfo>(8);
            if (frames == null)
            {
                return top;
            }

            foreach (StackFrame frame in frames)
            {
                MethodBase method = frame.GetMethod();

                // Type is null for a global method of a dynamic assembly.
                Type type = method?.DeclaringType;
                // Frames of this class and of the runtime's exception-handling types are skipped,
                // so the list starts at the code that threw.
                if (method == null || type == null || type == typeof(ExceptionWatch)
                    || (type.FullName?.StartsWith("System.Runtime.EH", StringComparison.Ordinal) ?? false))
                {
                    continue;
                }

                top.Add(new FrameInfo(
                    _names.GetOrAdd(type.Assembly, a => a.GetName().Name ?? string.Empty),
                    type.FullName ?? type.Name,
                    method.Name));

                // Deep enough to bridge a wrapper, not to read the framework's journey.
                if (top.Count == 8)
                {
                    break;
                }
            }

            return top;
        }

        /// <summary>
        /// The method of the first own frame in a stack trace string, from the prefix up to
        /// its parameter list, or null when there is none.
        /// </summary>
        private string OwnPlace(string stackTrace)
        {
            if (string.IsNullOrEmpty(stackTrace))
            {
                return null;
            }

            // Frames in a .NET stack trace string read "at Namespace.Type.Method(...)", so the
            // prefix follows "at ".
            string marker = "at " + _assemblyPrefix;
            int start = stackTrace.IndexOf(marker, StringComparison.Ordinal);
            if (start < 0)
            {
                return null;
            }

            // Skips the three characters of "at " so the result begins at the prefix itself, e.g.
            // "Lormetra.Mcp.Tools.X.Run".
            start += 3;
            // Null when no parenthesis follows, so a truncated trace yields nothing rather than a
            // partial name.
            int end = stackTrace.IndexOf('(', start);
            return end < 0 ? null : stackTrace.Substring(start, end - start);
        }
    }
}
