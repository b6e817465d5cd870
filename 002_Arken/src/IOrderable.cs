/// <summary>
/// A file panel whose listing FilePanelOrdering can sort: by an order name, ascending or descending.
/// </summary>
public interface IOrderable
{
    event VoidEvent OnOrderChanged;
    string SortType { get; }
    void SetOrderBy(string order, bool ascending);
}
