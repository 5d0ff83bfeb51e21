using System.Data;
using System.Data.Common;
using GARRERIA.Base.Systems;

namespace GARRERIA.Base.Utilities
{
    public class FunctionsBase
    {
        public static string[] ParseString(string list)
        {
            return list.Split(',');
        }

        // SYS_KEY.LAST_NUM is the table's next free PR_KEY: it is handed out and raised by one.
        public static decimal GetPr_key(string tablename, GARRERIAMain ftsmain)
        {
            DbCommand cmd = ftsmain.DbMain.GetSqlStringCommand("update SYS_KEY set LAST_NUM=LAST_NUM+1 where TABLE_NAME=@table returning LAST_NUM-1");
            ftsmain.DbMain.AddInParameter(cmd, "table", DbType.String, tablename);
            return (decimal)ftsmain.DbMain.ExecuteScalar(cmd);
        }
    }
}
