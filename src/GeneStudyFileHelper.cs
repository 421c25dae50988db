/*
 * Loads and saves gene study files through the model file abstraction. Load throws
 * FileNotFoundException for a missing file and rebuilds the merged experiment at once, without
 * running analysis. Save stamps a SaveTime property first. GetSaveFileName falls back to a
 * timestamped name when the study name yields no usable file name.
 */
using System;
using System.IO;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Services
{
    public static class GeneStudyFileHelper
    {
        public static GeneStudyInfo Load(string filePath)
        {
            IModelFile<GeneStudyInfo> modelFile = ModelFileHelper.CreateModelFile<GeneStudyInfo>(filePath);
            if (!modelFile.Exists())
            {
                throw new FileNotFoundException(filePath);
            }
            GeneStudyInfo studyInfo = modelFile.Load();
            GeneStudyAnalyzer.MergeExperiments(studyInfo);
            return studyInfo;
        }

        public static void Save(string filePath, GeneStudyInfo studyInfo)
        {
            IModelFile<GeneStudyInfo> modelFile = ModelFileHelper.CreateModelFile<GeneStudyInfo>(filePath);
            studyInfo.Properties.Set("SaveTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            modelFile.Save(studyInfo);
        }

        public static string GetSaveFileName(GeneStudyInfo studyInfo)
        {
            string fileNamePrefix = FileHelper.AsFileName(studyInfo.StudyName);
            if (string.IsNullOrEmpty(fileNamePrefix))
            {
                // For example, "Study_20240105_1430"; minutes only, unlike CreateStudy's default
                // name.
                fileNamePrefix = "Study_" + DateTime.Now.ToString("yyyyMMdd_HHmm");
            }
            return fileNamePrefix + I18nHelper.GetMessage("StudyFileExt");
        }
    }
}
