-- Database fornito con Evbetro: schema e righe iniziali. La build ne ricava dati.db con la CLI sqlite3
-- (sqlite3 dati.db < dati.sql); Main.cs lo copia nella cartella dei dati al primo avvio.
-- L'ordine delle colonne delle tabelle salvate da GUIManager.DBToJson è quello delle sue SELECT: il ripristino
-- (CrtnRestore) inserisce i valori per posizione.
-- Niente NULL dove il backup chiama ToString(): le colonne hanno un valore di default e "NOT NULL ON CONFLICT
-- REPLACE" mette quel default anche al posto di un NULL scritto esplicitamente (DB.SetDbValue(valore, true)).

CREATE TABLE ConfigEvbetroUCI (
    ID INTEGER PRIMARY KEY,
    ID_Lingua INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    UM INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    Versione TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '',
    VersionNumber NUMERIC NOT NULL ON CONFLICT REPLACE DEFAULT 0
);
INSERT INTO ConfigEvbetroUCI (ID, ID_Lingua, UM, Versione, VersionNumber) VALUES (1, 2, 0, '1.0.3', 103);

CREATE TABLE Lingue (
    ID INTEGER PRIMARY KEY,
    lingua TEXT NOT NULL ON CONFLICT REPLACE DEFAULT ''
);
INSERT INTO Lingue (ID, lingua) VALUES (1, 'Italiano');
INSERT INTO Lingue (ID, lingua) VALUES (2, 'English');
INSERT INTO Lingue (ID, lingua) VALUES (3, 'Français');
INSERT INTO Lingue (ID, lingua) VALUES (4, 'Deutsch');
INSERT INTO Lingue (ID, lingua) VALUES (5, 'Español');
INSERT INTO Lingue (ID, lingua) VALUES (6, 'Chinese');

CREATE TABLE nazioni (
    ID INTEGER PRIMARY KEY,
    Nazione TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '',
    Continente TEXT NOT NULL ON CONFLICT REPLACE DEFAULT ''
);
INSERT INTO nazioni (ID, Nazione, Continente) VALUES (1, 'Italia', 'Europa');
INSERT INTO nazioni (ID, Nazione, Continente) VALUES (2, 'Francia', 'Europa');
INSERT INTO nazioni (ID, Nazione, Continente) VALUES (3, 'Spagna', 'Europa');
INSERT INTO nazioni (ID, Nazione, Continente) VALUES (4, 'Croazia', 'Europa');
INSERT INTO nazioni (ID, Nazione, Continente) VALUES (5, 'Grecia', 'Europa');
INSERT INTO nazioni (ID, Nazione, Continente) VALUES (6, 'Egitto', 'Africa');
INSERT INTO nazioni (ID, Nazione, Continente) VALUES (7, 'Maldive', 'Asia');
INSERT INTO nazioni (ID, Nazione, Continente) VALUES (8, 'Messico', 'America');

-- Località, siti e subacquei hanno la riga segnaposto ID 0 ("nessuno"), che il ripristino conserva
CREATE TABLE Localita (
    ID INTEGER PRIMARY KEY,
    ID_Nazione INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    nome_localita TEXT NOT NULL ON CONFLICT REPLACE DEFAULT ''
);
INSERT INTO Localita (ID, ID_Nazione, nome_localita) VALUES (0, 0, '');

CREATE TABLE Siti (
    ID INTEGER PRIMARY KEY,
    ID_Localita INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    nome_sito TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '',
    latitudine TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '',
    longitudine TEXT NOT NULL ON CONFLICT REPLACE DEFAULT ''
);
INSERT INTO Siti (ID, ID_Localita, nome_sito, latitudine, longitudine) VALUES (0, 0, '', '', '');

CREATE TABLE Subacquei (
    ID INTEGER PRIMARY KEY,
    nome TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '',
    cognome TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '',
    Dan_ID TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '',
    Dan_Password TEXT NOT NULL ON CONFLICT REPLACE DEFAULT ''
);
INSERT INTO Subacquei (ID, nome, cognome, Dan_ID, Dan_Password) VALUES (0, '', '', '', '');

CREATE TABLE Device (
    ID INTEGER PRIMARY KEY,
    model_type INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    fw_version TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '',
    serial_number TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '',
    name TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '',
    ultima_sincronizzazione TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '',
    NomeSub TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '',
    Dan_ID TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '',
    Dan_Password TEXT NOT NULL ON CONFLICT REPLACE DEFAULT ''
);

-- Immersioni: ID_Device è testo (le prime versioni vi scrivevano il numero di serie, vedi Installazione)
CREATE TABLE FreeDive (
    ID INTEGER PRIMARY KEY,
    ProgressiveNumber INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    DiveType INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    DiveStart TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '',
    DiveLenghtTicks INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    Weather INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    AirTemperature REAL NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    Current INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    Visibility INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    Note TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '',
    ID_Subacqueo INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    ID_Sito INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    ID_Device TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '',
    NomeSub TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '',
    TotalElapsedSeconds INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0
);

CREATE TABLE FreeProfilePoint (
    ID INTEGER PRIMARY KEY,
    ID_FreeDive INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    Sequence INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    Depth REAL NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    Temperature REAL NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    TimeTicks INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    ElapsedSeconds INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0
);

