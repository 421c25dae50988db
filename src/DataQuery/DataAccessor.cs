/*
 * Stores samples in a SQLite table as one row per column, keyed by sample ID and column name, and
 * rebuilds them as name-to-value dictionaries. The constructor builds the connection string and
 * creates the file and Samples table if they are absent. Every public method then opens its own
 * connection through NewConnection and binds values through AddDbParameter, which turns null or
 * empty values into NULL. Insert and the bulk deletes each run in one transaction that is
 * committed only after all statements succeed. Query either reads everything or first narrows IDs
 * with QueryIds, which intersects the matches of every condition.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;

using PellaRa.LineGene.Models;
using PellaRa.LineGene.Commons.Log;

namespace PellaRa.LineGene.Services.DataQuery
{
	public class DataAccessor
	{
        protected readonly static ILogger logger = LogManager.GetCurrentClassLogger();

		private static readonly string SQL_SAMPLE_GET_MAX_ID = "select max(ID) from Samples";
		
		private static readonly string SQL_SAMPLE_READ_ALL = "select ID, ColumnName, ColumnValue, ColumnValue2 from Samples order by ID";
		private static readonly string SQL_SAMPLE_READ_BY_ID = "select ID, ColumnName, ColumnValue, ColumnValue2 from Samples where ID = @ID";
		private static readonly string SQL_SAMPLE_READ_BY_COLUMN = "select ID, ColumnName, ColumnValue, ColumnValue2 from Samples where ColumnName=@ColumnName and ColumnValue=@ColumnValue";

		private static readonly string SQL_SAMPLE_INSERT = "insert into Samples(ID, ColumnName, ColumnValue, ColumnValue2) values(@ID, @ColumnName, @ColumnValue, @ColumnValue2)";
		
		private static readonly string SQL_SAMPLE_DELETE_BY_ID = "delete from Samples where ID = @ID";
		private static readonly string SQL_SAMPLE_DELETE_ALL = "delete from Samples";


		public readonly string DataPath;
		private readonly string ConnectionString;

		public DataAccessor(string dbPath, string password = null)
		{
			DataPath = dbPath;
			if (string.IsNullOrEmpty(password))
			{
				ConnectionString = string.Format("Data Source={0};FailIfMissing=True", dbPath);
			}
			else
			{
				ConnectionString = string.Format("Data Source={0};Password={1};FailIfMissing=True", dbPath, password);
			}
			// The connection string must be set before this call, because it opens a connection
			// through NewConnection. FailIfMissing=True stops opening from creating the file
			// implicitly, so the file is created explicitly there.
			CreateDbFileIfNotExists(dbPath, password);
		}

		/// <summary>
		/// Each inner sequence is one sample and each column carries its own ID, so one row is
		/// written per column. An exception before Commit leaves the whole batch uncommitted.
		/// </summary>
		public void Insert(IEnumerable<IEnumerable<SampleDataColumn>> samples)
		{
			using (DbConnection conn = NewConnection())
			{
				using (DbTransaction tran = conn.BeginTransaction())
				{
					using (DbCommand command = conn.CreateCommand())
					{
						command.Transaction = tran;
						command.CommandText = SQL_SAMPLE_INSERT;
						
						foreach (var sample in samples)
						{
							foreach (SampleDataColumn col in sample)
							{
								// The command is reused across rows, so the previous row's
								// parameters are cleared first.
								command.Parameters.Clear();
								this.AddDbParameter(command, "ID", col.ID);
								this.AddDbParameter(command, "ColumnName", col.ColumnName);
								this.AddDbParameter(command, "ColumnValue", col.ColumnValue);
								this.AddDbParameter(command, "ColumnValue2", col.ColumnValue2);
								command.ExecuteNonQuery();
							}
						}
						tran.Commit();
					}
				}
			}
		}

		public int GetMaxID()
		{
			using (DbConnection conn = NewConnection())
			{
				using (DbCommand cmd = conn.CreateCommand())
				{
					cmd.CommandText = SQL_SAMPLE_GET_MAX_ID;

					using (IDataReader dr = cmd.ExecuteReader())
					{
						if (dr.Read())
						{
							// max(ID) yields NULL on an empty table, which is returned as 0.
							return dr.IsDBNull(0) ? 0 : dr.GetInt32(0);
						}
					}
				}
			}
			return 0;
		}


		/// <summary>
		/// Returns the ID of the first row whose SampleId column matches, or -1 when none does.
		/// </summary>
		public int GetIDBySampleId(string sampleId)
		{
			using (DbConnection conn = NewConnection())
			{
				using (DbCommand cmd = conn.CreateCommand())
				{
					cmd.CommandText = SQL_SAMPLE_READ_BY_COLUMN;
					this.AddDbParameter(cmd, "ColumnName", KnownColumns.SampleId);
					this.AddDbParameter(cmd, "ColumnValue", sampleId);
					using (IDataReader dr = cmd.ExecuteReader())
					{
						if (dr.Read())
						{
							return dr.GetInt32(0);
						}
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// Runs one lookup per sample ID on the same command. Each ID is kept once, in first-seen
		/// order, and unmatched sample IDs add nothing.
		/// </summary>
		public int[] GetIDsBySampleIds(string[] sampleIds)
		{
			List<int> ids = new List<int>();
			using (DbConnection conn = NewConnection())
			{
				using (DbCommand cmd = conn.CreateCommand())
				{
					cmd.CommandText = SQL_SAMPLE_READ_BY_COLUMN;
					foreach (string sampleId in sampleIds)
					{
						cmd.Parameters.Clear();
						this.AddDbParameter(cmd, "ColumnName", KnownColumns.SampleId);
						this.AddDbParameter(cmd, "ColumnValue", sampleId);
						using (IDataReader dr = cmd.ExecuteReader())
						{
							while (dr.Read())
							{
								int id = dr.GetInt32(0);
								if (!ids.Contains(id))
								{
									ids.Add(id);
								}
							}
						}
					}
				}
			}
			return ids.ToArray();
		}

		public int DeleteByID(int id)
		{
			using (DbConnection conn = NewConnection())
			{
				using (DbCommand cmd = conn.CreateCommand())
				{
					cmd.CommandText = SQL_SAMPLE_DELETE_BY_ID;
					this.AddDbParameter(cmd, "ID", id);
					return cmd.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// One parameter is created once and only its value changes per ID. The result is the total
		/// number of rows deleted; for example, IDs 3 and 7 holding four and five columns give 9.
		/// </summary>
		public int DeleteByIDs(int[] ids)
		{
			int rows = 0;
			using (DbConnection conn = NewConnection())
			{
				using (DbTransaction tran = conn.BeginTransaction())
				{
					using (DbCommand cmd = conn.CreateCommand())
					{
						cmd.Transaction = tran;
						cmd.CommandText = SQL_SAMPLE_DELETE_BY_ID;
						DbParameter p = this.AddDbParameter(cmd, "ID", 0);
						foreach (int id in ids)
						{
							p.Value = id;
							rows += cmd.ExecuteNonQuery();
						}
						tran.Commit();
					}
				}
			}
			return rows;
		}

		public void DeleteByAll()
		{
			using (DbConnection conn = NewConnection())
			{
				using (DbTransaction tran = conn.BeginTransaction())
				{
					using (DbCommand cmd = conn.CreateCommand())
					{
						cmd.Transaction = tran;
						cmd.CommandText = SQL_SAMPLE_DELETE_ALL;
						this.AddDbParameter(cmd, null, null);
						cmd.ExecuteNonQuery();
						tran.Commit();
					}
				}
			}
		}

		/// <summary>
		/// Returns null when nothing matches or the table is empty. Otherwise it returns one
		/// dictionary per sample, ordered by the SampleId entry's string, with samples lacking that
		/// entry sorted under an empty string.
		/// </summary>
		public IEnumerable<Dictionary<string, string>> Query(IEnumerable<QueryCond> conds)
		{
			List<Dictionary<string, string>> samples = new List<Dictionary<string, string>>();

			using (DbConnection conn = NewConnection())
			{
				using (DbCommand cmd = conn.CreateCommand())
				{
					#region -- 按检索条件检索数据 --
					if (conds != null && conds.Count() > 0)
					{
						// QueryIds runs on this same command and leaves its own text and
						// parameters on it, which is why both are replaced below.
						var ids = QueryIds(cmd, conds);
						if (ids != null && ids.Count() > 0)
						{
							cmd.CommandText = SQL_SAMPLE_READ_BY_ID;
							foreach (int id in ids)
							{
								cmd.Parameters.Clear();
								this.AddDbParameter(cmd, "ID", id);
								using (IDataReader dr = cmd.ExecuteReader())
								{
									Dictionary<string, string> data = new Dictionary<string, string>();
									while (dr.Read())
									{
										var name = dr.IsDBNull(1) ? null : dr.GetString(1);
										var value = dr.IsDBNull(2) ? null : dr.GetString(2);
										var value2 = dr.IsDBNull(3) ? null : dr.GetString(3);
										// ColumnValue2 is used when it is not null; otherwise
										// ColumnValue is used.
										data.Add(name, value2 ?? value);
									}
									samples.Add(data);
								}
							}
						}
						else
						{
							return null;
						}
					}
					#endregion
					else
					{
						#region -- 读取全部数据 --
						cmd.CommandText = SQL_SAMPLE_READ_ALL;
						// Rows arrive ordered by ID, so a sample ends when the ID changes. For
						// example, IDs 1,1,2 give a two-entry dictionary for 1 and a one-entry
						// dictionary for 2. The last dictionary is added after the loop.
						int prevId = -1;
						using (IDataReader dr = cmd.ExecuteReader())
						{
							Dictionary<string, string> data = new Dictionary<string, string>();
							while (dr.Read())
							{
								var id = dr.GetInt32(0);
								var name = dr.IsDBNull(1) ? null : dr.GetString(1);
								var value = dr.IsDBNull(2) ? null : dr.GetString(2);
								var value2 = dr.IsDBNull(3) ? null : dr.GetString(3);
								if (prevId > 0 && id != prevId)
								{
									samples.Add(data);
									data = new Dictionary<string, string>();
								}
								prevId = id;
								data.Add(name, value2 ?? value);
							}
							if (data.Count > 0)
								samples.Add(data);
						}
						#endregion
					}
				}
			}

			if (samples.Count == 0)
			{
				return null;
			}

			samples = samples.OrderBy(x => x.ContainsKey(KnownColumns.SampleId) ? x[KnownColumns.SampleId] : string.Empty).ToList();
			return samples;
		}

		/// <summary>
		/// Each condition yields the set of IDs that have a matching column. The running result
		/// keeps only IDs present in every set so far, and it returns null as soon as that result
		/// is empty, skipping the remaining queries. With no conditions it also returns null.
		/// </summary>
		private IEnumerable<int> QueryIds(DbCommand cmd, IEnumerable<QueryCond> conds)
		{
			IList<int> intersectIds = null;
			foreach (QueryCond cond in conds)
			{
				List<int> ids = new List<int>();
				cmd.Parameters.Clear();
				object condValue = cond.Value;
				string op = CheckOperator(cond.Operator);

				#region -- set cmd.CommandText --
				if (op == "like")
				{
					// SQLite's like(X, Y) takes the pattern first, so ColumnValue is matched
					// against the parameter, which is wrapped in % below so it matches anywhere;
					// for example, abc becomes %abc%.
					cmd.CommandText = "select distinct ID from Samples where ColumnName=@ColumnName and like(@ColumnValue, ColumnValue)";
				}
				else
				{
					// The column is cast to suit the CLR type of the value: int compares as
					// integer, double as real, and DateTime by date only. For example, 2012-05-21
					// 14:30 is sent as 2012-05-21 and compared with date(ColumnValue). Other types
					// compare as stored.
					string columnValueName = "ColumnValue";
					if (cond.Value is int)
					{
						columnValueName = "cast(ColumnValue as int)";
					}
					else if (cond.Value is double)
					{
						columnValueName = "cast(ColumnValue as real)";
					}
					else if (cond.Value is DateTime)
					{
						columnValueName = "date(ColumnValue)";
						// The caller's condition keeps its DateTime, so it can be reused.
						condValue = ((DateTime)cond.Value).ToString("yyyy-MM-dd");
					}
					// The operator is formatted into the SQL text rather than bound, so only
					// values that passed CheckOperator reach this point.
					cmd.CommandText = string.Format("select distinct ID from Samples where ColumnName=@ColumnName and {0} {1} @ColumnValue", columnValueName, op);
				}
				#endregion

				this.AddDbParameter(cmd, "ColumnName", cond.Name);
				if (op == "like")
				{
					this.AddDbParameter(cmd, "ColumnValue", "%" + cond.Value + "%");
				}
				else
				{
					this.AddDbParameter(cmd, "ColumnValue", condValue);
				}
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
					intersectIds = intersectIds.Where(x => ids.Contains(x)).ToList();
				}
				if (intersectIds.Count == 0)
				{
					return null;
				}
			}
			return intersectIds;
		}


		private static readonly string[] ComparisonOperators = { "=", "==", "!=", "<>", "<", "<=", ">", ">=", "like", "not like", "is", "is not" };

		/// <summary>
		/// Trims and lower-cases the operator, so " LIKE " becomes "like". It throws
		/// ArgumentException for null or for anything not in ComparisonOperators.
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

		private DbConnection NewConnection()
		{
			DbConnection conn = new SQLiteConnection(ConnectionString);
			conn.Open();
			return conn;
		}

		/// <summary>
		/// Null, and any value whose ToString is empty, is stored as NULL. The parameter is
		/// returned so that callers such as DeleteByIDs can change its value later.
		/// </summary>
		private DbParameter AddDbParameter(DbCommand command, string parameterName, object value)
		{
			DbParameter p = command.CreateParameter();
			p.ParameterName = parameterName;
			if (value == null || value.ToString() == string.Empty)
			{
				p.Value = DBNull.Value;
			}
			else
			{
				p.Value = value;
			}
			command.Parameters.Add(p);
			return p;
		}

		/// <summary>
		/// Acts only when the file is absent. It creates an empty file, then the Samples table with
		/// primary key (ID, ColumnName), so one sample cannot hold the same column twice. If
		/// creating the table fails, the error is logged and the file is deleted, so the next
		/// construction tries again.
		/// </summary>
		private void CreateDbFileIfNotExists(string dbPath, string password)
		{
			if (!File.Exists(dbPath))
			{
				SQLiteConnection.CreateFile(dbPath);
				try
				{
					using (SQLiteConnection conn = (SQLiteConnection)NewConnection())
					{
						using (DbCommand cmd = conn.CreateCommand())
						{
							cmd.CommandText = "create table Samples(ID int not null, ColumnName varchar(100), ColumnValue varchar(200), ColumnValue2 text, primary key(ID, ColumnName))";
							cmd.ExecuteNonQuery();
						}
					}
				}
				catch (Exception ex)
				{
                    logger.Error(ex);
					FileHelper.Delete(DataPath);
				}
			}
		}
	}
}
