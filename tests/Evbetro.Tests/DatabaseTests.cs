/*
 * Checks the data layer against a fresh copy of the shipped dati.db: saving, reloading, updating
 * and deleting a diver; reading NULL columns; migrating an old schema with
 * Installazione.UpdateDatabase; running a $$$-separated script; and a JSON round trip of
 * DataTable. Each test gets its own copy of the file, so writes never reach the shipped one. The
 * class is in the "Globals" collection because the migration test sets the static
 * Globals.LocalFolder and Globals.Db, so xUnit must not run it in parallel with other tests of
 * that collection.
 */
using System;
using System.IO;
using System.Linq;
using Dalsavex.Data;
using Evbetro;
using Evbetro.Data;
using Newtonsoft.Json;
using Xunit;

namespace Evbetro.Tests
{
    /// <summary> Lo strato del database sul dati.db fornito (creato da dati.sql nella build) </summary>
    [Collection("Globals")]
    public class DatabaseTests
    {
        /// <summary> Copia di dati.db in una cartella temporanea (con separatore finale, come Globals.LocalFolder) </summary>
        private static string NuovaCartella()
        {
            // The trailing separator lets callers append the file name by plain concatenation, as
            // with cartella + "dati.db".
            string cartella = Path.Combine(Path.GetTempPath(), "evbetro-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(cartella);
            File.Copy(Path.Combine(AppContext.BaseDirectory, "StreamingAssets", "dati.db"), cartella + "dati.db");
            return cartella;
        }

        /// <summary>
        /// Open and Close wrap each query, and finally closes the connection even when the SQL
        /// fails.
        /// </summary>
        private static DataTable Query(DB db, string sql)
        {
            db.Open();
            try { return db.GetDataTable(sql); }
            finally { db.Close(); }
        }

        [Fact]
        public void SubacqueoNuovoPrendeIdSiRileggeSiAggiornaESiCancella()
        {
            DB db = new DB(NuovaCartella() + "dati.db");
            Subacqueo sub = new Subacqueo(db) { msnome = "Anna", mscognome = "Rossi" };
            // A first Save inserts the row and gives it a positive ID.
            sub.Save();
            Assert.True(sub.mnID > 0);

            Subacqueo letto = new Subacqueo(sub.mnID, db);
            Assert.Equal("Rossi", letto.mscognome);

            // The apostrophe checks that the value is quoted correctly in the UPDATE.
            letto.mscognome = "D'Amico";
            letto.Save();
            // Two rows, the placeholder row 0 already in dati.db and this diver, show that the
            // second Save updated the row instead of adding one.
            Assert.Equal(2, Query(db, "SELECT ID FROM Subacquei").Rows.Count);
            Assert.Equal("D'Amico", new Subacqueo(sub.mnID, db).mscognome);

            letto.Delete();
            // Loading an ID that no longer exists leaves mnID at int.MinValue instead of throwing.
            Assert.Equal(int.MinValue, new Subacqueo(sub.mnID, db).mnID);

            // una colonna NULL si legge vuota, non zero
            object nullo = Query(db, "SELECT NULL AS n")[0]["n"];
            // Every variable starts at 1, so a value that GetDbValue leaves unchanged would make
            // the assertions fail.
            int? intero = 1; long? lungo = 1; decimal? dec = 1; double? reale = 1; double d = 1;
            DB.GetDbValue(nullo, ref intero);
            DB.GetDbValue(nullo, ref lungo);
            DB.GetDbValue(nullo, ref dec);
            DB.GetDbValue(nullo, ref reale);
            DB.GetDbValue(nullo, ref d);
            Assert.False(intero.HasValue || lungo.HasValue || dec.HasValue || reale.HasValue);
            // A plain double cannot be null, so NULL becomes int.MinValue.
            Assert.Equal(int.MinValue, d);
        }

        [Fact]
        public void UpdateDatabaseAggiornaUnDatabaseVecchio()
        {
            // UpdateDatabase works on Globals.Db and not on a parameter, so the globals must point
            // at the copy first.
            Globals.LocalFolder = NuovaCartella();
            Globals.Db = new DB(Globals.LocalFolder + Globals.DBName);
            DB db = Globals.Db;
            // Il database di una versione vecchia: senza colonne Versione, senza cinese, tessuti non scalati
            string[] vecchio =
            {
                "ALTER TABLE ConfigEvbetroUCI DROP COLUMN Versione",
                "ALTER TABLE ConfigEvbetroUCI DROP COLUMN VersionNumber",
                "ALTER TABLE WeatherCondition DROP COLUMN Chinese",
                "ALTER TABLE CurrentCondition DROP COLUMN Chinese",
                "ALTER TABLE VisibilityCondition DROP COLUMN Chinese",
                "DELETE FROM Lingue WHERE ID = 6",
                "INSERT INTO Device (ID, serial_number) VALUES (3, '12345')",
                "INSERT INTO ScubaDive (ID, PTissueStartSerialize, ID_Device) VALUES (1, '0,75;1', '12345')",
            };
            db.Open();
            foreach (string sql in vecchio)
                db.ExecuteNonQuery(sql);
            db.Close();

            // Re-adds what is missing and converts the old values.
            Installazione.UpdateDatabase();

            DataRow config = Query(db, "SELECT Versione, VersionNumber FROM ConfigEvbetroUCI")[0];
            Assert.Equal(Globals.Versione, config["Versione"]);
            Assert.Equal(Globals.VersionNumber.ToString(), config["VersionNumber"].ToString());
            DataRow immersione = Query(db, "SELECT PTissueStartSerialize, ID_Device FROM ScubaDive")[0];
            // The old tissue text uses a decimal comma and values in units of one; after migration
            // each is scaled by 16384: 0,75 gives 12288 and 1 gives 16384.
            Assert.Equal("12288;16384", immersione["PTissueStartSerialize"]);
            // The device serial '12345' stored in ID_Device is replaced by that device's ID, 3.
            Assert.Equal("3", immersione["ID_Device"]);
            // The deleted language row 6 is inserted again, and the Chinese columns come back with
            // their texts.
            Assert.Equal("Chinese", Query(db, "SELECT lingua FROM Lingue WHERE ID = 6")[0]["lingua"]);
            Assert.Equal("晴朗", Query(db, "SELECT Chinese FROM WeatherCondition WHERE ID = 1")[0]["Chinese"]);
            Assert.Equal("中等", Query(db, "SELECT Chinese FROM CurrentCondition WHERE ID = 3")[0]["Chinese"]);
            Assert.Equal("佳", Query(db, "SELECT Chinese FROM VisibilityCondition WHERE ID = 4")[0]["Chinese"]);
            // miscele vuote nella riga, tessuti vuoti in un'immersione nuova: array vuoti
            ScubaDive letta = new ScubaDive(1, db);
            // Mix columns left empty in the row are read as empty arrays, not null.
            Assert.Empty(letta.MixPercOssigeno);
            Assert.Empty(letta.MixPPO2Max);
            Assert.Empty(new ScubaDive(db).PTissueStart);
        }

        [Fact]
        public void BloccoConDollariSaltaLeIstruzioniSbagliate()
        {
            // The script format is statements separated by $$$, each run on its own.
            DB db = new DB(NuovaCartella() + "dati.db");
            db.Open();
            // come il ripristino di GUIManager: valori tra virgolette doppie, la riga segnaposto 0 già presente
            db.ExecuteNonQuery("INSERT INTO \"Subacquei\" values(\"0\",\"\",\"\",\"\",\"\")\n$$$" +
                "INSERT INTO Inesistente VALUES (1)$$$" +
                "INSERT INTO \"Subacquei\" values(\"7\",\"Mario\",\"Bianchi\",\"\",\"\")\n$$$");
            db.Close();

            DataTable dt = Query(db, "SELECT ID, nome FROM Subacquei ORDER BY ID");
            // The duplicate row 0 and the insert into a missing table fail but are skipped, and
            // the insert of 7 after them still runs.
            Assert.Equal(new long[] { 0, 7 }, dt.Rows.Select(r => (long)r["ID"]));
            Assert.Equal("Mario", dt[1]["nome"]);
            // Assert.Throws requires exactly Exception, not a subclass, for an unknown column.
            Assert.Throws<Exception>(() => { db.Open(); try { db.GetDataTable("SELECT Nulla FROM Subacquei"); } finally { db.Close(); } });
        }

        [Fact]
        public void DataTablePassaPerJsonConColonneEValori()
        {
            DataTable dt = new DataTable();
            dt.Columns.AddRange(new[] { "nome", "ID", "quota" });
            // 5L and 2.5 check that a long and a double keep their types through JSON.
            object[] riga = { "Sito A", 5L, 2.5 };
            dt.AddRow(riga);
            // Changing the array after the first AddRow must not change row 0, so AddRow has to
            // keep its own copy of the values.
            riga[0] = "Sito B";
            dt.AddRow(riga);

            DataTable letta = JsonConvert.DeserializeObject<DataTable>(JsonConvert.SerializeObject(dt));

            // Column order survives the round trip, and each row's keys follow that same order.
            Assert.Equal(dt.Columns, letta.Columns);
            Assert.Equal(dt.Columns, letta[1].Keys);
            Assert.Equal(new object[] { "Sito A", 5L, 2.5 }, letta[0].Values);
            Assert.Equal("Sito B", letta[1]["nome"]);
            // Reading a column the table lacks gives null instead of throwing.
            Assert.Null(letta[1]["Versione"]);
        }
    }
}
