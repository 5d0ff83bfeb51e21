/*
 * Integration tests of the whole upgrade on PostgreSQL. Each test writes an update package into
 * the program folder and runs UpdateData as Program does, while a timer closes open forms. It then
 * checks the database by SQL and checks the captions it saw. xUnit makes a new instance per test,
 * so the schema reset runs before each test.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GARRERIA.Base.Systems;
using GARRERIA.Base.Utilities;
using GARRERIA.Update;
using Npgsql;
using Xunit;

namespace GARRERIA.Tests
{
    // Each test starts from src/schema.sql (VERSION 1.90) and writes its update package into the program's folder.
    public class UpdateDataTests
    {
        /// <summary>
        /// Batches end at GO lines, written in either case. The last batch is not SQL, yet the
        /// upgrade test expects only Information boxes. The SYS_FIELD row with key 120 comes from
        /// the script.
        /// </summary>
        const string Scripts = "create table SYS_MENU (MENU_ID varchar(20) primary key, MENU_NAME varchar(50))\nGO\n"
            + "create table SYS_FIELD (PR_KEY numeric(18,0) primary key, TABLE_NAME varchar(50), FIELD_NAME varchar(50));\n"
            + "insert into SYS_FIELD values (120, 'SYS_MENU', 'MENU_ID'); insert into SYS_KEY values ('SYS_FIELD', 1)\ngo\n"
            + "not a statement\nGO\n";

        /// <summary>
        /// Holds the caption of every form the timer closed during Run; the assertions compare
        /// distinct captions, so repeats count once.
        /// </summary>
        List<string> mCaptions = new List<string>();

        public UpdateDataTests()
        {
            // Dropping the public schema with cascade removes all the tables and views an earlier
            // test made before schema.sql rebuilds them.
            Sql("drop schema public cascade; create schema public; " + File.ReadAllText(Functions.GetPathName() + "schema.sql"));
        }

        static object Sql(string sql)
        {
            using (NpgsqlConnection cn = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["GARRERIA"].ConnectionString))
            {
                cn.Open();
                // count(*) comes back as long and numeric as decimal, hence the 1L and 121m
                // expectations; a statement with no result row gives null.
                return new NpgsqlCommand(sql, cn).ExecuteScalar();
            }
        }

        // Writes scripts.txt and views.txt, and starts Update.xml's data with SYSTABLE listing the tables.
        static DataSet Package(string scripts, string tables)
        {
            File.WriteAllText(Functions.GetPathName() + "scripts.txt", scripts);
            File.WriteAllText(Functions.GetPathName() + "views.txt", "create view V_MENU as\nselect * from SYS_MENU\n");
            DataSet ds = new DataSet("Update");
            Table(ds, "SYSTABLE", "TABLE_NAME", tables.Split(','));
            return ds;
        }

        static void Table(DataSet ds, string name, string columns, params string[] rows)
        {
            DataTable t = ds.Tables.Add(name);
            foreach (string c in columns.Split(','))
                t.Columns.Add(c, c == "PR_KEY" ? typeof(decimal) : typeof(string));
            foreach (string r in rows)
                t.Rows.Add(r.Split(','));
        }

        // Runs the upgrade as the program does, closing each message box and recording its caption.
        void Run(DataSet ds)
        {
            // Update.dst keeps the column types, which ReadXml would otherwise infer as strings.
            ds.WriteXmlSchema(Functions.GetPathName() + "Update.dst");
            ds.WriteXml(Functions.GetPathName() + "Update.xml");
            // A WinForms timer ticks through this thread's message loop, which keeps running while
            // a modal box waits. Each tick can therefore close open forms and let Update return.
            Timer timer = new Timer();
            timer.Interval = 200;
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                {
                    mCaptions.Add(f.Text);
                    f.Close();
                }
            };
            timer.Start();
            new UpdateData(new GARRERIAMain()).Update();
            timer.Stop();
        }

        DataSet MenuPackage()
        {
            DataSet ds = Package(Scripts, "SYS_TABLE,SYS_MENU,SYS_FIELD");
            Table(ds, "SYS_TABLE", "TABLE_NAME,ID_FIELD", "SYS_TABLE,TABLE_NAME", "SYS_MENU,MENU_ID", "SYS_FIELD,PR_KEY");
            Table(ds, "SYS_MENU", "MENU_ID,MENU_NAME", "M1,Main");
            Table(ds, "SYS_FIELD", "PR_KEY,TABLE_NAME,FIELD_NAME", "1,SYS_MENU,MENU_ID", "2,SYS_MENU,MENU_NAME");
            return ds;
        }

        [Fact]
        public void UpgradeRunsScriptsRestoresRowsAndSetsVersion()
        {
            Run(MenuPackage());

            Assert.Equal("1.95", Sql("select VAR_VALUE from SYS_VAR where VAR_NAME='VERSION'"));
            Assert.Equal(1L, Sql("select count(*) from V_MENU where MENU_NAME='Main'"));
            Assert.Equal(5L, Sql("select count(*) from SYS_TABLE"));
            Assert.Equal(2L, Sql("select count(*) from SYS_FIELD"));
            // The package key 2 is not kept; the test expects key 121 for this row.
            Assert.Equal(121m, Sql("select PR_KEY from SYS_FIELD where FIELD_NAME='MENU_NAME'"));
            Assert.Equal(new[] { "Information" }, mCaptions.Distinct());
        }

        /// <summary>
        /// At version 1.95 only an Information box is expected, and at the unreadable abc only an
        /// Error box; in both cases no script or data change is expected.
        /// </summary>
        [Theory]
        [InlineData("1.95", "Information")]
        [InlineData("abc", "Error")]
        public void NoUpgradeAtCurrentOrUnreadableVersion(string version, string caption)
        {
            // This sets every SYS_VAR row, and the final check reads back whichever row comes
            // first.
            Sql("update SYS_VAR set VAR_VALUE='" + version + "'");

            Run(MenuPackage());

            Assert.Equal(new[] { caption }, mCaptions.Distinct());
            // PostgreSQL folds unquoted names to lower case, so the script's SYS_MENU would be
            // listed as sys_menu.
            Assert.Equal(0L, Sql("select count(*) from pg_tables where tablename='sys_menu'"));
            Assert.Equal(3L, Sql("select count(*) from SYS_TABLE"));
            Assert.Equal(version, Sql("select VAR_VALUE from SYS_VAR"));
        }

        [Fact]
        public void FailedRestoreKeepsOldVersion()
        {
            DataSet ds = MenuPackage();
            // SYS_UNKNOWN is listed but has neither package data nor a database table; the test
            // expects an Error box and VERSION still at 1.90.
            ds.Tables["SYSTABLE"].Rows.Add("SYS_UNKNOWN");

            Run(ds);

            Assert.Contains("Error", mCaptions);
            Assert.Equal("1.90", Sql("select VAR_VALUE from SYS_VAR"));
        }

        [Fact]
        public void CalculationsOnlyIntoEmptyTableAndRefusedGridRowsSkipped()
        {
            DataSet ds = Package("create table SYS_TRAN_CALCULATION (PR_KEY numeric(18,0) primary key, TRAN_ID varchar(20), FIELD_ID varchar(20));\n"
                + "insert into SYS_TRAN_CALCULATION values (5, 'T1', 'F1'); insert into SYS_KEY values ('SYS_TRAN_CALCULATION', 1)\nGO\n"
                + "create table SYS_GRIDINFO (PR_KEY numeric(18,0) primary key, FORM_NAME varchar(50), GRID_NAME varchar(50),"
                + " COLUMN_NAME varchar(50), CAPTION varchar(50) not null); insert into SYS_KEY values ('SYS_GRIDINFO', 1)\n",
                "SYS_TABLE,SYS_TRAN_CALCULATION,SYS_GRIDINFO");
            Table(ds, "SYS_TABLE", "TABLE_NAME,ID_FIELD", "SYS_TRAN_CALCULATION,PR_KEY", "SYS_GRIDINFO,PR_KEY");
            // The script already fills this table with key 5, so the expected count of 1 means the
            // package row is not added to a table that already has rows.
            Table(ds, "SYS_TRAN_CALCULATION", "PR_KEY,TRAN_ID,FIELD_ID", "1,T1,F2");
            // No CAPTION: the row is inserted with it empty, and the database refuses it.
            Table(ds, "SYS_GRIDINFO", "PR_KEY,FORM_NAME,GRID_NAME,COLUMN_NAME", "1,F,G,C");

            Run(ds);

            Assert.Equal(1L, Sql("select count(*) from SYS_TRAN_CALCULATION"));
            // The refused SYS_GRIDINFO row is dropped without an Error box, and the version still
            // rises to 1.95.
            Assert.Equal(0L, Sql("select count(*) from SYS_GRIDINFO"));
            Assert.Equal("1.95", Sql("select VAR_VALUE from SYS_VAR"));
            Assert.DoesNotContain("Error", mCaptions);
        }
    }
}
