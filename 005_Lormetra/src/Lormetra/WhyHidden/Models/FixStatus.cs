namespace Lormetra.WhyHidden.Models;

/// <summary>
/// Outcome of a fix attempt; the values besides Applied name why it did not apply.
/// </summary>
public enum FixStatus
{
    Applied,
    Failed,
    ViewNotFound,
    ElementNotFound,
    DocumentReadOnly,
    TransactionAlreadyOpen,
}
