using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// A model file in JSON (UTF-8), the format of the tablet program. Without a model flag the
    /// file is the model itself; with one, the file is {"ModelFlag": flag, "Model": model} and a
    /// file of another flag is refused. Save creates the folder.
    /// </summary>
    public class GenericModelFile3<T> : IModelFile<T> where T : class
    {
        private readonly string _modelFlag;

        public GenericModelFile3(string filePath, string modelFlag)
        {
            this.FilePath = filePath;
            this._modelFlag = modelFlag;
        }

        public string FilePath { get; private set; }

        public bool Exists()
        {
            return File.Exists(FilePath);
        }

        public virtual T Load()
        {
            var token = JToken.Parse(File.ReadAllText(FilePath, Encoding.UTF8));
            if (!string.IsNullOrEmpty(_modelFlag))
            {
                var flag = token.Type == JTokenType.Object ? (string)token["ModelFlag"] : null;
                if (flag != _modelFlag)
                {
                    throw new InvalidDataException(string.Format("The file holds a model of '{0}', not '{1}'.", flag, _modelFlag));
                }
                token = token["Model"];
            }
            return token == null ? null : token.ToObject<T>();
        }

        public virtual void Save(T model)
        {
            var dir = Path.GetDirectoryName(Path.GetFullPath(FilePath));
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            JToken token = model == null ? JValue.CreateNull() : JToken.FromObject(model);
            if (!string.IsNullOrEmpty(_modelFlag))
            {
                token = new JObject(new JProperty("ModelFlag", _modelFlag), new JProperty("Model", token));
            }
            File.WriteAllText(FilePath, token.ToString(Formatting.Indented), new UTF8Encoding(false));
        }
    }
}
