/*
 * Brings the application's system metadata up to version 1.95 when the stored VERSION system
 * variable is lower. Update first runs SQL batches from scripts.txt and views.txt and reloads the
 * system variables. RestoreDM then merges rows from an XML snapshot (Update.xml with Update.dst)
 * into the live tables, inserting only rows whose key is not already present and never changing
 * existing rows. The order of that merge matters: SYS_TABLE comes first, the table manager is
 * reloaded, and each table's sys_key counter is reset by UpdateKey before rows that need a new
 * pr_key are added. All database and settings access goes through the shared GARRERIAMain
 * instance.
 */
namespace GARRERIA.Update
{
    using System;
    using System.Data;
    using System.Data.Common;
	using System.IO;
    using System.Windows.Forms;
	using GARRERIA.Base.Utilities;
    using GARRERIA.Base.Systems;
    using Microsoft.Practices.EnterpriseLibrary.Data;

    public class UpdateData{

		/// <summary>
		/// Shared host that supplies the database (DbMain), the table manager, the system variables
		/// and exception handling to every method here.
		/// </summary>
		GARRERIAMain mGARRERIAMain;

        public UpdateData(GARRERIAMain ftsmain) 
		{
			mGARRERIAMain = ftsmain;
		}

		/// <summary>
		/// Runs only if Update.xml exists next to the program; otherwise it returns silently and
		/// Update still stamps the new version.
		/// </summary>
		private void RestoreDM()
		{

			string strFileName = Functions.GetPathName() + "Update.xml";
			if(Functions.FileExists(strFileName))
			{
				XmlQuery tcnn = new XmlQuery(Functions.GetPathName() + "Update.xml",Functions.GetPathName() + "Update.dst",true);


				//update data
				DataTable dt= tcnn.GetDataTableByQuery("select * from SYSTABLE where 1=1");
				// First pass restores only SYS_TABLE, matched on TABLE_NAME, because later passes
				// look up each table's ID field from these definitions.
				foreach(DataRow r in dt.Rows)
				{
					string tablename = r["TABLE_NAME"].ToString();
					if(String.Compare(tablename,"SYS_TABLE",true)==0)
						RestoreTable(tcnn,tablename,"TABLE_NAME");
				}

                // Reloaded so that GetIDField below can see any SYS_TABLE rows that were just
                // inserted.
                mGARRERIAMain.TableManager.ReLoadData();

				// Syncs the sys_key counters of the resource tables with their current maximum
				// pr_key.
				UpdateKey("SYS_RESOURCE");
				UpdateKey("SYS_RESOURCE_EN");
                UpdateKey("SYS_RESOURCE_KR");
                UpdateKey("SYS_RESOURCE_JP");
                UpdateKey("SYS_RESOURCE_LAOS");
                UpdateKey("SYS_RESOURCE_CN");

				// SYS_FORM and SYS_TRAN_CLASS are restored before SYS_TRAN, and the catch-all pass
				// comes after all three.
				foreach(DataRow r in dt.Rows)
				{
					string tablename = r["TABLE_NAME"].ToString();
					if(String.Compare(tablename,"SYS_FORM",true)==0){
						RestoreTable(tcnn,tablename,"FORM_NAME");
                    }
					if(String.Compare(tablename,"SYS_TRAN_CLASS",true)==0){
						RestoreTable(tcnn,tablename,"TRAN_CLASS");
                    }
				}

				foreach(DataRow r in dt.Rows)
				{
					string tablename = r["TABLE_NAME"].ToString();
					if(String.Compare(tablename,"SYS_TRAN",true)==0){
						RestoreTable(tcnn,tablename,"TRAN_ID");
                    }
				}

				// Every other table whose ID column is not PR_KEY is merged on that single column;
				// tables keyed by PR_KEY are handled in the next pass.
				foreach(DataRow r in dt.Rows)
				{
					string tablename = r["TABLE_NAME"].ToString();
					if(tablename != "SYS_TABLE" 
						&& tablename != "SYS_TRAN_CLASS"
						&& tablename != "SYS_TRAN"
						&& tablename != "SYS_FORM"){
						string idfield = mGARRERIAMain.TableManager.GetIDField(tablename); 
						if(idfield != "PR_KEY"){
							RestoreTable(tcnn,tablename,idfield);
                        }
					}
				}

				// A PR_KEY value in the snapshot cannot be matched against the database, so these
				// tables are matched on a natural composite key. PR_KEY-keyed tables not listed in
				// the switch are skipped.
				foreach(DataRow r in dt.Rows)
				{
					string tablename = r["TABLE_NAME"].ToString();
					string idfield = mGARRERIAMain.TableManager.GetIDField(tablename); 
					if(idfield == "PR_KEY")
					{
						switch (tablename)
						{
							case "SYS_FIELD":
								this.UpdateKey(tablename);
								RestoreTableByFields(tcnn,tablename,"TABLE_NAME,FIELD_NAME");
								break;
							case "SYS_FORMINFO":
								this.UpdateKey(tablename);
								RestoreTableByFields(tcnn,tablename,"FORM_NAME,OBJECT_NAME,PROPERTY_NAME");
								break;
							case "SYS_GRIDINFO":
								this.UpdateKey(tablename);
								RestoreTableByFields(tcnn,tablename,"FORM_NAME,GRID_NAME,COLUMN_NAME");
								break;
							case "SYS_TRAN_CONFIG":
								this.UpdateKey(tablename);
								RestoreTableByFields(tcnn,tablename,"TRAN_ID,CONFIG_ID");
								break;
							case "SYS_TRAN_CALCULATION":
								this.UpdateKey(tablename);
								// SYS_TRAN_CALCULATION is only filled when the table is empty (see
								// RestoreEmptyTable).
								RestoreEmptyTable(tcnn,tablename,"TRAN_ID,FIELD_ID");
								break;
							case "SYS_TRAN_DEFAULT":
								this.UpdateKey(tablename);
								RestoreTableByFields(tcnn,tablename,"TABLE_NAME,TRAN_ID,FIELD_NAME,ORGANIZATION_ID");
								break;
							case "SYS_TRAN_OUTPUT":
								this.UpdateKey(tablename);
								RestoreTableByFields(tcnn,tablename,"TRAN_ID,OUTPUT_NAME");
								break;
							case "SYS_MENU_MAPPING":
								this.UpdateKey(tablename);
								RestoreTableByFields(tcnn,tablename,"FUNCTION_ID,MENU_ID");
								break;
							case "SYS_TRAN_NO":
								this.UpdateKey(tablename);
								RestoreTableByFields(tcnn,tablename,"TRAN_ID,ORGANIZATION_ID,TRAN_YEAR");
								break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Loads the whole target table and marks keyfield as its primary key so that Rows.Find
		/// works. Each snapshot row whose key is missing is copied in as a new row. Only the added
		/// rows are written, because UpdateDataSet gets an insert command and null update and
		/// delete commands.
		/// </summary>
		private void RestoreTable(XmlQuery cnn, string tablename, string keyfield)
		{
			try
			{
                DataSet ds = new DataSet();
                string strSQL = "select * from " + tablename;
                this.mGARRERIAMain.DbMain.LoadDataSet(this.mGARRERIAMain.DbMain.GetSqlStringCommand(strSQL) ,ds,tablename);

                DataTable targetTble = ds.Tables[tablename];
				// Setting PrimaryKey throws if the column holds duplicate or null values, and the
				// catch below reports that exception.
				targetTble.PrimaryKey = new DataColumn[]{targetTble.Columns[keyfield]};

                DataTable sourcetbl = cnn.GetDataTableByQuery("select * from " + tablename + " where 1=1");
				foreach (DataRow r in sourcetbl.Rows)
				{				
					object key = r[keyfield];
					DataRow findrow = targetTble.Rows.Find(key);
					if(findrow == null){
						findrow = targetTble.NewRow();
						// Values are copied by position, so the snapshot's columns must line up
						// with the database table's columns.
						findrow.ItemArray=(object[])r.ItemArray.Clone();
						if(targetTble.Columns.IndexOf("PR_KEY")>=0)
                            findrow["pr_key"] = FunctionsBase.GetPr_key(tablename,this.mGARRERIAMain);
						targetTble.Rows.Add(findrow);
					}
				}


                this.mGARRERIAMain.DbMain.UpdateDataSet(ds, tablename, this.mGARRERIAMain.DbMain.CreateInsertCommand(tablename, targetTble), null, null, UpdateBehavior.Standard);

            }
            catch(GARRERIAException fe){
				// The table name is shown with the error, which is then rethrown. The exception
				// reaches Update, so the remaining restore steps are abandoned and VERSION is not
				// set.
				GARRERIAMessageBox.ShowErrorMessage(tablename + fe.Message);
                throw;
            }
            catch (Exception e)
			{
				GARRERIAMessageBox.ShowErrorMessage(tablename + e.Message);
				throw new GARRERIAException(e);
            }
        } 

		/// <summary>
		/// Works like RestoreTable, but with a composite key such as "TRAN_ID,CONFIG_ID". The
		/// list's column order defines both the primary key and the value array passed to Find, so
		/// the two must stay aligned.
		/// </summary>
		private void RestoreTableByFields(XmlQuery cnn, string tablename, string listfield)
		{
			try
			{
                string[] list = FunctionsBase.ParseString(listfield);

                DataSet ds = new DataSet();
                string strSQL = "select * from " + tablename;
                this.mGARRERIAMain.DbMain.LoadDataSet(this.mGARRERIAMain.DbMain.GetSqlStringCommand(strSQL), ds, tablename);
                DataTable tbl = ds.Tables[tablename];

                DataColumn[] keys = new DataColumn[list.Length];
                for (int i = 0; i < list.Length; i++)
				{
					keys[i] = tbl.Columns[list[i]];
                }
				tbl.PrimaryKey = keys;
                DataTable sourcetbl = cnn.GetDataTableByQuery("select * from " + tablename + " where 1=1");
				foreach (DataRow r in sourcetbl.Rows)
				{
					object[] key = new object[list.Length];
                    for (int i = 0; i < list.Length; i++)
					{
						key[i] = r[list[i]];
                    }
					DataRow findrow = tbl.Rows.Find(key);
					if(findrow == null){
						findrow = tbl.NewRow();
						findrow.ItemArray=(object[])r.ItemArray.Clone();
                        // Unlike RestoreTable, pr_key is always assigned here, so each target
                        // table must have that column.
                        findrow["pr_key"]= FunctionsBase.GetPr_key(tablename,this.mGARRERIAMain);
						tbl.Rows.Add(findrow);
					}
				}
				// For SYS_GRIDINFO any failure during the write is swallowed, so the update
				// carries on without those rows.
				if(tablename=="SYS_GRIDINFO")
                {
                    try
                    {
                        this.mGARRERIAMain.DbMain.UpdateDataSet(ds, tablename, this.mGARRERIAMain.DbMain.CreateInsertCommand(tablename, tbl), null, null, UpdateBehavior.Standard);
                    }
                    catch (Exception )
                    {
                    }
                }
				else
                    this.mGARRERIAMain.DbMain.UpdateDataSet(ds, tablename, this.mGARRERIAMain.DbMain.CreateInsertCommand(tablename, tbl), null, null, UpdateBehavior.Standard);

            }
            catch(GARRERIAException fe){
				// Two message boxes are shown, the first with the error text and the second with
				// only the table name, before the exception is rethrown.
				MessageBox.Show(tablename + fe.Message);
                DevExpress.XtraEditors.XtraMessageBox.Show(tablename);
                throw;
            }
            catch (Exception e)
			{
				MessageBox.Show(tablename + e.Message);
				throw new GARRERIAException(e);
            }
        }

		/// <summary>
		/// Inserts snapshot rows only into a table that currently has no rows. If the table already
		/// has any row, nothing is read or written.
		/// </summary>
		private void RestoreEmptyTable(XmlQuery cnn, string tablename, string listfield)
		{
			try
			{
                string[] list = FunctionsBase.ParseString(listfield);

                DataSet ds = new DataSet();
                string strSQL = "select * from " + tablename;
                this.mGARRERIAMain.DbMain.LoadDataSet(this.mGARRERIAMain.DbMain.GetSqlStringCommand(strSQL), ds, tablename);
                DataTable tbl = ds.Tables[tablename];

                if (tbl.Rows.Count==0)
                {

                    DataColumn[] keys = new DataColumn[list.Length];
                    for (int i = 0; i < list.Length; i++)
                    {
                        keys[i] = tbl.Columns[list[i]];
                    }
                    tbl.PrimaryKey = keys;
                    DataTable sourcetbl = cnn.GetDataTableByQuery("select * from " + tablename + " where 1=1");
                    foreach (DataRow r in sourcetbl.Rows)
                    {
                        object[] key = new object[list.Length];
                        for (int i = 0; i < list.Length; i++)
                        {
                            key[i] = r[list[i]];
                        }
                        DataRow findrow = tbl.Rows.Find(key);
                        if (findrow == null)
                        {
                            findrow = tbl.NewRow();
                            findrow.ItemArray = (object[])r.ItemArray.Clone();
                            findrow["pr_key"] = FunctionsBase.GetPr_key(tablename, this.mGARRERIAMain);
                            tbl.Rows.Add(findrow);
                        }
                    }
                    this.mGARRERIAMain.DbMain.UpdateDataSet(ds, tablename, this.mGARRERIAMain.DbMain.CreateInsertCommand(tablename, tbl), null, null, UpdateBehavior.Standard);

                }


            }
            catch (GARRERIAException fe)
			{
				MessageBox.Show(tablename + fe.Message);
                DevExpress.XtraEditors.XtraMessageBox.Show(tablename);
                throw;
            }
            catch (Exception e)
			{
				MessageBox.Show(tablename + e.Message);
				throw new GARRERIAException(e);
            }
        }

		/// <summary>
		/// Entry point, which performs the upgrade only when the stored version is numerically
		/// below 1.95.
		/// </summary>
		public void Update()
		{
			try
			{
				string ver_curr = mGARRERIAMain.SystemVars.GetSystemVars("VERSION").ToString().Trim();

                // A fixed "." decimal separator makes stored versions parse the same way under any
                // machine culture.
                System.Globalization.NumberFormatInfo numberFormatInfo =
                    new System.Globalization.NumberFormatInfo();
                numberFormatInfo.NumberDecimalSeparator = ".";
                numberFormatInfo.NumberGroupSeparator = ",";
                numberFormatInfo.NumberGroupSizes = new int[] { 3 };

                decimal ver_update = Convert.ToDecimal("1.95", numberFormatInfo);
                decimal VER_Curr = Convert.ToDecimal(ver_curr, numberFormatInfo);

                // For example, a stored "1.9" becomes 1.90, which is below 1.95, so the upgrade
                // runs; a stored "1.95" or "2" only shows the up-to-date message.
                if (ver_update > VER_Curr)
				{
					// Scripts run first so that schema changes exist before rows are restored.
					// VERSION is written last, so a failure anywhere earlier leaves the old
					// version and the update runs again next time.
					RunScripts();
                    mGARRERIAMain.SystemVars.ReLoadData();
                    RestoreDM();
                    mGARRERIAMain.SystemVars.SetSystemVar("VERSION", "1.95");
                    GARRERIAMessageBox.ShowInfoMessage("Update Successfully!");
                }
				else
					GARRERIAMessageBox.ShowInfoMessage("Version is update to date!");

            }
            catch (GARRERIAException e){
				// Errors from any step, including a VERSION value that cannot be parsed, end up
				// here; nothing already written is undone.
				mGARRERIAMain.ExceptionManager.ProcessException(e);
            }
            catch (Exception e)
			{
				mGARRERIAMain.ExceptionManager.ProcessException(e);
			}
		}


		/// <summary>
		/// Sets sys_key.last_num for a table to one more than its highest pr_key. For example, a
		/// maximum of 57 gives last_num = 58.
		/// </summary>
		private void UpdateKey(string tablename)
		{
            // The value -1 means no usable maximum. It stays that way for an empty table (the
            // result is DBNull) or when the query or cast fails, which leaves sys_key untouched.
            decimal pr_key = -1;
            object oResult;
            DbCommand cmd = mGARRERIAMain.DbMain.GetSqlStringCommand("select max(pr_key) as pr_key from " + tablename);
            try
            {
                oResult = mGARRERIAMain.DbMain.ExecuteScalar(cmd);
                if (oResult != System.DBNull.Value)
                {
                    pr_key = (decimal)oResult;
                }
            }
            catch (Exception)
            {
            }

			if(pr_key!=-1)
			{

                // Single quotes in the table name are doubled so that they fit inside the SQL
                // string literal.
                cmd = mGARRERIAMain.DbMain.GetSqlStringCommand("update sys_key set last_num=" + Convert.ToInt64(pr_key + 1) + " where table_name='" + tablename.Replace("'", "''") + "'");
                mGARRERIAMain.DbMain.ExecuteNonQuery(cmd);
			}

        }

		/// <summary>
		/// Splits scripts.txt and then views.txt into batches at lines that read GO, ignoring case
		/// and surrounding spaces. Blank lines are dropped, and the other lines are joined with
		/// spaces. Both files feed a single list, so script batches run before view batches.
		/// </summary>
		private void RunScripts()
		{	
			//Script file
			string s="";
			string filename = "scripts.txt";
			System.Collections.ArrayList batches = new System.Collections.ArrayList();
			StreamReader re;

			if(Functions.FileExists(Functions.GetPathName() + filename) )
			{
                re = File.OpenText(Functions.GetPathName() + filename);

				// An empty starting batch gives the first lines somewhere to go; each GO line
				// opens a new one.
				batches.Add(string.Empty);
				while(s!=null)
				{
					s=re.ReadLine();
					if(s != null)
					{
						if(s.ToUpper().Trim()!="GO")
						{
							if(s.Trim().Length>0)
								batches[batches.Count-1]+=" " + s;
						}
						else
							batches.Add(string.Empty);
					}
				}
				re.Close();
			}

			//Views file
			s = string.Empty;
			filename = "views.txt";
			if(Functions.FileExists(Functions.GetPathName() + filename) )
			{
                re = File.OpenText(Functions.GetPathName() + filename);

                batches.Add(string.Empty);
                while (s!=null)
                {
                    s=re.ReadLine();
                    if(s != null)
                    {
                        if(s.ToUpper().Trim()!="GO")
                        {
                            if(s.Trim().Length>0)
                                batches[batches.Count-1]+=" " + s;
                        }
                        else
                            batches.Add(string.Empty);
                    }
                }
                re.Close();
            }
            foreach (string sc in batches)
            {
                // Consecutive or trailing GO lines leave empty batches, which are skipped here. A
                // batch that fails is ignored, and the next one still runs.
                if(sc.Length>0)
                {
                    DbCommand cmd = mGARRERIAMain.DbMain.GetSqlStringCommand(sc);
                    try
                    {
                        mGARRERIAMain.DbMain.ExecuteNonQuery(cmd);
                    }
                    catch(Exception){
						// ignore all errors
						}
                }
            }
		}
    }
}
