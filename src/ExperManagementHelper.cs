/*
 * Builds the ExperFileInfo metadata record for an experiment. A new record is created from
 * scratch; for an existing one, the stored record is reloaded through ExperService. Both paths
 * then copy the name, notes, purpose, end time and well count from the Experiment, so calling this
 * again refreshes the stored fields from the current model.
 */
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Reports;
using PellaRa.LineGene.Services;
using PellaRa.LineGene.Services.DataQuery;
using System;
using System.Timers;

namespace PellaRa.LineGene.Services
{
   public static class ExperManagementHelper
    {
       /// <summary>
       /// setExperFileInfo
       /// </summary>
       /// <param name="exper">exper</param>
       /// <param name="isNewRecord">is new record or not</param>
       /// <returns>Experiment Information</returns>
       public static ExperFileInfo SetExperFileInfo(Experiment exper, bool isNewRecord, string serialNo = "")
       {
           ExperFileInfo experFileInfo = null;
           // Read once, so a new record gets identical CreateTime and UpdateTime values.
           DateTime dateTimeNow = DateTime.Now;

           //create experFileInfo;use updata
           if (isNewRecord)
           {
               experFileInfo = new ExperFileInfo();

               // An ExperimentType not listed in this switch leaves ExperType unset on the new
               // record.
               switch (exper.Experiment_Property.ExperimentType)
               {
                   case ExperimentType.Absolute:
                       experFileInfo.ExperType = "Absolute";
                       break;
                   case ExperimentType.Relative:
                       experFileInfo.ExperType = "Relative";
                       break;
                   case ExperimentType.SNP:
                       experFileInfo.ExperType = "Snp";
                       break;
                   case ExperimentType.HRM:
                       experFileInfo.ExperType = "HRM";
                       break;
               }
               experFileInfo.StartTime = exper.RunInfo.StartTime;
               experFileInfo.CreateTime = dateTimeNow;
           }
           else
           {
               ExperService experService = new ExperService();
               // ExperID is parsed with int.Parse, so an ID that is not a plain integer throws
               // FormatException here.
               experFileInfo = experService.GetExperFileInfoByID(int.Parse(exper.Experiment_Property.ExperID));
           }
           // An empty or null serialNo keeps whatever serial the record already has.
           if (!string.IsNullOrEmpty(serialNo))
           {
               experFileInfo.SerialNo = serialNo;
           }
          
           experFileInfo.UpdateTime = dateTimeNow;
           experFileInfo.ExperName = exper.Experiment_Property.Name;
           experFileInfo.Notes = exper.Experiment_Property.Comment;
           experFileInfo.Purpose = exper.Experiment_Property.Purpose;
           experFileInfo.EndTime = exper.RunInfo.EndTime;
           // PlateType receives the number of wells on the plate, not a type code.
           experFileInfo.PlateType =
               exper.Plate.Wells.Count;
           if (experFileInfo.Purpose == null || experFileInfo.Purpose == string.Empty)
           {
               experFileInfo.Purpose = "Normal";
           }

           // Every record built here is marked not deleted, which also clears a soft-delete flag
           // on a reloaded record.
           experFileInfo.Deleted = false;
           return experFileInfo;
           }

    


    }
}
