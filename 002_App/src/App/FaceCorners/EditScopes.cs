using System;
using Autodesk.Revit.DB;

namespace App.FaceCorners
{
    /// <summary>
    /// Marks the add-in's own parameter writes, so the parameter-sync handling can tell them from a
    /// user's edit; scopes nest per thread.
    /// </summary>
    public static class ScopeGuard
    {
        [ThreadStatic] private static int _depth;

        public static IDisposable Capture()
        {
            _depth++;
            return new Scope(() => _depth--);
        }

        internal sealed class Scope(Action close) : IDisposable
        {
            private Action? _close = close;

            public void Dispose()
            {
                _close?.Invoke();
                _close = null;
            }
        }
    }

    /// <summary>
    /// Marks a model change the add-in makes itself (rendering, an agent's change), nested per thread.
    /// </summary>
    public static class ModelTransactionScope
    {
        [ThreadStatic] private static int _depth;

        public static IDisposable Begin()
        {
            _depth++;
            return new ScopeGuard.Scope(() => _depth--);
        }
    }

    /// <summary>
    /// Regenerates the model after the add-in changed it.
    /// </summary>
    public static class DocumentRegenerator
    {
        public static void Regenerate(Document document) => document.Regenerate();

        /// <summary>
        /// Forgets the schedule cell bindings recorded for the document by the parameter-sync
        /// handling; that handling is not part of this repository, so nothing is recorded here.
        /// </summary>
        public static void ClearRepetitionCellBindings(Document document)
        {
        }

        /// <summary>
        /// Forgets the length stamps recorded for the document by the parameter-sync handling; that
        /// handling is not part of this repository, so nothing is recorded here.
        /// </summary>
        public static void ClearAdjustableLengthStamps(Document document)
        {
        }
    }
}
