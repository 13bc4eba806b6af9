using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Core.AgentApi;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Infrastructure;
using Lormetra.Segments.Storage;
using Autodesk.Revit.DB;
using Resources;

namespace App.FaceCorners
{
    /// <summary>
    /// Raised when a Revit transaction reports a status other than Committed.
    /// The transaction name and the reported status are included in the message.
    /// </summary>
    internal sealed class TransactionCommitException : System.InvalidOperationException
    {
        /// <summary>
        /// Builds the message from the transaction name and the reported status.
        /// </summary>
        /// <param name="transactionName">Name of the transaction which failed to commit.</param>
        /// <param name="status">Unexpected status reported by the transaction.</param>
        public TransactionCommitException(string transactionName, TransactionStatus status)
            : base(string.Format(StringTable.CachedText239(), transactionName, status) + StringTable.CachedText240())
        {
        }
    }

    /// <summary>
    /// Centralises commit handling so callers choose whether a failed commit is fatal or ignored.
    /// </summary>
    internal static class TransactionCommitter
    {
        /// <summary>
        /// Commits <paramref name="transaction"/> and, when <paramref name="throwIfNotCommitted"/> is true,
        /// throws <see cref="TransactionCommitException"/>
        /// if Revit reports any status other than <see cref="global::Autodesk.Revit.DB.TransactionStatus.Committed"/>.
        /// </summary>
        /// <param name="transaction">Open transaction to commit. Disposal is owned by the caller's using block.</param>
        /// <param name="throwIfNotCommitted">When true, throws on non-Committed statuses; when false, swallows the status.</param>
        /// <exception cref="TransactionCommitException">Thrown when the transaction reports any status other than <see cref="global::Autodesk.Revit.DB.TransactionStatus.Committed"/>.</exception>
        public static void CommitTransaction(Transaction transaction, bool throwIfNotCommitted)
        {
            // The name is read before committing so the exception message can still carry it after
            // the transaction has ended.
            string transactionName = transaction.GetName();
            TransactionStatus status = transaction.Commit();
            // With the flag false, a rolled-back or pending status passes silently and the caller
            // cannot tell the edit did not persist.
            if (throwIfNotCommitted && status != TransactionStatus.Committed)
            {
                throw new TransactionCommitException(transactionName, status);
            }
        }
    }
}
