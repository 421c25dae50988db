namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// A model read from a model file, with the properties of its header.
    /// </summary>
    public class ModelFile2Data<T> where T : class
    {
        public ModelFile2Data(T model, StringProperties properties)
        {
            this.Model = model;
            this.Properties = properties ?? new StringProperties();
        }

        public T Model { get; private set; }

        public StringProperties Properties { get; private set; }
    }
}
