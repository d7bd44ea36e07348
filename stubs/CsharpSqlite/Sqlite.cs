// Stand-in di Community.CsharpSqlite (SQLiteDB, SQLiteQuery, Sqlite3): solo quanto chiama Dalsavex.Data.DB,
// passando il lavoro a SQLitePCLRaw (e_sqlite3).
using System;
using SQLitePCL;

namespace Community.CsharpSqlite
{
    public class SQLiteDB
    {
        static SQLiteDB()
        {
            Batteries_V2.Init();
        }

        public sqlite3 db { get; private set; }

        public void Open(string path)
        {
            sqlite3 connessione;
            if (raw.sqlite3_open(path, out connessione) != raw.SQLITE_OK)
            {
                string errore = raw.sqlite3_errmsg(connessione).utf8_to_string();
                connessione.Dispose();
                throw new Exception("Impossibile aprire " + path + ": " + errore);
            }
            db = connessione;
        }

        public void Close()
        {
            if (db != null)
            {
                db.Dispose();
                db = null;
            }
        }

        public sqlite3 Connection()
        {
            return db;
        }

        public long LastInsertRowId()
        {
            return raw.sqlite3_last_insert_rowid(db);
        }
    }

    public class SQLiteQuery
    {
        Sqlite3.Vdbe _stmt;
        SQLiteDB _db;

        public SQLiteQuery(SQLiteDB db, string query)
        {
            _db = db;
            if (Sqlite3.sqlite3_prepare_v2(db.Connection(), query, query.Length, ref _stmt, 0) != Sqlite3.SQLITE_OK)
                throw new Exception(Sqlite3.sqlite3_errmsg(db.Connection()));
        }

        /// <summary> Esegue un passo: true se c'è una riga, false a fine istruzione; un errore solleva un'eccezione </summary>
        public bool Step()
        {
            int rc = Sqlite3.sqlite3_step(_stmt);
            if (rc == Sqlite3.SQLITE_ROW)
                return true;
            if (rc == Sqlite3.SQLITE_DONE)
                return false;
            throw new Exception(Sqlite3.sqlite3_errmsg(_db.Connection()));
        }

        public void Release()
        {
            Sqlite3.sqlite3_finalize(_stmt);
        }
    }

    public static class Sqlite3
    {
        public const int SQLITE_OK = 0;
        public const int SQLITE_ROW = 100;
        public const int SQLITE_DONE = 101;
        public const int SQLITE_INTEGER = 1;
        public const int SQLITE_FLOAT = 2;
        public const int SQLITE_TEXT = 3;
        public const int SQLITE_BLOB = 4;
        public const int SQLITE_NULL = 5;

        /// <summary> Istruzione preparata </summary>
        public class Vdbe
        {
            internal sqlite3_stmt stmt;
        }

        /// <summary> Esegue una o più istruzioni; un errore non solleva eccezioni, se ne restituisce il codice </summary>
        public static int exec(sqlite3 db, string sql, object callback, object arg, int errmsg)
        {
            string errore;
            // The callback and arg are never passed and the error text is discarded. No callback
            // runs per result row, unlike SQLite's sqlite3_exec, which calls it for each row.
            return raw.sqlite3_exec(db, sql, null, null, out errore);
        }

        /// <summary> nByte è ignorato: SQLitePCLRaw converte la stringa intera in UTF-8 </summary>
        public static int sqlite3_prepare_v2(sqlite3 db, string sql, int nByte, ref Vdbe stmt, int tail)
        {
            sqlite3_stmt s;
            int rc = raw.sqlite3_prepare_v2(db, sql, out s);
            stmt = rc == SQLITE_OK ? new Vdbe { stmt = s } : null;
            return rc;
        }

        public static string sqlite3_errmsg(sqlite3 db)
        {
            return raw.sqlite3_errmsg(db).utf8_to_string();
        }

        public static int sqlite3_column_count(Vdbe stmt)
        {
            return raw.sqlite3_column_count(stmt.stmt);
        }

        public static string sqlite3_column_name(Vdbe stmt, int i)
        {
            return raw.sqlite3_column_name(stmt.stmt, i).utf8_to_string();
        }

        public static int sqlite3_column_type(Vdbe stmt, int i)
        {
            return raw.sqlite3_column_type(stmt.stmt, i);
        }

        public static long sqlite3_column_int64(Vdbe stmt, int i)
        {
            return raw.sqlite3_column_int64(stmt.stmt, i);
        }

        public static string sqlite3_column_text(Vdbe stmt, int i)
        {
            return raw.sqlite3_column_text(stmt.stmt, i).utf8_to_string();
        }

        public static double sqlite3_column_double(Vdbe stmt, int i)
        {
            return raw.sqlite3_column_double(stmt.stmt, i);
        }

        public static byte[] sqlite3_column_blob(Vdbe stmt, int i)
        {
            return raw.sqlite3_column_blob(stmt.stmt, i).ToArray();
        }

        public static int sqlite3_step(Vdbe stmt)
        {
            return raw.sqlite3_step(stmt.stmt);
        }

        public static int sqlite3_reset(Vdbe stmt)
        {
            return raw.sqlite3_reset(stmt.stmt);
        }

        public static int sqlite3_finalize(Vdbe stmt)
        {
            return raw.sqlite3_finalize(stmt.stmt);
        }
    }
}
