using System;

namespace Dalsavex.Data
{
    /// <summary> Conversione dei valori in testo SQL per il database (vedi SqliteDbComp) </summary>
    public interface IDBComp
    {
        /// <summary>
        /// Each method returns the value as SQL text ready to place in a statement.
        /// BaseObject.ValoreDb picks the overload by the runtime type.
        /// </summary>
        string BoolToDb(int i);
        string BoolToDb(String str);
        string BoolToDb(Boolean b);
        string BoolToDb(int? i);
        string DateTodb(string sData, bool noTime = false);
        String NumToDb(int i);
        String NumToDb(int? i);
        String NumToDb(double i);
        String NumToDb(double? i);
        String NumToDb(long i);
        String NumToDb(long? i);
        String TextToDb(String str);
        String ByteToDb(byte[] stream);
    }
}
