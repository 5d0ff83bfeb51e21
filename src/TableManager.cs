/*
 * Keeps SYS_TABLE in memory keyed by TABLE_NAME, loaded at construction and by ReLoadData, so
 * GetIDField answers without a query.
 */
using System.Data;

namespace GARRERIA.Base.Systems
{
    public class TableManager
    {
        GARRERIAMain mGARRERIAMain;
        DataTable mTables;

        public TableManager(GARRERIAMain ftsmain)
        {
            mGARRERIAMain = ftsmain;
            ReLoadData();
        }

        public void ReLoadData()
        {
            DataSet ds = new DataSet();
            mGARRERIAMain.DbMain.LoadDataSet(mGARRERIAMain.DbMain.GetSqlStringCommand("select TABLE_NAME, ID_FIELD from SYS_TABLE"), ds, "SYS_TABLE");
            mTables = ds.Tables["SYS_TABLE"];
            mTables.PrimaryKey = new DataColumn[] { mTables.Columns["TABLE_NAME"] };
        }

        public string GetIDField(string tablename)
        {
            // An unlisted table makes Find return null, and this line then throws; a null ID_FIELD
            // comes back as an empty string, since DBNull converts to empty.
            return mTables.Rows.Find(tablename)["ID_FIELD"].ToString();
        }
    }
}
