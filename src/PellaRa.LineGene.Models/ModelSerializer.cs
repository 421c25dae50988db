/*
 * Saves and loads one model type per instance, keyed by the flag passed in. Save writes the flag
 * and the header through a BinaryWriter, then lets BinaryFormatter append the model to the same
 * stream; Load reads the same fields in the same order, checks the flag before anything else, and
 * deserializes the rest, so the two methods must change together. ReadFlag is also used on its own
 * to identify a stream before loading it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// Reads and writes the model file format: the model flag (a length-prefixed UTF-8 string),
    /// the header properties (a count, then name and value pairs, null kept), then the model
    /// itself in the binary serialization of its ISerializable members.
    /// A stream whose flag is not this serializer's flag is refused.
    /// </summary>
    public class ModelSerializer<T>
    {
        private readonly string _modelFlag;

        public ModelSerializer(string modelFlag)
        {
            this._modelFlag = modelFlag;
        }

        public void Save(Stream stream, T model, StringProperties properties)
        {
            var writer = new BinaryWriter(stream, Encoding.UTF8);
            writer.Write(_modelFlag);
            // Null properties are written as a count of 0, which Load reads back as an empty
            // StringProperties.
            var items = properties == null ? new List<KeyValuePair<string, string>>()
                : new List<KeyValuePair<string, string>>(properties.Items);
            writer.Write(items.Count);
            foreach (var item in items)
            {
                WriteNullable(writer, item.Key);
                WriteNullable(writer, item.Value);
            }
            writer.Flush();
            new BinaryFormatter().Serialize(stream, model);
        }

        public T Load(Stream stream, out StringProperties properties)
        {
            var reader = new BinaryReader(stream, Encoding.UTF8);
            var flag = ReadFlag(reader);
            if (flag != _modelFlag)
            {
                throw new InvalidDataException(string.Format("The file holds a model of '{0}', not '{1}'.", flag, _modelFlag));
            }
            properties = new StringProperties();
            var count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                var name = ReadNullable(reader);
                properties.Set(name, ReadNullable(reader));
            }
            return (T)new BinaryFormatter().Deserialize(stream);
        }

        internal static string ReadFlag(BinaryReader reader)
        {
            try
            {
                return reader.ReadString();
            }
            catch (Exception ex) when (ex is EndOfStreamException || ex is IOException || ex is ArgumentException || ex is FormatException)
            {
                throw new InvalidDataException("The file is not a model file.", ex);
            }
        }

        private static void WriteNullable(BinaryWriter writer, string value)
        {
            // The flag is written even for null, and an empty string follows, so null and "" stay
            // distinct: null writes false then "", while "" writes true then "".
            writer.Write(value != null);
            writer.Write(value ?? "");
        }

        private static string ReadNullable(BinaryReader reader)
        {
            var hasValue = reader.ReadBoolean();
            // The string is read even when hasValue is false, because WriteNullable always writes
            // one; skipping it would misalign every later read.
            var value = reader.ReadString();
            return hasValue ? value : null;
        }
    }
}
