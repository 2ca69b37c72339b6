namespace MiviFen.SearchModel
{
    /// <summary>
    /// The Place Autocomplete "components" filter, e.g. "country:in".
    /// </summary>
    public class Components
    {
        readonly string value;

        public Components(string components)
        {
            value = components;
        }

        public override string ToString()
        {
            return value;
        }
    }
}