CREATE TABLE GaugeDive (
    ID INTEGER PRIMARY KEY,
    ProgressiveNumber INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    DiveType INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    DiveStart TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '',
    DiveLenghtTicks INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    Weather INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    AirTemperature REAL NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    Current INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    Visibility INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    Note TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '',
    ID_Subacqueo INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    ID_Sito INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    ID_Device TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '',
    NomeSub TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '',
    TotalElapsedSeconds INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0
);

CREATE TABLE GaugeProfilePoint (
    ID INTEGER PRIMARY KEY,
    ID_GaugeDive INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    Sequence INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    Depth REAL NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    Temperature REAL NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    TimeTicks INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    ElapsedSeconds INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0
);

CREATE TABLE ScubaDive (
    ID INTEGER PRIMARY KEY,
    ProgressiveNumber INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    DiveType INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    DiveStart TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '',
    DiveLenghtTicks INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    Weather INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    AirTemperature REAL NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    Current INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    Visibility INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    CNSStart INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    Rgbm_Enne INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    LvlAltitudine INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    LvlSafetyFactor INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    DeepStopEnabled INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    MixPercOssigenoSerialize TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '',
    MixPPO2MaxSerialize TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '',
    SurfaceTimeTicks INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    PMaxPrecedente INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    PTissueStartSerialize TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '',
    Note TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '',
    ID_Subacqueo INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    ID_Sito INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    ID_Device TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '',
    NomeSub TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '',
    TotalElapsedSeconds INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    StopMode INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    DecoStopViolation INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    DecoStopTempViolation INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    StartSpeedFactorAlarmStatus INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0
);

CREATE TABLE ScubaProfilePoint (
    ID INTEGER PRIMARY KEY,
    ID_ScubaDive INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    Sequence INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    Depth REAL NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    Temperature REAL NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    TimeTicks INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    GasInUse INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    ElapsedSeconds INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0
);

-- Condizioni dell'immersione: una colonna per lingua, col nome della prima parola della lingua
-- (PnlPuntoImmersione, PrintScreen); la riga 0 è "non indicato"
CREATE TABLE WeatherCondition (
    ID INTEGER PRIMARY KEY,
    Italian TEXT DEFAULT '', English TEXT DEFAULT '', French TEXT DEFAULT '',
    German TEXT DEFAULT '', Spanish TEXT DEFAULT '', Chinese TEXT DEFAULT ''
);
INSERT INTO WeatherCondition VALUES (0, '', '', '', '', '', '');
INSERT INTO WeatherCondition VALUES (1, 'Sereno', 'Sunny', 'Ensoleillé', 'Sonnig', 'Soleado', '晴朗');
INSERT INTO WeatherCondition VALUES (2, 'Nuvoloso', 'Cloudy', 'Nuageux', 'Bewölkt', 'Nublado', '阴天');
INSERT INTO WeatherCondition VALUES (3, 'Piovoso', 'Rainy', 'Pluvieux', 'Regnerisch', 'Lluvioso', '雨天');
INSERT INTO WeatherCondition VALUES (4, 'Nebbioso', 'Foggy', 'Brumeux', 'Neblig', 'Brumoso', '有雾');
INSERT INTO WeatherCondition VALUES (5, 'Notte', 'Night', 'Nuit', 'Nacht', 'Noche', '晚');

CREATE TABLE CurrentCondition (
    ID INTEGER PRIMARY KEY,
    Italian TEXT DEFAULT '', English TEXT DEFAULT '', French TEXT DEFAULT '',
    German TEXT DEFAULT '', Spanish TEXT DEFAULT '', Chinese TEXT DEFAULT ''
);
INSERT INTO CurrentCondition VALUES (0, '', '', '', '', '', '');
INSERT INTO CurrentCondition VALUES (1, 'Nessuna', 'None', 'Aucun', 'Keine', 'Ninguna', '毫不');
INSERT INTO CurrentCondition VALUES (2, 'Debole', 'Light', 'Faible', 'Leicht', 'Ligera', '轻');
INSERT INTO CurrentCondition VALUES (3, 'Media', 'Medium', 'Moyen', 'Mittel', 'Media', '中等');
INSERT INTO CurrentCondition VALUES (4, 'Forte', 'Strong', 'Fort', 'Stark', 'Fuerte', '长处');

CREATE TABLE VisibilityCondition (
    ID INTEGER PRIMARY KEY,
    Italian TEXT DEFAULT '', English TEXT DEFAULT '', French TEXT DEFAULT '',
    German TEXT DEFAULT '', Spanish TEXT DEFAULT '', Chinese TEXT DEFAULT ''
);
INSERT INTO VisibilityCondition VALUES (0, '', '', '', '', '', '');
INSERT INTO VisibilityCondition VALUES (1, 'Nessuna', 'None', 'Nulle', 'Keine', 'Ninguna', '毫不');
INSERT INTO VisibilityCondition VALUES (2, 'Scarsa', 'Poor', 'Faible', 'Schlecht', 'Escasa', '差');
INSERT INTO VisibilityCondition VALUES (3, 'Buona', 'Good', 'Bonne', 'Gut', 'Buena', '好');
INSERT INTO VisibilityCondition VALUES (4, 'Ottima', 'Excellent', 'Excellente', 'Ausgezeichnet', 'Excelente', '佳');
