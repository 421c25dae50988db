/*
 * Stores and retrieves experiment records in a SQLite Experiment table, using connections and
 * parameter binding from AbstractDataAccessor. Each public method opens its own connection and
 * command, and every read maps rows through ReadExperFileInfo, which depends on the column order
 * of "select *". Query works in two stages: QueryExperIDs runs one SQL query per condition and
 * intersects the matching IDs, then each surviving ID is fetched and filtered by deletion flag and
 * plate type. Records can be soft-deleted and recovered through the Deleted flag, or removed
 * outright, singly or in one transaction.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;

using PellaRa.LineGene.Models;
using System.Collections.Generic;

namespace PellaRa.LineGene.Services.DataQuery
{
	public class ExperimentDataAccessor: AbstractDataAccessor
	{
		public int InsertExpFileInfo(ExperFileInfo ExpFileInfo)
		{
			using (SQLiteConnection conn = (SQLiteConnection)NewConnection())
			{
				using (SQLiteCommand cmd = conn.CreateCommand())
				{
					// Returns the affected row count from ExecuteNonQuery, not the new ExperID;
					// callers that need the key must read the record back, for example by path or
					// by creation time.
					cmd.CommandText = "insert into Experiment(ExperType, ExperName,ExperFullPath, Notes, SerialNo, StartTime, EndTime, Purpose, Deleted,CreateTime,UpdateTime, PlateType) values (@ExperType, @ExperName,@ExperFullPath , @Notes, @SerialNo, @StartTime, @EndTime, @Purpose, @Deleted,  @CreateTime,  @UpdateTime, @PlateType)";
					cmd.Parameters.Clear();
					this.AddDbParameter(cmd, "ExperType", ExpFileInfo.ExperType);
					this.AddDbParameter(cmd, "ExperName", ExpFileInfo.ExperName);
					this.AddDbParameter(cmd, "ExperFullPath", ExpFileInfo.ExperFullPath);
					this.AddDbParameter(cmd, "Notes", ExpFileInfo.Notes);
					this.AddDbParameter(cmd, "SerialNo", ExpFileInfo.SerialNo);
					this.AddDbParameter(cmd, "StartTime", ExpFileInfo.StartTime);
					this.AddDbParameter(cmd, "EndTime", ExpFileInfo.EndTime);
					this.AddDbParameter(cmd, "Purpose", ExpFileInfo.Purpose);
					this.AddDbParameter(cmd, "Deleted", ExpFileInfo.Deleted);
					this.AddDbParameter(cmd, "CreateTime", ExpFileInfo.CreateTime);
					this.AddDbParameter(cmd, "UpdateTime", ExpFileInfo.UpdateTime);
					this.AddDbParameter(cmd, "PlateType", ExpFileInfo.PlateType);
					return cmd.ExecuteNonQuery();
				}
			}
		}

		public ExperFileInfo findExperInfoByPath(string experFullPath)
		{
			using (DbConnection conn = NewConnection())
			{
				using (DbCommand cmd = conn.CreateCommand())
				{
					cmd.CommandText = "select * from Experiment where ExperFullPath = @ExperFullPath";
					cmd.Parameters.Clear();
					this.AddDbParameter(cmd, "ExperFullPath", experFullPath);
					using (IDataReader dr = cmd.ExecuteReader())
					{
						// Only the first matching row is mapped; further rows with the same path
						// are ignored, and deleted records are not excluded here.
						if (dr.Read())
						{
							return ReadExperFileInfo(dr);
						}
					}
				}
			}
			return null;
		}

		public IEnumerable<ExperFileInfo> Query(UpperExperQueryCond upperExperQueryCond, int plateType)
		{
			IList<ExperFileInfo> list = new List<ExperFileInfo>();
			IEnumerable<int> ids = null;
			using (DbConnection conn = NewConnection())
			{
				using (DbCommand cmd = conn.CreateCommand())
				{
					#region -- 按检索条件检索数据 --
					// A null condition object skips all querying and returns the empty list, while
					// a condition set that matches nothing returns null, so callers must handle
					// both.
					if (upperExperQueryCond != null)
					{
						if (upperExperQueryCond.queryConds != null && upperExperQueryCond.queryConds.Count() > 0)
						{
							ids = QueryExperIDs(cmd, upperExperQueryCond.queryConds);
							// Returning here skips the per-ID lookup entirely when the intersected
							// conditions leave no experiment.
							if (ids == null || ids.Count() == 0)
							{
								return null;
							}
							if (!upperExperQueryCond.isDeleted)
								cmd.CommandText = "select * from Experiment where ExperID = @ExperID and Deleted != 1 order by StartTime";
							else
								cmd.CommandText = "select * from Experiment where ExperID = @ExperID and Deleted = 1 order by StartTime";
							// One command is reused for every ID, so its parameters are cleared
							// before each bind; rows the Deleted filter rejects leave ExpFileInfo
							// as a freshly constructed object rather than null.
							foreach (int id in ids)
							{
								ExperFileInfo ExpFileInfo = new ExperFileInfo();
								cmd.Parameters.Clear();
								this.AddDbParameter(cmd, "ExperID", id);
								using (IDataReader dr = cmd.ExecuteReader())
								{
									if (dr.Read())
									{
										ExpFileInfo = ReadExperFileInfo(dr);
									}
								}
								// Plate type is filtered in memory here, whereas the unconditioned
								// branch below also accepts rows whose PlateType is null in SQL.
								if (ExpFileInfo.PlateType == plateType)
								{
									list.Add(ExpFileInfo);
								}
							}
						}
						else
						{
							if (!upperExperQueryCond.isDeleted)
								cmd.CommandText = "select * from Experiment where Deleted != 1 and (PlateType is null or PlateType="+plateType+ ") order by StartTime";
							else
								cmd.CommandText = "select * from Experiment where Deleted = 1 and (PlateType is null or PlateType=" + plateType + ") order by StartTime";
							using (IDataReader dr = cmd.ExecuteReader())
							{
								while (dr.Read())
								{
									ExperFileInfo ExpFileInfo = ReadExperFileInfo(dr);
									list.Add(ExpFileInfo);
								}
							}
						}
					}
					#endregion

				}
			}
			return list;
		}

		/// <summary>
		/// Builds the ID set as an intersection, one query per condition, keeping the order of the
		/// first condition's results. For example, matches {1,2,3} then {2,3,5} leave {2,3}; a
		/// later empty result returns null at once without running the remaining conditions.
		/// </summary>
		private IEnumerable<int> QueryExperIDs(DbCommand cmd, IEnumerable<QueryCond> conds)
		{
			IList<int> intersectIds = null;
			foreach (QueryCond cond in conds)
			{
				bool isEsc = false;
				List<int> ids = new List<int>();
				// The column name is quoted as an identifier and the operator is checked against a
				// fixed list, because neither can be sent as a bound parameter.
				string columnExpr = QuoteIdentifier(cond.Name);
				// The bound value is kept apart, so the caller's condition can be run again.
				object condValue = cond.Value;
				string op = CheckOperator(cond.Operator);
				if (op == "like")
				{
					// The like branch assumes a string value. The '\', '_' and '%' characters are
					// escaped so they match literally, and the query then gets ESCAPE '\'
					// appended. For example, "a_b" becomes "%a\_b%".
					string value = (string)cond.Value;
					if (value.Contains('_') || value.Contains('%'))
					{
						isEsc = true;
						value = value.Replace("\\", "\\\\").Replace("_", "\\_");
						value = value.Replace("%", "\\%");
					}
					condValue = "%" + value + "%";
				}
				else if(cond.Value is DateTime)
                {
					columnExpr = "date(" + columnExpr + ")";
					condValue = ((DateTime)cond.Value).ToString("yyyy-MM-dd");
                }
				#region -- set cmd.CommandText --
				cmd.CommandText = string.Format("select ExperID from Experiment where {0} {1} @Value", columnExpr, op);
				if (isEsc)
				{
					// ESCAPE is appended only when the value was escaped, so plain like searches
					// keep the default pattern rules.
					cmd.CommandText = cmd.CommandText + " escape'\\'";
				}
				#endregion
				cmd.Parameters.Clear();
				this.AddDbParameter(cmd, "Value", condValue);
				isEsc = false;
				using (IDataReader dr = cmd.ExecuteReader())
				{
					while (dr.Read())
					{
						ids.Add(dr.GetInt32(0));
					}
				}
				if (intersectIds == null)
				{
					intersectIds = ids;
				}
				else
				{
					// ids is a List, so each Contains is a linear scan; cost grows with the
					// product of the two result sizes.
					intersectIds = intersectIds.Where(x => ids.Contains(x)).ToList();
				}
				if (intersectIds.Count == 0)
				{
					return null;
				}
			}
			return intersectIds;
		}

		/// <summary>
		/// Only exact entries are accepted after trimming and lowercasing, so "not like" passes as
		/// an operator but does not get the wildcard wrapping that "like" gets.
		/// </summary>
		private static readonly string[] ComparisonOperators = { "=", "==", "!=", "<>", "<", "<=", ">", ">=", "like", "not like", "is", "is not" };

		/// <summary>
		/// Normalizes the operator, for example " LIKE " becomes "like", and throws
		/// ArgumentException for null or any text outside ComparisonOperators.
		/// </summary>
		private static string CheckOperator(string op)
		{
			string normalized = op == null ? null : op.Trim().ToLowerInvariant();
			if (normalized == null || !ComparisonOperators.Contains(normalized))
			{
				throw new ArgumentException("Unsupported operator: " + op);
			}
			return normalized;
		}

		/// <summary>
		/// Wraps the name in double quotes and doubles embedded quotes, so a"b becomes "a""b" and
		/// stays one identifier.
		/// </summary>
		private static string QuoteIdentifier(string name)
		{
			return "\"" + name.Replace("\"", "\"\"") + "\"";
		}

		public ExperFileInfo GetExperFileInfoByID(int ExperID)
		{

			using (DbConnection conn = NewConnection())
			{
				using (DbCommand cmd = conn.CreateCommand())
				{
					cmd.CommandText = "select * from Experiment where ExperID = @ExperID and Deleted != 1";
					this.AddDbParameter(cmd, "ExperID", ExperID);

					using (IDataReader dr = cmd.ExecuteReader())
					{
						if (dr.Read())
						{
							return ReadExperFileInfo(dr);
						}
						else
						{
							return null;
						}
					}
				}
			}
		}

		/// <summary>
		/// Reads by ordinal, so it assumes the Experiment columns are ExperID, ExperType,
		/// ExperName, ExperFullPath, Notes, SerialNo, StartTime, EndTime, Purpose, Deleted,
		/// CreateTime, UpdateTime, PlateType in that order. Null text becomes null and null times
		/// become DateTime.MinValue; ExperType, Purpose, Deleted, CreateTime and UpdateTime are
		/// read without a null check.
		/// </summary>
		private ExperFileInfo ReadExperFileInfo(IDataReader reader)
		{
			ExperFileInfo fileInfo = new ExperFileInfo();
			fileInfo.ExperID = reader.GetInt32(0);
			fileInfo.ExperType = reader.GetString(1);
			fileInfo.ExperName = reader.IsDBNull(2) ? null : reader.GetString(2);
			fileInfo.ExperFullPath = reader.IsDBNull(3) ? null : reader.GetString(3);
			fileInfo.Notes = reader.IsDBNull(4) ? null : reader.GetString(4);
			fileInfo.SerialNo = reader.IsDBNull(5) ? null : reader.GetString(5);
			fileInfo.StartTime = reader.IsDBNull(6) ? DateTime.MinValue : reader.GetDateTime(6);
			fileInfo.EndTime = reader.IsDBNull(7) ? DateTime.MinValue : reader.GetDateTime(7);
			fileInfo.Purpose = reader.GetString(8);
			fileInfo.Deleted = reader.GetBoolean(9);
			fileInfo.CreateTime = reader.GetDateTime(10);
			fileInfo.UpdateTime = reader.GetDateTime(11);
			// A null PlateType leaves whatever value the ExperFileInfo constructor set.
			if (!reader.IsDBNull(12))
			{
				fileInfo.PlateType = reader.GetInt32(12);
			}
			return fileInfo;
		}

		public ExperFileInfo GetExperFileInfoByCreateTime(DateTime createTime)
		{

			using (DbConnection conn = NewConnection())
			{
				using (DbCommand cmd = conn.CreateCommand())
				{
					// Matches to the minute as text, then allows under one second of difference on
					// the fractional seconds from strftime('%f'). For example, a createTime of
					// 10:15:07.250 gives "... 10:15" and "07.250", so a stored 10:15:07.900
					// matches because 0.65 is below 1.
					string sql = "select * from Experiment where strftime('%Y-%m-%d %H:%M',CreateTime) = '{0}' and abs(strftime('%f',CreateTime)-{1})<1 and Deleted != 1";
					string shortTime = createTime.ToString("yyyy-MM-dd HH:mm");
					string seconds = createTime.ToString("ss.fff");
					// Values are formatted straight into the SQL text instead of being bound, so
					// their exact string form decides the comparison.
					cmd.CommandText = string.Format(sql,shortTime,seconds);

					using (IDataReader dr = cmd.ExecuteReader())
					{
						if (dr.Read())
						{
							return ReadExperFileInfo(dr);
						}
						else
						{
							return null;
						}
					}
				}
			}
		}

		public int UpdateExperInfo(ExperFileInfo experFileInfo)
		{
			using (DbConnection conn = NewConnection())
			{
				using (DbCommand cmd = conn.CreateCommand())
				{
					// PlateType is not among the updated columns, so it keeps its stored value;
					// every other column is overwritten, including null fields.
					cmd.CommandText = "update Experiment set ExperType = @ExperType, ExperName = @ExperName,ExperFullPath =@ExperFullPath,Notes = @Notes, SerialNo = @SerialNo, StartTime = @StartTime, EndTime = @EndTime, Purpose = @Purpose, Deleted = @Deleted,CreateTime = @CreateTime,UpdateTime = @UpdateTime where ExperID = @ExperID";
					this.AddDbParameter(cmd, "ExperType", experFileInfo.ExperType);
					this.AddDbParameter(cmd, "ExperName", experFileInfo.ExperName);
					this.AddDbParameter(cmd, "ExperFullPath", experFileInfo.ExperFullPath);
					this.AddDbParameter(cmd, "Notes", experFileInfo.Notes);
					this.AddDbParameter(cmd, "SerialNo", experFileInfo.SerialNo);
					this.AddDbParameter(cmd, "StartTime", experFileInfo.StartTime);
					this.AddDbParameter(cmd, "EndTime", experFileInfo.EndTime);
					this.AddDbParameter(cmd, "Purpose", experFileInfo.Purpose);
					this.AddDbParameter(cmd, "Deleted", experFileInfo.Deleted);
					this.AddDbParameter(cmd, "CreateTime", experFileInfo.CreateTime);
					this.AddDbParameter(cmd, "UpdateTime", experFileInfo.UpdateTime);
					this.AddDbParameter(cmd, "ExperID", experFileInfo.ExperID);
					return cmd.ExecuteNonQuery();
				}
			}
		}

		public int updateExperByPath(ExperFileInfo experFileInfo)
		{
			using (DbConnection conn = NewConnection())
			{
				using (DbCommand cmd = conn.CreateCommand())
				{
					// Records are located by ExperFullPath, so the path itself and CreateTime are
					// never changed here, and every row sharing that path is updated.
					cmd.CommandText = "update Experiment set ExperType = @ExperType, ExperName = @ExperName,Notes = @Notes, SerialNo = @SerialNo, StartTime = @StartTime, EndTime = @EndTime, Purpose = @Purpose, Deleted = @Deleted,UpdateTime = @UpdateTime where ExperFullPath = @ExperFullPath";
					this.AddDbParameter(cmd, "ExperType", experFileInfo.ExperType);
					this.AddDbParameter(cmd, "ExperName", experFileInfo.ExperName);
					this.AddDbParameter(cmd, "Notes", experFileInfo.Notes);
					this.AddDbParameter(cmd, "SerialNo", experFileInfo.SerialNo);
					this.AddDbParameter(cmd, "StartTime", experFileInfo.StartTime);
					this.AddDbParameter(cmd, "EndTime", experFileInfo.EndTime);
					this.AddDbParameter(cmd, "Purpose", experFileInfo.Purpose);
					this.AddDbParameter(cmd, "Deleted", experFileInfo.Deleted);
					this.AddDbParameter(cmd, "UpdateTime", experFileInfo.UpdateTime);
					this.AddDbParameter(cmd, "ExperFullPath", experFileInfo.ExperFullPath);
					return cmd.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Soft delete only flips the flag; Query and the ID and time lookups choose rows by this
		/// flag.
		/// </summary>
		public int UpdateDeleted(int experID, bool deleted)
		{
			using (DbConnection conn = NewConnection())
			{
				using (DbCommand cmd = conn.CreateCommand())
				{
					cmd.CommandText = "update Experiment set Deleted = @Deleted where ExperID = @ExperID";
					this.AddDbParameter(cmd, "Deleted", deleted);
					this.AddDbParameter(cmd, "ExperID", experID);
					return cmd.ExecuteNonQuery();
				}
			}
		}

		public int DeleteByID(int experID)
		{
			return this.UpdateDeleted(experID, true);
		}
		public int RecoverByID(int experID)
		{
			return this.UpdateDeleted(experID, false);
		}

		/// <summary>
		/// Removes the row permanently, unlike DeleteByID, so RecoverByID can no longer restore it.
		/// </summary>
		public int RealDeleteByID(int experID)
		{
			using (DbConnection conn = NewConnection())
			{
				using (DbCommand cmd = conn.CreateCommand())
				{
					cmd.CommandText = "delete from Experiment where ExperID = @ExperID";
					this.AddDbParameter(cmd, "ExperID", experID);
					return cmd.ExecuteNonQuery();
				}
			}
		}

		public int Clear(List<int> experIDs)
		{

			using (DbConnection conn = NewConnection())
			{
				// All deletes run in one transaction: if any ExecuteNonQuery throws, Commit is
				// skipped and disposing the uncommitted transaction rolls the batch back. An empty
				// list commits nothing and returns 0.
				using (DbTransaction tran = conn.BeginTransaction())
				{
					using (DbCommand cmd = conn.CreateCommand())
					{
						cmd.Transaction = tran;
						cmd.CommandText = "delete from Experiment where ExperID = @ExperID";
						int rows = 0;
						foreach (int id in experIDs)
						{
							cmd.Parameters.Clear();
							this.AddDbParameter(cmd, "ExperID", id);
							// The sum counts only IDs that existed; missing IDs add 0 without
							// error.
							rows += cmd.ExecuteNonQuery();
						}
						tran.Commit();
						return rows;
					}
				}
			}
		}
	}
}
