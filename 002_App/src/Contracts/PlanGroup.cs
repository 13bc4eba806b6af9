namespace Contracts
{
    /// <summary>
    /// A plan column given by its name, title and index.
    /// </summary>
    public sealed record PlanGroup(string ColumnName, string ColumnTitle, int ColumnIndex)
    {
    }
}
