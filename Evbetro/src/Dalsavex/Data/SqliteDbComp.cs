/*
 * Builds SQL literal text for values that are written into hand-built SQLite statements. Booleans
 * become "1" or "0", numbers become invariant digits, text is quoted with embedded quotes doubled,
 * and dates become quoted ISO-style strings. Nullable inputs become the keyword NULL, so the
 * result can be concatenated straight into a statement.
 */
using System;

namespace Dalsavex.Data {
    [Serializable]
    public class SqliteDbComp : IDBComp
    {

        #region Componenti dello script del database

        public string BoolToDb(int i)
        {
            if (i > 1 & i < 0)
            {
                throw new System.ArgumentException("Il valore " + i + " non è interpretabile come boolean.");
            }
            else
            {
                return i.ToString();
            }
        }

        public string BoolToDb(String str)
        {
            // The comparison ignores case, so "TRUE" and "False" are both accepted; any other text
            // throws ArgumentException.
            if (str.ToLower() == "true")
            {
                return "1";
            }
            else if (str.ToLower() == "false")
            {
                return "0";
            }

            throw new System.ArgumentException("Il valore " + str + " non è interpretabile come boolean.");
        }

        public string BoolToDb(Boolean b)
        {
            if (b)
                return "1";
            else
                return "0";
        }

        /// <summary>
        /// A present value is written as its number without any check, so 5 gives "5"; a missing
        /// value gives NULL.
        /// </summary>
        public string BoolToDb(int? i)
        {
            if (i != null)
            {
                return i.Value.ToString();
            }
            else
            {
                return "NULL";
            }
        }

        /// <summary>
        /// Null or empty input gives the unquoted keyword null. Otherwise the month, day, hour,
        /// minute and second are padded to two digits, so month 3 and day 5 are written as 03 and
        /// 05, and the date is written as 'yyyy-MM-dd', with " HH:mm:ss" added unless noTime is
        /// set.
        /// </summary>
        public string DateTodb(string sData, bool noTime = false)
        {
            string dbData = "null";
            if (sData != null && sData != "")
            {
                DateTime dDate = Convert.ToDateTime(sData);
                if (noTime == true)
                {
                    dbData = "'" + dDate.Year + "-" + dDate.Month.ToString().PadLeft(2, '0') + "-" + dDate.Day.ToString().PadLeft(2 , '0') + "'";
                }
                else
                {
                    dbData = "'" + dDate.Year + "-" + dDate.Month.ToString().PadLeft(2, '0') + "-" + dDate.Day.ToString().PadLeft(2, '0') + " " + dDate.Hour.ToString().PadLeft(2, '0') + ":" + dDate.Minute.ToString().PadLeft(2, '0') + ":" + dDate.Second.ToString().PadLeft(2, '0') + "'";
                }
            }
            return dbData;
        }

        public String NumToDb(int i)
        {
            return i.ToString();
        }

        public String NumToDb(int? i)
        {
            if (i != null)
            {
                return i.Value.ToString();
            }
            else
            {
                return "NULL";
            }
        }

        public String NumToDb(double i)
        {
            // Replaces a comma decimal separator from the current culture with a dot, so 1,5
            // becomes 1.5 as SQL expects.
            return i.ToString().Replace(",", ".");
        }

        public String NumToDb(double? i)
        {
            if (i != null)
            {
                return i.ToString().Replace(",", ".");
            }
            else
            {
                return "NULL";
            }
        }

        public String NumToDb(long i)
        {
            return i.ToString();
        }

        public String NumToDb(long? i)
        {
            if (i != null)
            {
                return i.Value.ToString();
            }
            else
            {
                return "NULL";
            }
        }

        public String TextToDb(String str)
        {
            if (str == null)
            {
                return "NULL";
            }
            else
            {
                // Doubling single quotes keeps the literal closed, so it's becomes 'it''s'.
                return "'" + str.Replace("'", "''") + "'";
            }
        }

        public String ByteToDb(byte[] stream)
        {
            if (stream == null)
            {
                return "NULL";
            }
            else
            {
                return stream.ToString();
            }
        }

        #endregion
    }
}
