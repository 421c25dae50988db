namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// A file that holds one model.
    /// </summary>
    public interface IModelFile<T>
    {
        string FilePath { get; }

        bool Exists();

        T Load();

        void Save(T model);
    }

    /// <summary>
    /// A file that holds one model with a header of string properties.
    /// </summary>
    public interface IModelFile2<T> where T : class
    {
        string FilePath { get; }

        bool Exists();

        ModelFile2Data<T> Load();

        /// <summary>
        /// Saves the model with a header whose SaveTime is now.
        /// </summary>
        void Save(T model);

        void Save(T model, StringProperties properties);
    }
}
