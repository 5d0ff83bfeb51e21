/*
 * Keeps SYS_VAR in memory as a table keyed by name, loaded at construction and by ReLoadData.
 * Reads use only this copy, while SetSystemVar writes the database first and then the copy.
 */
using System.Data;
using System.Data.Common;

namespace GARRERIA.Base.Systems
{
    public class SystemVars
    {
        GARRERIAMain mGARRERIAMain;
        DataTable mVars;

        public SystemVars(GARRERIAMain ftsmain)
        {
            mGARRERIAMain = ftsmain;
            ReLoadData();
        }

        public void ReLoadData()
        {
            DataSet ds = new DataSet();
            mGARRERIAMain.DbMain.LoadDataSet(mGARRERIAMain.DbMain.GetSqlStringCommand("select VAR_NAME, VAR_VALUE from SYS_VAR"), ds, "SYS_VAR");
            mVars = ds.Tables["SYS_VAR"];
            // Rows.Find searches this key, and duplicate VAR_NAME values make setting it throw.
            mVars.PrimaryKey = new DataColumn[] { mVars.Columns["VAR_NAME"] };
        }

        public object GetSystemVars(string name)
        {
            // An unknown name makes Find return null, so this line throws NullReferenceException.
            return mVars.Rows.Find(name)["VAR_VALUE"];
        }

        public void SetSystemVar(string name, object value)
        {
            DbCommand cmd = mGARRERIAMain.DbMain.GetSqlStringCommand("update SYS_VAR set VAR_VALUE=@value where VAR_NAME=@name");
            mGARRERIAMain.DbMain.AddInParameter(cmd, "value", DbType.String, value);
            mGARRERIAMain.DbMain.AddInParameter(cmd, "name", DbType.String, name);
            mGARRERIAMain.DbMain.ExecuteNonQuery(cmd);
            // For a name with no row, the database update changes nothing, yet this line throws.
            mVars.Rows.Find(name)["VAR_VALUE"] = value;
        }
    }
}
