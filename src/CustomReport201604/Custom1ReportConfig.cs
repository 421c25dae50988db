/*
 * Holds a custom report configuration read from XML and answers two lookups on it: which template
 * matches a file name, and which kits a sample's assays satisfy. Custom1ReportConfigReader builds
 * it by descending from the report element through nested subtrees. At each level, the child
 * elements go to a handler that fills the matching object. Sections absent from the XML leave
 * their lists null, and unknown elements are passed to LogUnkonwElement and otherwise ignored.
 */
using PellaRa.LineGene.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace PellaRa.LineGene.Services.CustomReport201604
{
    public class Custom1ReportConfig
    {
        public List<CrKit> Kits { get; set; }

        public List<CrTemplate> Templates { get; set; }

        public List<CrField> Fields { get; set; }

        /// <summary>
        /// Returns the first template, in list order, whose pattern matches the whole file name, or
        /// null if none does. '*' becomes '.*' and the pattern is anchored, so "Kit*.xlsx" matches
        /// "KitA.xlsx" but not "KitA.xlsx.bak". Other characters keep their regular expression
        /// meaning, so '.' matches any character.
        /// </summary>
        public CrTemplate FindTemplateByFileName(string fileName)
        {
            foreach (CrTemplate template in Templates)
            {
                if (Regex.IsMatch(fileName, "^" + template.FileName.Replace("*", ".*") + "$"))
                {
                    return template;
                }
            }
            return null;
        }

        /// <summary>
        /// A kit matches when, for each of its detectors, the assays decoded to that detector name
        /// carry every dye the detector lists. Extra assays or dyes in the sample do not prevent a
        /// match. Example: a detector needing FAM and VIC matches a sample that has it on FAM, VIC
        /// and ROX, but not one that has it on FAM only.
        /// </summary>
        public List<CrKit> FindKitsByAqAssays(IEnumerable<AqReportAssayItem> aqAssays)
        {
            // This is a deferred query, so the titles are decoded again each time assayInfos is
            // enumerated for a detector below.
            var assayInfos = aqAssays.Select(x =>
            {
                string detectorName;
                string dyeName;
                Custom1ReportHelper.DecodeAqAssayTitle(x.Title, out detectorName, out dyeName);
                return new KeyValuePair<string, string>(detectorName, dyeName);
            });

            var result = new List<CrKit>();
            foreach (var kit in Kits)
            {
                var match = true;

                foreach (var detector in kit.Detectors)
                {
                    var dyeNames = assayInfos.Where(x => x.Key == detector.Name).Select(x => x.Value).Distinct().ToArray();

                    // Distinct counts each dye once, so duplicate assays cannot make up for a
                    // missing dye.
                    if (dyeNames.Length < detector.Dyes.Count)
                    {
                        match = false;
                        break;
                    }
                    else
                    {
                       if (detector.Dyes.Any(x => !dyeNames.Contains(x)))
                        {
                            match = false;
                            break;
                        }
                    }
                }

                if (match)
                {
                    result.Add(kit);
                }
            }
            return result;
        }
    }

    internal class Custom1ReportConfigReader
    {
        public Custom1ReportConfig Read(string xmlFilePath)
        {
            using (var reader = new XmlTextReader(xmlFilePath))
            {
                // Setting XmlResolver to null stops the reader from resolving external resources,
                // such as a DTD referenced by the file.
                reader.XmlResolver = null;
                return this.Read(reader);
            }
        }

        public Custom1ReportConfig Read(XmlReader reader)
        {
            // Returns null when no report element exists. ReadToDescendant leaves the reader on
            // the report element, which ExecuteReadSubtree then treats as the root it skips.
            if (reader.ReadToDescendant("report"))
            {
                var config = new Custom1ReportConfig();
                ExecuteReadSubtree(reader, config, this.OnReadReport);
                return config;
            }
            return null;
        }

        private void OnReadReport(XmlReader reader, Custom1ReportConfig config)
        {
            if (reader.Name == "kits")
            {
                config.Kits = new List<CrKit>();
                ExecuteReadSubtree(reader, config.Kits, this.OnReadKits);
            }
            else if (reader.Name == "templates")
            {
                config.Templates = new List<CrTemplate>();
                ExecuteReadSubtree(reader, config.Templates, this.OnReadTemplates);
            }
            else if (reader.Name == "fields")
            {
                config.Fields = new List<CrField>();
                ExecuteReadSubtree(reader, config.Fields, this.OnReadFields);
            }
        }

        private void OnReadKits(XmlReader reader, List<CrKit> kits)
        {
            if (reader.Name == "kit")
            {
                var kit = new CrKit();
                kits.Add(kit);
                // The name attribute is read before descending, while the reader still sits on the
                // kit element.
                kit.Name = reader.GetAttribute("name");

                ExecuteReadSubtree(reader, kit, this.OnReadKit);
            }
            else
            {
                LogUnkonwElement(reader.Name);
            }
        }

        private void OnReadKit(XmlReader reader, CrKit kit)
        {
            if (reader.Name == "detectors")
            {
                kit.Detectors = new List<CrDetector>();
                ExecuteReadSubtree(reader, kit.Detectors, this.OnReadDetectors);
            }
            else if (reader.Name == "results")
            {
                kit.Results = new List<CrResult>();
                ExecuteReadSubtree(reader, kit.Results, this.OnReadResults);
            }
        }

        private void OnReadDetectors(XmlReader reader, List<CrDetector> detectors)
        {
            // SNP detectors list dye1 before dye2, and that order fixes where their characters
            // fall in the condition string built in Custom1ReportKitResultHelper. A missing
            // attribute adds a null dye.
            if (reader.Name == "snpDetector")
            {
                var detector = new CrDetector(CrDetectorType.SNP) { Dyes = new List<string>() };
                detectors.Add(detector);

                detector.Name = reader.GetAttribute("name");
                detector.Dyes.Add(reader.GetAttribute("dye1"));
                detector.Dyes.Add(reader.GetAttribute("dye2"));
            }
            else if (reader.Name == "icDetector")
            {
                var detector = new CrDetector(CrDetectorType.IC) { Dyes = new List<string>() };
                detectors.Add(detector);

                detector.Name = reader.GetAttribute("name");
                detector.Dyes.Add(reader.GetAttribute("dye"));
            }
            else
            {
                LogUnkonwElement(reader.Name);
            }
        }

        private void OnReadResults(XmlReader reader, List<CrResult> results)
        {
            if (reader.Name == "result")
            {
                var result = new CrResult();
                results.Add(result);

                // Only cond comes from an attribute. The geneType, medication and
                // metabolismVelocity values are child elements, read by OnReadResult.
                result.Cond = reader.GetAttribute("cond");

                ExecuteReadSubtree(reader, result, this.OnReadResult);
            }
            else
            {
                LogUnkonwElement(reader.Name);
            }
        }

        private void OnReadResult(XmlReader reader, CrResult result)
        {
            if (reader.Name == "geneType")
            {
                // ReadElementContentAsString moves the reader past the element, so the next
                // sibling may already be current when this handler returns.
                result.GeneType = reader.ReadElementContentAsString();
            }
            else if (reader.Name == "medication")
            {
                result.Medication = reader.ReadElementContentAsString();
            }
            else if (reader.Name == "metabolismVelocity")
            {
                result.MetabolismVelocity = reader.ReadElementContentAsString();
            }
            else
            {
                LogUnkonwElement(reader.Name);
            }
        }

        private void OnReadTemplates(XmlReader reader, List<CrTemplate> templates)
        {
            if (reader.Name == "template")
            {
                var template = new CrTemplate();
                templates.Add(template);

                template.FileName = reader.GetAttribute("fileName");
                // A missing "kits" attribute throws here. Names are trimmed and empty entries are
                // dropped, so "a, b" yields "a" and "b".
                template.KitNames = reader.GetAttribute("kits").Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
            }
            else
            {
                LogUnkonwElement(reader.Name);
            }
        }

        private void OnReadFields(XmlReader reader, List<CrField> fields)
        {
            if (reader.Name == "field")
            {
                var field = new CrField();
                fields.Add(field);

                field.Name = reader.GetAttribute("name");
                field.NameInReport = reader.GetAttribute("nameInReport");
            }
            else
            {
                LogUnkonwElement(reader.Name);
            }
        }

        /// <summary>
        /// The handler runs for every descendant element below the subtree root, not only for
        /// direct children. Because of this, nested elements with the same names would also reach
        /// the handler. The root element itself is skipped. A handler that reads an element's
        /// content leaves the reader on the node after it; when that is already the next element,
        /// it is handled before the next Read, which would skip it.
        /// </summary>
        private static void ExecuteReadSubtree<T>(XmlReader reader, T arg, Action<XmlReader, T> handler)
        {
            XmlReader subReader = reader.ReadSubtree();
            // Line and position act as a marker for whether the handler moved the reader. The cast
            // relies on the subtree reader implementing IXmlLineInfo.
            var lineInfo = (IXmlLineInfo)subReader;
            var isRoot = true;

            while (subReader.Read())
            {
                if (subReader.NodeType == XmlNodeType.Element)
                {
                    if (isRoot)
                    {
                        isRoot = false;
                    }
                    else
                    {
                        int line, position;
                        // Comparing position rather than element name lets two adjacent siblings
                        // with the same name be told apart. A handler that only reads attributes
                        // leaves the position unchanged, so the loop body runs once.
                        do
                        {
                            line = lineInfo.LineNumber;
                            position = lineInfo.LinePosition;
                            handler(subReader, arg);
                        }
                        while (subReader.NodeType == XmlNodeType.Element && (lineInfo.LineNumber != line || lineInfo.LinePosition != position));
                    }
                }
            }
        }

        private static bool AsBoolean(string booleanString)
        {
            if (booleanString == null)
            {
                return false;
            }
            return "true".Equals(booleanString.ToLower());
        }

        private static void LogUnkonwElement(string elementName)
        {
        }
    }
}
