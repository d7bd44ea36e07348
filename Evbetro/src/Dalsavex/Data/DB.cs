/*
 * Wraps one SQLite database file opened through the Community.CsharpSqlite port and runs SQL text
 * against it. Open and Close track the connection in a flag, so Open must come before any query
 * method and repeated calls do nothing. ExecuteNonQuery runs writes, either as one statement or as
 * a "$$$"-separated batch inside a single transaction, and ExecuteScript feeds it ';'-separated
 * pieces. ExecuteQuery steps a prepared statement into a DataTable, which GetDataTable,
 * GetDataRow, GetDataRowVuota and RandomizeDataTable build on. The static GetDbValue overloads
 * turn cell values into typed variables, and SetDbValue turns values back into DBNull when asked.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Community.CsharpSqlite;

namespace Dalsavex.Data
{
    public class DB
    {   
        string _path;
        SQLiteDB _db;

        /// <summary>
        /// Set only after a successful open and cleared only after a successful close, so Open and
        /// Close can each be called repeatedly without touching the connection twice.
        /// </summary>
        bool IsConnectionOpen { get; set; }

        public SQLiteDB sqliteDb
        {
            get { return _db; }
            set { _db = value; }
        }

        public DB(string path) 
        {
            _path = path;
            _db = new SQLiteDB();
        }

        public void Open() 
        {
             try
             {
                 if (!IsConnectionOpen)
                 {

                    // If this throws, the flag stays false and the exception is rethrown
                    // unchanged, so a later Open retries the same path.
                    _db.Open(_path);
                    IsConnectionOpen = true;
                    
                 }
             }
             catch
             {
                 throw;
             }        
        }

        public void Open(string path)
        {
                // The new path is stored even when a connection is already open; in that case Open
                // does nothing and the old file stays connected until Close and Open are called
                // again.
                _path = path;
                Open();
        }

        public void Close() 
        {

             try
             {
                 if (IsConnectionOpen)
                 {
                    _db.Close();
                    IsConnectionOpen = false;
                 }
             }
             catch
             {
                 throw;
             }
            
        }


        IDBComp pcomp;

        /// <summary>
        /// Each read creates a new SqliteDbComp and stores it in pcomp, so callers get a fresh
        /// formatter every time.
        /// </summary>
        public IDBComp DBFormat
        {
            get
            {
                pcomp = new SqliteDbComp();
                return pcomp;
            }
        }

        public void ExecuteNonQuery(string query) {

            // An empty string is ignored with no error. Any text containing "$$$" splits into two
            // or more parts and takes the batch path; "INSERT a$$$" becomes ["INSERT a", ""], so
            // it still takes the batch path and the empty part is skipped.
            if (query != "")
            {
                string[] elemsquery = query.Split(new string[] { "$$$"}, StringSplitOptions.None);
                if (elemsquery.Length > 1)
                {
                    // The batch path turns off synchronous writes and keeps the journal in memory
                    // before opening the transaction, so these settings stay in force on the
                    // connection after the batch.
                    string setPragmaParameters = "PRAGMA synchronous = OFF";
                    Sqlite3.exec(_db.db, setPragmaParameters ,null, null, 0);

                    setPragmaParameters = "PRAGMA journal_mode = MEMORY";
                    Sqlite3.exec(_db.db, setPragmaParameters, null, null, 0);

                    setPragmaParameters = "BEGIN TRANSACTION";
                    Sqlite3.exec(_db.db, setPragmaParameters, null, null, 0);

                    for (int i = 0; i <= elemsquery.Length - 1; i++)
                    {

                        if (elemsquery[i] != "")
                        {
                            // The result code of each statement is not checked, so execution
                            // continues through the batch and COMMIT is still issued.
                            Sqlite3.exec(_db.db, elemsquery[i], null, null, 0);
                        }

                    }
                    setPragmaParameters = "COMMIT TRANSACTION";
                    try
                    {
                        Sqlite3.exec(_db.db, setPragmaParameters, null, null, 0);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Error with sqlite3 exec!" + ex.Message);
                    }
                }
                else
                {
                    try
                    {
                        // The single-statement path steps once and always releases the query in
                        // finally; any failure is rethrown with its message appended to a fixed
                        // prefix.
                        SQLiteQuery qq = new SQLiteQuery(_db, query);
                        try
                        {
                            qq.Step();
                        }
                        finally
                        {
                            qq.Release();
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Error with sqlite3 step!" + ex.Message);
                    }
                    

                }

            }
        }
        public DataTable ExecuteQuery(string query) {


            Sqlite3.Vdbe stmt = null;
            // If preparing fails, the message from sqlite3_errmsg is put into the exception, and
            // no statement has to be finalized.
            if(Sqlite3.sqlite3_prepare_v2(_db.Connection(), query, query.Length, ref stmt, 0) != Sqlite3.SQLITE_OK)
            {
                throw new Exception("Error with prepare query! error:" + Sqlite3.sqlite3_errmsg(_db.Connection()));
            }
            int iCol = Sqlite3.sqlite3_column_count(stmt);
            DataTable oData = new DataTable();
            for (int i = 0; i < iCol; i++)
            {
                string csName = Sqlite3.sqlite3_column_name(stmt, i);
                oData.Columns.Add(csName);
            }
            oData.Columns.TrimExcess();
            // One array is filled for every row and handed to AddRow each time, so the values come
            // from the current step.
            object[] row = new object[iCol];
            while (Sqlite3.sqlite3_step(stmt) == Sqlite3.SQLITE_ROW)
            {
                for (int iCols = 0; iCols < iCol; iCols++)
                {
                    // Each cell is mapped by its stored SQLite type: integers become long, text
                    // becomes string, floats become double, blobs become byte[], and NULL becomes
                    // null.
                    int iType = Sqlite3.sqlite3_column_type(stmt, iCols);
                    // Is the column an INTEGER (Int64) ?
                    if (iType == Sqlite3.SQLITE_INTEGER)
                    {
                        row[iCols] = Sqlite3.sqlite3_column_int64(stmt, iCols);
                    }
                    // Is the column s a TEXT string ?
                    else if (iType == Sqlite3.SQLITE_TEXT)
                    {
                        row[iCols] = Sqlite3.sqlite3_column_text(stmt, iCols);
                    }
                    // Is the column a FLOAT (Double) ?
                    else if (iType == Sqlite3.SQLITE_FLOAT)
                    {
                        row[iCols] = Sqlite3.sqlite3_column_double(stmt, iCols);
                    }
                    else if (iType == Sqlite3.SQLITE_BLOB)
                    {
                        byte[] bt = Sqlite3.sqlite3_column_blob(stmt, iCols);
                        row[iCols] = bt;
                    }
                    else if (iType == Sqlite3.SQLITE_NULL)
                    {
                        row[iCols] = null;
                    }
                }
                oData.AddRow(row);
            }
            // The statement is reset and then finalized. If the reset fails, it is finalized
            // anyway before the exception, so the handle is released on both paths.
            if(Sqlite3.sqlite3_reset(stmt) != 0)
            {
                Sqlite3.sqlite3_finalize(stmt);
                throw new Exception("Error with sqlite3_reset!");
            }
            if(Sqlite3.sqlite3_finalize(stmt) != 0)
            {
     
                throw new Exception("Error with sqlite3_finalize!");
            }

            oData.Rows.TrimExcess();
            return oData;

        }
        public DataTable GetDataTable(string query) {
            return ExecuteQuery(query);
        }

        public DataRow GetDataRow(string query) {
           // Returns the first row of the result, so the query must return at least one row.
           return ExecuteQuery(query).Rows[0];
        }

        /// <summary>
        /// Appends an all-null row and then clears every value of Rows[0]. When the query returned
        /// nothing, that is the added row, giving an empty row with the query's column names. When
        /// it returned rows, the first result row is the one cleared.
        /// </summary>
        public DataRow GetDataRowVuota(string query)
        {
           
            DataTable dt = ExecuteQuery(query);

            object[] row = new object[dt.Columns.Count];

            dt.AddRow(row);
           
            DataRow dw = dt.Rows[0];

            foreach (string key in dw.Keys.ToList())
            {

                dw[key] = null;

            }

            return dw;
        }
        public void ExecuteScript(string script)
        {
            // Splits only on ';' and skips pieces that are blank after trimming. Each piece is
            // passed untrimmed and, unless it holds "$$$", runs as a single statement.
            foreach (var query in script.Split(';'))
            {
                if (!string.IsNullOrEmpty(query.Trim()))
                {
                    ExecuteNonQuery(query);
                }
            }

        }

        public long LastInsertRowId ()
        {
            return _db.LastInsertRowId();
        }

        /// <summary>
        /// Shuffles the row order by giving each row a random position and then sorting on it, and
        /// returns a new table. The rows are sorted on a temporary "rndSortId" column, which is
        /// removed from each row before it is added.
        /// </summary>
        public DataTable RandomizeDataTable(DataTable dt)
        {

            int[] ar_appo = new int[dt.Rows.Count];

            for (int my_j = 0; my_j <= ar_appo.Length - 1; my_j++)
            {
                ar_appo[my_j] = my_j;
            }

            System.Random rnd_generator = new System.Random(DateTime.Now.Millisecond);

            // A Fisher–Yates shuffle of the indices 0..n-1. For n=3, position 2 swaps with a
            // random index 0–2, then position 1 swaps with index 0–1, so each order is equally
            // likely for a given seed.
            for (int my_i = (ar_appo.Length - 1); my_i >= 1; my_i += -1)
            {
                int rnd_pos = rnd_generator.Next(my_i + 1);
                int temp_sort = ar_appo[my_i];
                ar_appo[my_i] = ar_appo[rnd_pos];
                ar_appo[rnd_pos] = temp_sort;
            }

            dt.Columns.Add("rndSortId");

            for (int my_k = 0; my_k <= (dt.Rows.Count - 1); my_k++)
            {
                dt.Rows[my_k]["rndSortId"] = ar_appo[my_k];
            }

            var sortedDT = dt.Rows.OrderBy(pair => pair["rndSortId"]);
            DataTable dtRandom = new DataTable();
            // Copies every column except the last, which is the "rndSortId" column added just
            // above, so the column list matches the rows after the key is removed.
            for (int my_j = 0; my_j <= dt.Columns.Count - 2; my_j++)
            {
                dtRandom.Columns.Add(dt.Columns[my_j]);
            }
            foreach (DataRow dr in sortedDT)
            {
                dr.Remove("rndSortId");
                dtRandom.Rows.Add(dr);
            }

            dtRandom.Rows.TrimExcess();
            return dtRandom;

        }

        
        #region GetDbValue
        /// <summary>
        /// Each overload writes a default into DestVar when the value is DBNull or null. The
        /// sentinels are "" for string, DateTime.MinValue for DateTime, and -2147483648
        /// (Int32.MinValue) for int, long, double, Single and decimal.
        /// </summary>
        public static void GetDbValue(object DbValue, ref string DestVar)
        {

       if (DbValue == System.DBNull.Value || DbValue == null)
       DestVar = "";
       else
       DestVar = DbValue.ToString();
       }

       public static void GetDbValue(object DbValue, ref int DestVar)
       {
        if (DbValue == System.DBNull.Value || DbValue == null)
        DestVar = int.MinValue;
        else
        DestVar = Convert.ToInt32(DbValue);
        }

        public static void GetDbValue(object DbValue, ref long DestVar)
        {

            if (DbValue == System.DBNull.Value || DbValue == null)
            DestVar = int.MinValue;
            else
            DestVar = Convert.ToInt64(DbValue);
        }

        public static void GetDbValue(object DbValue, ref DateTime DestVar)
        {
            if (DbValue == System.DBNull.Value || DbValue == null)
            DestVar = DateTime.MinValue;
            else
            DestVar = Convert.ToDateTime(DbValue);
        }

        public static void GetDbValue(object DbValue, ref double DestVar)
        {
            if (DbValue == System.DBNull.Value || DbValue == null)
            DestVar = Int32.MinValue;
            else
            DestVar = Convert.ToDouble(DbValue);
        }

        public static void GetDbValue(object DbValue, ref Single DestVar)
       {
       if (DbValue == System.DBNull.Value || DbValue == null)
       DestVar = (Single)Int32.MinValue;
       else
       DestVar = Convert.ToSingle(DbValue);
       }

        public static void GetDbValue(object DbValue, ref decimal DestVar)
        {
            if (DbValue == System.DBNull.Value || DbValue == null)
            DestVar = Int32.MinValue;
            else
            DestVar = Convert.ToDecimal(DbValue);
         }

        public static void GetDbValue(object DbValue, ref Boolean DestVar)
        {
            // This overload does no null check; Convert.ToBoolean gives false for null.
            DestVar = Convert.ToBoolean(DbValue);

        }

        public static void GetDbValue(object DbValue, ref int? DestVar)
        {
            if (DbValue == System.DBNull.Value || DbValue == null)
           DestVar = new Nullable<int>();
           else
          DestVar = new Nullable<int>(Convert.ToInt32(DbValue));
        }

        public static void GetDbValue(object DbValue, ref decimal? DestVar)
        {
           if (DbValue == System.DBNull.Value || DbValue == null)
           DestVar = new Nullable<decimal>();
           else
           DestVar = new Nullable<decimal>(Convert.ToDecimal(DbValue));
        }

        public static void GetDbValue(object DbValue, ref double? DestVar)
        {
            if (DbValue == System.DBNull.Value || DbValue == null)
            DestVar = new Nullable<double>();
            else
            DestVar = new Nullable<double>(Convert.ToDouble(DbValue));
         }

        public static void GetDbValue(object DbValue, ref DateTime? DestVar)
        {
            // Empty text is treated as null as well, so an empty string never reaches
            // Convert.ToDateTime.
            if (DbValue == System.DBNull.Value || DbValue == null ||DbValue.ToString() == "")
            DestVar = new Nullable<DateTime>();
            else
            DestVar = new Nullable<DateTime>(Convert.ToDateTime(DbValue));
        }

        public static void GetDbValue(object DbValue, ref bool? DestVar)
        {

            // DBNull becomes false rather than an empty nullable.
            if (DbValue == System.DBNull.Value)
        DestVar = new Nullable<Boolean>(false);
        else
       DestVar = new Nullable<Boolean>(Convert.ToBoolean(DbValue));

    }

          public static void GetDbValue(object DbValue, ref Int64? DestVar)
         {

         if (DbValue == System.DBNull.Value || DbValue == null)
        DestVar = new Nullable<Int64>();
       else
       DestVar = new Nullable<Int64>(Convert.ToInt64(DbValue));

        }

        #endregion

        #region SetDbValue

         /// <summary>
         /// Null and empty strings become DBNull.Value only when NullIfEmpty is true; every other
         /// value, and these values when the flag is false, is returned unchanged.
         /// </summary>
         public static object SetDbValue(object SourceVar, bool NullIfEmpty = false)
         {
          try
          {
    
        

          object objReturn;

          if ((SourceVar == null || (SourceVar is string && SourceVar.ToString() == string.Empty)) && NullIfEmpty)
          objReturn = System.DBNull.Value;
          else
          objReturn = SourceVar;


        return objReturn;
          }

          catch (Exception ex)
          {
          System.Exception ex1 = new System.Exception("SetDbValue Error: " + ex.Message);
          throw ex1;
          }

          }

        #endregion
    }
}
