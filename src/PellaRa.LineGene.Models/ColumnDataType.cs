namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// The kind of value a column holds. Enum columns take their values from a pick list.
    /// </summary>
    public enum ColumnDataType
    {
        Text = 0,
        Number = 1,
        DateTime = 2,
        Enum = 3,
    }
}
