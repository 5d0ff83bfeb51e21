/*
 * Adds to the Database base class a way to build insert commands from a DataTable's columns.
 */
using System.Data;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace GARRERIA.Base.Systems
{
    public class GARRERIADatabase : Database
    {
        public GARRERIADatabase(string connectionString, DbProviderFactory dbProviderFactory)
            : base(connectionString, dbProviderFactory)
        {
        }

        // An insert of every column of the table, each value bound to its column, for UpdateDataSet.
        public DbCommand CreateInsertCommand(string tablename, DataTable table)
        {
            DbCommand cmd = GetSqlStringCommand(string.Empty);
            string fields = string.Empty, values = string.Empty;
            foreach (DataColumn c in table.Columns)
            {
                fields += (fields.Length > 0 ? "," : "") + c.ColumnName;
                // Parameters are named by column position, not by column name: columns A and B of
                // table T give insert into T (A,B) values (@p0,@p1).
                values += (values.Length > 0 ? "," : "") + "@p" + c.Ordinal;
                // The source column and the Current version let the data adapter fill each
                // parameter from the row it is inserting, so no value is set here.
                AddInParameter(cmd, "p" + c.Ordinal, DbType.Object, c.ColumnName, DataRowVersion.Current);
            }
            cmd.CommandText = "insert into " + tablename + " (" + fields + ") values (" + values + ")";
            return cmd;
        }
    }
}
