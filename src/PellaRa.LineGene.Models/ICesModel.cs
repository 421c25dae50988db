namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// A model that can copy itself deeply and compare itself with another of its kind.
    /// </summary>
    public interface ICesModel<T>
    {
        T DeepClone();

        bool AreEqual(T other);
    }
}
