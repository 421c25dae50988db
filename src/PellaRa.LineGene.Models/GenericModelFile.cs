/*
 * Loads and saves a model through ModelSerializer<T>, which stores the model together with an
 * optional StringProperties header. The base class drops the header on Load and writes none on
 * Save. GenericModelFile2 returns the header alongside the model, and its Save stamps a SaveTime.
 */
using System;
using System.IO;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// A model file on disk in the format of ModelSerializer. Save creates the folder.
    /// </summary>
    public class GenericModelFile<T> : IModelFile<T> where T : class
    {
        protected readonly ModelSerializer<T> serializer;

        public GenericModelFile(string filePath, string modelFlag)
        {
            this.FilePath = filePath;
            this.serializer = new ModelSerializer<T>(modelFlag);
        }

        public string FilePath { get; private set; }

        public bool Exists()
        {
            return File.Exists(FilePath);
        }

        public virtual T Load()
        {
            StringProperties properties;
            return LoadWithProperties(out properties);
        }

        public virtual void Save(T model)
        {
            Save(model, null);
        }

        protected T LoadWithProperties(out StringProperties properties)
        {
            using (var stream = File.OpenRead(FilePath))
            {
                return serializer.Load(stream, out properties);
            }
        }

        protected void Save(T model, StringProperties properties)
        {
            // GetFullPath matters for a bare file name: without it GetDirectoryName would return
            // an empty string, and CreateDirectory would throw.
            var dir = Path.GetDirectoryName(Path.GetFullPath(FilePath));
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            // File.Create truncates an existing file before the serializer writes to it.
            using (var stream = File.Create(FilePath))
            {
                serializer.Save(stream, model, properties);
            }
        }
    }

    /// <summary>
    /// A model file with a header of string properties.
    /// </summary>
    public class GenericModelFile2<T> : GenericModelFile<T>, IModelFile2<T> where T : class
    {
        public GenericModelFile2(string filePath, string modelFlag)
            : base(filePath, modelFlag)
        {
        }

        /// <summary>
        /// This hides the base Load, so a call through a GenericModelFile&lt;T&gt; reference still
        /// runs the base version, which drops the header.
        /// </summary>
        public new ModelFile2Data<T> Load()
        {
            StringProperties properties;
            var model = LoadWithProperties(out properties);
            return new ModelFile2Data<T>(model, properties);
        }

        public override void Save(T model)
        {
            var properties = new StringProperties();
            // SaveTime is the local time in 24-hour "yyyy-MM-dd HH:mm:ss" form.
            properties.Set("SaveTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            Save(model, properties);
        }

        /// <summary>
        /// Makes the protected two-argument Save public, so callers can supply their own header.
        /// </summary>
        public new void Save(T model, StringProperties properties)
        {
            base.Save(model, properties);
        }
    }
}
