/*
 * Describes one entry in a list of recently opened experiments, stamped with the time it was
 * constructed. Constructors that take a category describe a template. The path-only constructors
 * leave the category null and use the file name as TemplateName, so IsTemplate returns false for
 * them.
 */
using PellaRa.LineGene.Models;
using System;
using System.IO;

namespace PellaRa.LineGene.Services
{
    public class RecentOpenExperItem
    {
        public string TemplateCategory { get; private set; }

        public string TemplateName { get; private set; }

        public string FilePath { get; private set; }

        public DateTime OpenDate { get; set; }

        public bool IsOnlineList { get; set; }

        public int TemplateID { get; set; }

        public int WellCount { get; set; }

        /// <summary>
        /// Every constructor sets OpenDate to the local time of creation; TemplateID and
        /// IsOnlineList are set only by the five-argument overload.
        /// </summary>
        public RecentOpenExperItem(string filePath, string templateCategory, string templateName)
        {
            FilePath = filePath;
            TemplateCategory = templateCategory;
            TemplateName = templateName;
            OpenDate = DateTime.Now;
        }

        public RecentOpenExperItem(string filePath, string templateCategory, string templateName, int wellCount)
        {
            FilePath = filePath;
            TemplateCategory = templateCategory;
            TemplateName = templateName;
            OpenDate = DateTime.Now;
            WellCount = wellCount;
        }

        public RecentOpenExperItem(string filePath, string templateCategory, string templateName, int templateID, bool isOnlineList)
        {
            TemplateID = templateID;
            IsOnlineList = isOnlineList;
            FilePath = filePath;
            TemplateCategory = templateCategory;
            TemplateName = templateName;
            OpenDate = DateTime.Now;
        }

        /// <summary>
        /// TemplateName becomes the file name with its extension, so a path ending in \run1.dat
        /// gives run1.dat.
        /// </summary>
        public RecentOpenExperItem(string filePath)
        {
            FilePath = filePath;
            OpenDate = DateTime.Now;
            TemplateName = Path.GetFileName(filePath);
        }

        public RecentOpenExperItem(string filePath, int wellCount)
        {
            FilePath = filePath;
            OpenDate = DateTime.Now;
            TemplateName = Path.GetFileName(filePath);
            WellCount = wellCount;
        }

        /// <summary>
        /// True only when a non-empty category was given, which only the category-taking
        /// constructors can supply.
        /// </summary>
        public bool IsTemplate()
        {
            return !string.IsNullOrEmpty(TemplateCategory);
        }
    }
}
