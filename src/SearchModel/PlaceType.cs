namespace MiviFen.SearchModel
{
    /// <summary>
    /// The Place Autocomplete "types" filter; All sends no filter.
    /// </summary>
    public enum PlaceType
    {
        All
    }
}
