using System;
using System.IO;
using System.Linq;
using System.Text;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// Creates model files and tells which model a file holds. The model flag of a type is its
    /// full name.
    /// </summary>
    public static class ModelFileHelper
    {
        public static string GetModelFlag(Type modelType)
        {
            return modelType.FullName;
        }

        public static IModelFile<T> CreateModelFile<T>(string filePath) where T : class
        {
            return new GenericModelFile<T>(filePath, GetModelFlag(typeof(T)));
        }

        public static IModelFile2<T> CreateModelFile2<T>(string filePath) where T : class
        {
            return new GenericModelFile2<T>(filePath, GetModelFlag(typeof(T)));
        }

        /// <summary>
        /// Reads the model flag at the start of the stream and returns the model type it names,
        /// or null when no loaded type has that name. The stream is put back where it was, so the
        /// loader can read it from the start.
        /// </summary>
        public static Type DetectModelType(Stream stream)
        {
            var position = stream.Position;
            try
            {
                var reader = new BinaryReader(stream, Encoding.UTF8);
                var flag = ModelSerializer<object>.ReadFlag(reader);
                return AppDomain.CurrentDomain.GetAssemblies()
                    .Select(assembly => assembly.GetType(flag, false))
                    .FirstOrDefault(type => type != null);
            }
            finally
            {
                stream.Position = position;
            }
        }
    }
}
