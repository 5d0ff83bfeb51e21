// Stand-in for Enterprise Library's Data block (Microsoft.Practices.EnterpriseLibrary.Data),
// which no registry here serves: only the members GARRERIA calls, each run through ADO.NET.
using System.Data;
using System.Data.Common;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    /// <summary>
    /// Only Standard exists here, while Enterprise Library's UpdateBehavior also offers Continue
    /// and Transactional.
    /// </summary>
    public enum UpdateBehavior
    {
        Standard
    }

    public abstract class Database
    {
        string mConnectionString;
        DbProviderFactory mDbProviderFactory;

        protected Database(string connectionString, DbProviderFactory dbProviderFactory)
        {
            mConnectionString = connectionString;
            mDbProviderFactory = dbProviderFactory;
        }

        DbConnection CreateConnection()
        {
            DbConnection cn = mDbProviderFactory.CreateConnection();
            cn.ConnectionString = mConnectionString;
            return cn;
        }

        public DbCommand GetSqlStringCommand(string query)
        {
            DbCommand cmd = mDbProviderFactory.CreateCommand();
            cmd.CommandText = query;
            return cmd;
        }

        public void AddInParameter(DbCommand command, string name, DbType dbType, object value)
        {
            AddInParameter(command, name, dbType, null, DataRowVersion.Default);
            command.Parameters[name].Value = value;
        }

        public void AddInParameter(DbCommand command, string name, DbType dbType, string sourceColumn, DataRowVersion sourceVersion)
        {
            DbParameter p = command.CreateParameter();
            p.ParameterName = name;
            p.DbType = dbType;
            p.SourceColumn = sourceColumn;
            p.SourceVersion = sourceVersion;
            command.Parameters.Add(p);
        }

        public object ExecuteScalar(DbCommand command)
        {
            using (DbConnection cn = CreateConnection())
            {
                cn.Open();
                command.Connection = cn;
                return command.ExecuteScalar();
            }
        }

        public int ExecuteNonQuery(DbCommand command)
        {
            using (DbConnection cn = CreateConnection())
            {
                cn.Open();
                command.Connection = cn;
                return command.ExecuteNonQuery();
            }
        }

        public void LoadDataSet(DbCommand command, DataSet dataSet, string tableName)
        {
            using (DbConnection cn = CreateConnection())
            {
                command.Connection = cn;
                DbDataAdapter adapter = mDbProviderFactory.CreateDataAdapter();
                adapter.SelectCommand = command;
                adapter.Fill(dataSet, tableName);
            }
        }

        // Standard: no transaction, and the first failing row stops the update.
        public int UpdateDataSet(DataSet dataSet, string tableName, DbCommand insertCommand, DbCommand updateCommand, DbCommand deleteCommand, UpdateBehavior updateBehavior)
        {
            // This stub ignores updateBehavior, where Enterprise Library applies it; with Standard
            // the only value here, the adapter's stop at the first failing row matches what
            // Standard does there.
            using (DbConnection cn = CreateConnection())
            {
                DbDataAdapter adapter = mDbProviderFactory.CreateDataAdapter();
                adapter.InsertCommand = insertCommand;
                adapter.UpdateCommand = updateCommand;
                adapter.DeleteCommand = deleteCommand;
                foreach (DbCommand cmd in new DbCommand[] { insertCommand, updateCommand, deleteCommand })
                    if (cmd != null)
                        cmd.Connection = cn;
                return adapter.Update(dataSet, tableName);
            }
        }
    }
}
