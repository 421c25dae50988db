/*
 * Reads and writes the Template table through NewConnection and AddDbParameter from its base
 * class. Every public method opens its own connection and command and disposes both before
 * returning. ReadTemplateInfo maps rows to TemplateInfo by column position, so every select *
 * result has to keep the table's column order. Query finds matching IDs with QueryIDs, which runs
 * one SQL query per condition and intersects the results in memory, and then loads each template
 * by ID.
 */
using PellaRa.LineGene.Commons;
using PellaRa.LineGene.Models;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;

namespace PellaRa.LineGene.Services.DataQuery
{
    public class TemplateDataAccessor : AbstractDataAccessor
    {
        public int InsertTemplateInfo(TemplateInfo templateInfo)
        {
            using (SQLiteConnection conn = (SQLiteConnection)NewConnection())
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                // TemplateID is left out so SQLite assigns it as the row ID, and the return value
                // is the affected row count, not the new ID. A path already in the table breaks
                // the UNIQUE constraint on TemplateFullPath and the insert throws.
                cmd.CommandText = "insert into Template(TemplateCategory, TemplateName, " +
                                                "TemplateFullPath, " +
                                                "CreateTime, " +
                                                "UpdateTime, " +
                                                "PlateType) " +
                                 "values (@TemplateCategory, @TemplateName, " +
                                                "@TemplateFullPath, " +
                                                "@CreateTime, " +
                                                "@UpdateTime, " +
                                                "@PlateType" +
                                        ")";
                cmd.Parameters.Clear();
                AddDbParameter(cmd, "TemplateCategory", templateInfo.TemplateCategory);
                AddDbParameter(cmd, "TemplateName", templateInfo.TemplateName);
                AddDbParameter(cmd, "TemplateFullPath", templateInfo.TemplateFullPath);
                AddDbParameter(cmd, "CreateTime", templateInfo.CreateTime);
                AddDbParameter(cmd, "UpdateTime", templateInfo.UpdateTime);
                AddDbParameter(cmd, "PlateType", templateInfo.PlateType);
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Matches on TemplateFullPath only, ignoring the argument's other fields, and returns null
        /// when no row has that path; the UNIQUE path allows at most one match.
        /// </summary>
        public TemplateInfo FindTemplate(TemplateInfo templateInfo)
        {
            using (DbConnection conn = NewConnection())
            using (DbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "select * from Template " +
                                  "where TemplateFullPath = @TemplateFullPath";
                cmd.Parameters.Clear();
                AddDbParameter(cmd, "TemplateFullPath", templateInfo.TemplateFullPath);
                using (DbDataReader reader = cmd.ExecuteReader())
                    if (reader.Read())
                        return ReadTemplateInfo(reader);
            }
            return null;
        }

        public IEnumerable<TemplateInfo> GetTemplates(int plateType)
        {
            IList<TemplateInfo> result = new List<TemplateInfo>();
            using (DbConnection conn = NewConnection())
            using (DbCommand cmd = conn.CreateCommand())
            {
                // Rows with a NULL PlateType count as fitting every plate type: asking for 96
                // returns rows with 96 and rows with no plate type.
                cmd.CommandText = "select * from Template where PlateType is null or PlateType=@PlateType";
                cmd.Parameters.Clear();
                AddDbParameter(cmd, "PlateType", plateType);
                using (DbDataReader reader = cmd.ExecuteReader())
                    while (reader.Read())
                        result.Add(ReadTemplateInfo(reader));
            }
            return result;
        }

        /// <summary>
        /// Returns null when no template has this ID.
        /// </summary>
        public TemplateInfo GetTemplate(int templateID)
        {
            using (DbConnection conn = NewConnection())
            using (DbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "select * from Template where TemplateID = @TemplateID";
                cmd.Parameters.Clear();
                AddDbParameter(cmd, "TemplateID", templateID);
                using (DbDataReader reader = cmd.ExecuteReader())
                    if (reader.Read())
                        return ReadTemplateInfo(reader);
            }
            return null;
        }
        /// <summary>
        /// 根据条件查询Template表
        /// </summary>
        /// 
        /// <param name="upperExperQueryCond"></param>
        /// <returns></returns>
        public IEnumerable<TemplateInfo> Query(UpperExperQueryCond upperExperQueryCond)
        {
            var result = new List<TemplateInfo>();

            IEnumerable<Int32> ids = null;

            using (var conn = NewConnection())
            using (var cmd = conn.CreateCommand())
            {
                // Three outcomes: a null condition object gives an empty list, no conditions give
                // every template, and conditions that match nothing give null rather than an empty
                // list, so callers have to check for null.
                if (upperExperQueryCond != null)
                {
                    //先查询出满足所有查询条件要求的ID们
                    if (upperExperQueryCond.queryConds != null && upperExperQueryCond.queryConds.Count() > 0)
                    {
                        ids = QueryIDs(cmd, upperExperQueryCond.queryConds);
                        if (ids == null || ids.Count() == 0)
                            return null;

                        if (!upperExperQueryCond.isDeleted)
                            cmd.CommandText = "select * from Template where TemplateID = @TemplateID";
                        else
                            cmd.CommandText = "select * from Template where TemplateID = @TemplateID";

                        //再逐条查询模板数据
                        foreach (var id in ids)
                        {
                            // One command serves every ID, and clearing the parameters leaves only
                            // the current TemplateID bound. An ID whose row was removed after
                            // QueryIDs ran is skipped because Read returns false.
                            cmd.Parameters.Clear();
                            AddDbParameter(cmd, "TemplateID", id);
                            using (DbDataReader reader = cmd.ExecuteReader())
                                if (reader.Read())
                                {
                                    result.Add(ReadTemplateInfo(reader));
                                }
                        }
                    }
                    else
                    {
                        cmd.CommandText = "select * from Template ";
                        using (DbDataReader reader = cmd.ExecuteReader())
                            while (reader.Read())
                            {
                                result.Add(ReadTemplateInfo(reader));
                            }
                    }
                }
                return result;
            }

        }
       
        /// <summary>
        /// Runs one query per condition and keeps only the IDs that every condition so far
        /// returned, in the order of the first condition's results. Once that set is empty it
        /// returns null without running the remaining conditions; with no conditions at all it also
        /// returns null.
        /// </summary>
        private IEnumerable<int> QueryIDs(DbCommand cmd, IEnumerable<QueryCond> conds)
        {
            IList<Int32> ids = null;
            foreach (var cond in conds)
            {
                var singleResult = new List<Int32>();
                cmd.Parameters.Clear();
                if (cond.Operator.Equals("like"))
                {
                    // The conditions are changed in place: a like value abc becomes %abc%, so
                    // passing the same condition object again wraps it a second time as %%abc%%.
                    cond.Value = "%" + cond.Value + "%";
                }
                else if (cond.Value is DateTime)
                {
                    // A DateTime value compares by day only: the column is wrapped in SQLite's
                    // date() and the value is written as yyyy-MM-dd.
                    cond.Name = "date(" + cond.Name + ")";
                    cond.Value = ((DateTime)cond.Value).ToString("yyyy-MM-dd");
                }
                // Name and Operator are placed into the SQL text as they are; only Value is passed
                // as a parameter.
                cmd.CommandText = string.Format("select TemplateID from Template where {0} {1} @Value", cond.Name, cond.Operator);
                AddDbParameter(cmd, "Value", cond.Value);
                using (DbDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                        singleResult.Add(reader.GetInt32(0));
                }

                if (ids == null)
                    ids = singleResult;
                else
                {
                    // Contains scans the list, so each intersection costs the product of the two
                    // sizes.
                    ids = ids.Where(x => singleResult.Contains(x)).ToList();
                }

                if (ids.Count == 0)
                    return null;
            }
            return ids;
        }

        /// <summary>
        /// Columns are read by position in the order of the Template create script: ID, category,
        /// name, path, create time, update time, plate type. A NULL PlateType reads as 0, while the
        /// other columns must be non-null or their Get calls throw.
        /// </summary>
        private TemplateInfo ReadTemplateInfo(DbDataReader reader)
        {
            return new TemplateInfo
            {
                TemplateID = reader.GetInt32(0),
                TemplateCategory = reader.GetString(1),
                TemplateName = reader.GetString(2),
                TemplateFullPath = reader.GetString(3),
                CreateTime = reader.GetDateTime(4),
                UpdateTime = reader.GetDateTime(5),
                PlateType = (reader.IsDBNull(6) ? 0 : reader.GetInt32(6)),
            };
        }

        /// <summary>
        /// Overwrites every column of the row whose TemplateID matches and returns the affected row
        /// count, which is 0 when no row has that ID.
        /// </summary>
        public int UpdateTemplateInfo(TemplateInfo templateInfo)
        {
            using (DbConnection conn = NewConnection())
            using (DbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "update Template set " +
                                                    "TemplateCategory = @TemplateCategory, " +
                                                    "TemplateName = @TemplateName, " +
                                                    "TemplateFullPath = @TemplateFullPath, " +
                                                    "CreateTime = @CreateTime," +
                                                    "UpdateTime = @UpdateTime, " +
                                                    "PlateType = @PlateType " +
                                "where TemplateID = @TemplateID";
                AddDbParameter(cmd, "TemplateCategory", templateInfo.TemplateCategory);
                AddDbParameter(cmd, "TemplateName", templateInfo.TemplateName);
                AddDbParameter(cmd, "TemplateFullPath", templateInfo.TemplateFullPath);
                AddDbParameter(cmd, "CreateTime", templateInfo.CreateTime);
                AddDbParameter(cmd, "UpdateTime", templateInfo.UpdateTime);
                AddDbParameter(cmd, "PlateType", templateInfo.PlateType);
                AddDbParameter(cmd, "TemplateID", templateInfo.TemplateID);
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the number of rows deleted, 0 when the ID is absent.
        /// </summary>
        public int DeleteByID(int templateID)
        {
            using (DbConnection conn = NewConnection())
            using (DbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "delete from Template where TemplateID = @TemplateID";
                AddDbParameter(cmd, "TemplateID", templateID);
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// True when a row's TemplateFullPath equals fullPath exactly; SQLite's default =
        /// comparison on text is case-sensitive.
        /// </summary>
        public Boolean IsExsit(String fullPath)
        {
            using (var conn = NewConnection())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "select TemplateFullPath from Template where TemplateFullPath = @TemplateFullPath";
                cmd.Parameters.Clear();
                AddDbParameter(cmd, "TemplateFullPath", fullPath);
                using (var reader = cmd.ExecuteReader())
                    if (reader.Read())
                        return true;
                return false;

            }
        }
    }

}
