/*
 * Reads and writes comma-separated text one record at a time. The reader takes a line from the
 * TextReader and walks it character by character, turning a quoted flag on and off at each lone
 * quote. When a line ends inside quotes, it pulls in the next line and goes on, so one record can
 * span several lines. The writer quotes a field only when the field holds a comma, a quote or a
 * line break, and it doubles the quotes inside.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PellaRa.LineGene.Commons
{
    /// <summary>
    /// Reads comma-separated records: a field in double quotes may hold commas, line breaks and
    /// doubled quotes.
    /// </summary>
    public class CsvReader
    {
        private readonly TextReader _reader;

        public CsvReader(TextReader reader)
        {
            _reader = reader;
        }

        /// <summary>
        /// The fields of the next record, or null at the end.
        /// </summary>
        public string[] ReadLine()
        {
            var line = _reader.ReadLine();
            if (line == null)
            {
                return null;
            }
            var fields = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            // The loop has no end condition of its own. It stops at the end of a line outside
            // quotes, or when the input runs out inside an open quote; that field keeps what was
            // read.
            for (int i = 0; ; i++)
            {
                if (i == line.Length)
                {
                    if (!quoted)
                    {
                        break;
                    }
                    var next = _reader.ReadLine();
                    if (next == null)
                    {
                        break;
                    }
                    // ReadLine drops the line break, so it is put back as '\n' whatever the source
                    // used.
                    field.Append('\n');
                    line = next;
                    // Set to -1 so that the loop's i++ starts the new line at 0.
                    i = -1;
                    continue;
                }
                char c = line[i];
                if (quoted)
                {
                    // Inside quotes, two quotes in a row are one literal quote, and i++ skips the
                    // second. For example, "a""b" reads as a"b.
                    if (c == '"' && i + 1 < line.Length && line[i + 1] == '"')
                    {
                        field.Append('"');
                        i++;
                    }
                    else if (c == '"')
                    {
                        quoted = false;
                    }
                    else
                    {
                        field.Append(c);
                    }
                }
                else if (c == '"')
                {
                    // A quote opens quoting even in the middle of a field, and the quote itself is
                    // dropped: x"y,z"w reads as the one field xy,zw.
                    quoted = true;
                }
                else if (c == ',')
                {
                    fields.Add(field.ToString());
                    field.Clear();
                }
                else
                {
                    field.Append(c);
                }
            }
            // The last field has no comma after it; an empty line gives one empty field.
            fields.Add(field.ToString());
            return fields.ToArray();
        }
    }

    /// <summary>
    /// Writes comma-separated records, quoting the fields that need it.
    /// </summary>
    public class CsvWriter
    {
        private readonly TextWriter _writer;

        public CsvWriter(TextWriter writer)
        {
            _writer = writer;
        }

        public void WriteLine(IEnumerable<string> fields)
        {
            var quotedFields = new List<string>();
            foreach (var field in fields)
            {
                // A null field is written as an empty one.
                var value = field ?? "";
                if (value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0)
                {
                    value = "\"" + value.Replace("\"", "\"\"") + "\"";
                }
                quotedFields.Add(value);
            }
            _writer.WriteLine(string.Join(",", quotedFields));
        }
    }
}
