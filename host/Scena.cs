// L'avvio (host): fa la parte dell'host Unity e niente di più. Mette i componenti del progetto sugli oggetti
// nominati, dichiara i collegamenti dei campi con un altro nome e lo stato iniziale della scena, la avvia
// (Main.Start) e trasforma le righe digitate in quello che fanno i clic e le digitazioni dell'utente.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Calendar = Paroxe.SuperCalendar.Calendar;
using SLS.Widgets.Table;
using UnityEngine;
using UnityEngine.UI;
using ZenFulcrum.EmbeddedBrowser;

namespace Evbetro.Host
{
    /// <summary>
    /// Holds no instances: the tables below drive Avvia, and Orologio is shared by Avvia, Frame and
    /// Attendi. Avvia must run before Esegui, Frame or Attendi so that the clock is running and the
    /// objects exist.
    /// </summary>
    public static class Scena
    {
        // Oggetto -> componenti del progetto, nell'ordine di avvio (i filtri prima: servono al primo Reload)
        private static readonly Dictionary<string, Type[]> Posizionamento = new Dictionary<string, Type[]>
        {
            { "PnlFiltriAperto", new[] { typeof(PnlFiltriApertoManager) } },
            { "AppManager", new[] { typeof(Main), typeof(GameManager), typeof(GUIManager), typeof(TableManager), typeof(IRDAManager), typeof(UnitySerialPort) } },
            { "PanelGrafico", new[] { typeof(ZenFulcrum.EmbeddedBrowser.GraficoManager) } },
            { "PanelLeft/DropdownDevices", new[] { typeof(DropdownDeviceManager) } },
            { "ScrollerController", new[] { typeof(ScrollerController) } },
            { "PanelAggiungiSub", new[] { typeof(PnlAggiungiSub) } },
            { "PanelAggiungiSito", new[] { typeof(PnlAggiungiSito) } },
            { "PanelAggiungiLoc", new[] { typeof(PnlAggiungiLocalita) } },
            { "PanelImpostaLingua", new[] { typeof(PnlImpostaLingua) } },
            { "PanelImpostaUM", new[] { typeof(PnlImpostaUM) } },
            { "PanelImpostaUMDevice", new[] { typeof(PnlImpostaUMDevice) } },
            { "PanelFormatoOra", new[] { typeof(PnlFormatoOra) } },
            { "PanelDataOra", new[] { typeof(PnlDataOra) } },
            { "PanelSincronizza", new[] { typeof(PnlSincronizzaLogbook) } },
            { "PanelCambiaNome", new[] { typeof(SaveNomeDevice) } },
            { "pnlPuntoImmersione", new[] { typeof(PnlPuntoImmersione) } },
            { "PanelBottom", new[] { typeof(PnlBottom) } },
            { "SaveSub", new[] { typeof(SaveSub) } },
            { "SaveSito", new[] { typeof(SaveSito) } },
            { "SaveLocalita", new[] { typeof(SaveLocalita) } },
            { "SaveLingua", new[] { typeof(SaveLingua) } },
            { "SaveUM", new[] { typeof(SaveUM) } },
            { "SaveUMDevice", new[] { typeof(SaveUMDevice) } },
            { "SaveFormatoOra", new[] { typeof(SaveFormatoOra) } },
            { "SaveSosteProfonde", new[] { typeof(SaveSosteProfonde) } },
            { "PrintScreen", new[] { typeof(PrintScreen) } },
        };

        // Campi che puntano a un oggetto con un altro nome, come mostra il codice
        private static readonly Dictionary<string, string> Collegamenti = new Dictionary<string, string>
        {
            { "GameManager.NavGenerale", "btnGenerale" },
            { "GameManager.NavPuntoImmersione", "btnPuntoImmersione" },
            { "GameManager.NavImpostazioni", "btnImpostazioni" },
            { "GameManager.NavNote", "btnNote" },
            { "GameManager.BtnApriFiltri", "btnApriFiltri" },
            { "GameManager.BtnChiudiFiltri", "PnlFiltriAperto/btnChiudiFiltri" },
            { "TableManager.PnlAggiungiSubacqueo", "PanelAggiungiSub" },
            { "TableManager.PnlAggiungiSito", "PanelAggiungiSito" },
            { "PnlAggiungiSub.InputFieldDanPass", "InputFieldDanPassword" },
            { "SaveLocalita.PanelAggiungiLocalita", "PanelAggiungiLoc" },
            { "PnlImpostaUM.ToggleMetriche", "PanelImpostaUM/ToggleMetriche" },
            { "PnlImpostaUM.ToggleImperiali", "PanelImpostaUM/ToggleImperiali" },
            { "PnlImpostaUMDevice.ToggleMetriche", "PanelImpostaUMDevice/ToggleMetriche" },
            { "PnlImpostaUMDevice.ToggleImperiali", "PanelImpostaUMDevice/ToggleImperiali" },
            { "PnlFormatoOra.ToggleFormatoOra", "PanelFormatoOra/ToggleFormatoOra" },
            { "PnlDataOra.btnPulsante", "PanelDataOra/btnPulsante" },
            { "PnlSincronizzaLogbook.btnPulsante", "PanelSincronizza/btnPulsante" },
            { "GraficoManager.NomeSub", "pnlGenerale/txtSubacqueo" },
            { "PnlBottom.If_NomeSub", "pnlGenerale/txtSubacqueo" },
            { "GraficoManager.NomePuntoImmersione", "pnlPuntoImmersione/txtPuntoImmersione" },
            { "GraficoManager.TemperaturaAria", "pnlPuntoImmersione/InputFieldTempAria" },
            { "PrintScreen.temperaturaAria", "pnlPuntoImmersione/InputFieldTempAria" },
            { "GraficoManager.SelectMeteo", "pnlPuntoImmersione/DropdownMeteo" },
            { "PnlPuntoImmersione.SelectMeteo", "pnlPuntoImmersione/DropdownMeteo" },
            { "GraficoManager.SelectVisibilita", "pnlPuntoImmersione/DropdownVisibilita" },
            { "PnlPuntoImmersione.SelectVisibilita", "pnlPuntoImmersione/DropdownVisibilita" },
            { "GraficoManager.SelectCorrente", "pnlPuntoImmersione/DropdownCorrente" },
            { "PnlPuntoImmersione.SelectCorrente", "pnlPuntoImmersione/DropdownCorrente" },
            { "GraficoManager.TestoNote", "pnlNote/InputNote" },
            { "PrintScreen.selDive", "SelectedDiveID" },
            { "PrintScreen.tipoimmersione", "SelectedDiveType" },
            { "PrintScreen.LightGraph", "BrowserGUI_Light" },
            { "PrintScreen.velSalita", "_lblVelocitaRisalita" },
            { "PrintScreen.velDiscesa", "_lblVelocitaDiscesa" },
        };

        // Popup e pannelli che la scena tiene nascosti all'avvio
        private static readonly string[] Inattivi =
        {
            "PanelConferma", "PanelConfermaSynch", "PanelDeviceDisconnesso", "PanelBkg1", "PanelBkg2", "PanelBlocker",
            "TextBlocker", "PanelListaSubacquei", "PanelAggiungiSub", "PanelListaSiti", "PanelAggiungiSito",
            "PanelAggiungiLoc", "PanelImpostaLingua", "PanelImpostaUM", "PanelImpostaUMDevice", "PanelFormatoOra",
            "PanelDataOra", "PanelSincronizza", "PanelCambiaNome", "PanelSosteProfonde", "PanelCredits",
            "PanelIstruzioniAggiornamento", "PanelRimozioneSicura", "PnlSelezionaSub", "PnlSelezionaSito",
            "pnlPuntoImmersione", "BtnReset"
        };

        /// <summary>
        /// Maps each tag to the objects that receive it in Avvia. FindGameObjectsWithTag returns
        /// only active objects, so each group (tabs, cards, bottom buttons, bottom panels) is found
        /// through whichever of its members are shown.
        /// </summary>
        private static readonly Dictionary<string, string[]> Etichette = new Dictionary<string, string[]>
        {
            { "tabs", new[] { "Tab1", "Tab2", "Tab3" } },
            { "schede", new[] { "SchedaLogbook", "SchedaDevice", "SchedaPcSetup" } },
            { "BottomNav", new[] { "btnGenerale", "btnPuntoImmersione", "btnImpostazioni", "btnNote" } },
            { "BottomPanel", new[] { "pnlGenerale", "pnlPuntoImmersione", "pnlImpostazioni", "pnlNote" } },
        };

        /// <summary>
        /// Measures real time since Avvia restarted it. Frame derives every frame's delta from it,
        /// and Attendi sets its deadline on it.
        /// </summary>
        private static readonly Stopwatch Orologio = new Stopwatch();

        /// <summary>Crea la scena e la avvia: Awake dei componenti, poi i primi frame (Main.Start)</summary>
        public static void Avvia()
        {
            Motore.Azzera();
            foreach (var p in Posizionamento)
            {
                // Cerca prefers an active match, then any match. Crea also builds missing parents,
                // so "PanelLeft/DropdownDevices" creates PanelLeft as well. AddComponent calls
                // Attiva only once Motore.Avviato holds, so components placed here get no Awake or
                // OnEnable at this point.
                GameObject go = GameObject.Cerca(p.Key, false) ?? GameObject.Crea(p.Key);
                // Within one object, components are added in array order, so on AppManager Main
                // comes before GameManager and the rest.
                foreach (Type t in p.Value)
                    go.AddComponent(t);
            }
            // Each key is "Type.field" and each value is the object name or path that the field
            // stands for, used where the field name differs from the object name.
            foreach (var c in Collegamenti)
                Motore.NomiCampi[c.Key] = c.Value;
            // Oggetto creates any missing object, so every tagged object exists even if no
            // component refers to it.
            foreach (var e in Etichette)
                foreach (string nome in e.Value)
                    Oggetto(nome).tag = e.Key;

            // Every selection starts at "0". The Text component is added on first GetComponent,
            // because the stub creates missing engine and UI components on demand.
            foreach (string nome in new[] { "SelectedDiveID", "SelectedPuntoImmersione", "SelectedSubacqueo",
                "PanelListaSubacquei/SelectedID", "PanelListaSiti/SelectedID", "PanelListaLocalita/SelectedID" })
                Oggetto(nome).GetComponent<Text>().text = "0";
            // The dive type starts at "-1", unlike the IDs above, which start at "0".
            Oggetto("SelectedDiveType").GetComponent<Text>().text = "-1";
            Oggetto("StatusText").GetComponent<Text>().text = "";
            // All four dive-type filters start switched on.
            foreach (string nome in new[] { "FlagTipoAria", "FlagTipoNitrox", "FlagTipoApnea", "FlagTipoGauge" })
                Oggetto("PnlFiltriAperto/" + nome).GetComponent<Toggle>().isOn = true;
            // The two filter calendars are the range bounds, the lower one fixed and the upper one
            // today. Both are set before onDateChanged is assigned below.
            Oggetto("PnlFiltriAperto/Calendar").GetComponent<Calendar>().DateTime = new DateTime(2017, 1, 1);
            Oggetto("PnlFiltriAperto/Calendar2").GetComponent<Calendar>().DateTime = DateTime.Today;

            // Gli eventi dei widget che la scena collega ai metodi del progetto
            PnlFiltriApertoManager filtri = Oggetto("PnlFiltriAperto").GetComponent<PnlFiltriApertoManager>();
            // The bottom panel receives changes from the start date and start time calendars,
            // which are separate Calendar widgets.
            PnlBottom bottom = Oggetto("PanelBottom").GetComponent<PnlBottom>();
            Oggetto("PnlFiltriAperto/Calendar").GetComponent<Calendar>().onDateChanged = filtri.OnCalendarDateChanged;
            Oggetto("PnlFiltriAperto/Calendar2").GetComponent<Calendar>().onDateChanged = filtri.OnCalendarDateChanged2;
            Oggetto("DataInizio").GetComponent<Calendar>().onDateChanged = bottom.OnCalendarDataInizioChanged;
            Oggetto("OraInizio").GetComponent<Calendar>().onDateChanged = bottom.OnCalendarOraInizioChanged;
            // The dropdown index is ignored. The handler looks the object up again on each change
            // and calls the manager with no arguments.
            Oggetto("PanelLeft/DropdownDevices").GetComponent<Dropdown>().onValueChanged =
                v => Oggetto("PanelLeft/DropdownDevices").GetComponent<DropdownDeviceManager>().DropdownDevicesValueChanged();
            // Each units panel gets its own pair of toggles wired to its own setUM.
            GruppoUM("PanelImpostaUM", Oggetto("PanelImpostaUM").GetComponent<PnlImpostaUM>().setUM);
            GruppoUM("PanelImpostaUMDevice", Oggetto("PanelImpostaUMDevice").GetComponent<PnlImpostaUMDevice>().setUM);

            // This runs before Motore.Avvia, so SetActive only records the flag and returns early:
            // no OnDisable runs for these objects.
            foreach (string nome in Inattivi)
                Oggetto(nome).SetActive(false);

            Motore.Avvia();
            // The clock restarts just before the first frames, so the first delta covers only the
            // frame's own sleep and not the setup above.
            Orologio.Restart();
            // Five frames run, with Main.Start among them, so the coroutines started at launch get
            // to advance.
            Frame(5);
            // Le tendine delle condizioni ci sono prima che si scelga un'immersione: Awake del pannello, che resta nascosto
            Oggetto("pnlPuntoImmersione").SetActive(true);
            // Turning the panel on runs Awake and OnEnable, because the engine is now started.
            // Turning it off runs OnDisable and drops the panel's coroutines.
            Oggetto("pnlPuntoImmersione").SetActive(false);
        }

        // Le due unità del pannello sono un gruppo: accenderne una spegne l'altra e chiama setUM (0 metriche, 1 imperiali)
        private static void GruppoUM(string pannello, Action<int> setUM)
        {
            // Index 0 is metric and index 1 is imperial, matching the value passed to setUM.
            Toggle[] coppia = { Oggetto(pannello + "/ToggleMetriche").GetComponent<Toggle>(), Oggetto(pannello + "/ToggleImperiali").GetComponent<Toggle>() };
            for (int um = 0; um < 2; um++)
            {
                // The toggle at index 1 - um is the other one of the pair, e.g. um 0 gives the
                // imperial toggle.
                Toggle altro = coppia[1 - um];
                // The lambda needs its own copy: a C# for-loop variable is shared across
                // iterations, so capturing um would give 2 to both handlers.
                int valore = um;
                coppia[um].onValueChanged = acceso =>
                {
                    // Turning a toggle off does nothing, so switching off the lit one leaves both
                    // off and setUM uncalled.
                    if (acceso)
                    {
                        // If the other toggle's handler fires on this change, it sees false and
                        // does nothing, so the two handlers do not call each other back and forth.
                        altro.isOn = false;
                        setUM(valore);
                    }
                };
            }
        }

        /// <summary>
        /// Finds or creates, unlike Trova, which throws. It is used for scene setup, where every
        /// named object must exist.
        /// </summary>
        private static GameObject Oggetto(string nome)
        {
            return GameObject.Cerca(nome, false) ?? GameObject.Crea(nome);
        }

        /// <summary>Esegue n frame</summary>
        public static void Frame(int n)
        {
            for (int i = 0; i < n; i++)
            {
                // The delta passed to Motore.Frame is the clock minus the engine time. For
                // example, Tempo 2.000 with the clock at 2.007 gives 0.007. Time spent waiting for
                // input between commands therefore lands in the next frame's delta.
                float prima = Motore.Tempo;
                // The sleep keeps every delta above zero, so work that counts elapsed time always
                // moves forward.
                Thread.Sleep(5);
                Motore.Frame((float)Orologio.Elapsed.TotalSeconds - prima);
            }
        }

        /// <summary>Esegue frame per il tempo dato</summary>
        public static void Attendi(double secondi)
        {
            // The deadline is measured on the real clock. A zero or negative value runs no frames
            // here, though Esegui still runs its three. Each frame sleeps at least 5 ms, so a wait
            // of 0.1 runs about 20 frames or fewer.
            TimeSpan fine = Orologio.Elapsed + TimeSpan.FromSeconds(secondi);
            while (Orologio.Elapsed < fine)
                Frame(1);
        }

        public static void Esci()
        {
            Motore.Esci();
        }

        /// <summary>
        /// Esegue una riga: "oggetto Componente.Metodo [argomenti]" (un clic), "oggetto = valore" (digitazione
        /// o scelta), "oggetto ?" (stato), "wait secondi". Restituisce quello che va stampato.
        /// </summary>
        public static string Esegui(string riga)
        {
            // Esegui tests the forms in order: wait, then "?", then "=", then a dotted call. The
            // first that matches wins.
            List<string> parti = Dividi(riga);
            string risposta = "";
            // A blank line returns "" without running any frames.
            if (parti.Count == 0)
                return risposta;
            // "wait" is only taken with exactly one argument. Parsing uses the invariant culture,
            // where a comma is a thousands separator, so "0,5" waits 5 seconds. "wait" alone has
            // no second part and is rejected.
            if (parti[0] == "wait" && parti.Count == 2)
                Attendi(double.Parse(parti[1], CultureInfo.InvariantCulture));
            else if (parti.Count >= 2 && parti[1] == "?")
                risposta = Stato(Trova(parti[0]));
            else if (parti.Count >= 2 && parti[1] == "=")
                Imposta(Trova(parti[0]), riga.Substring(riga.IndexOf('=') + 1).Trim());
            else if (parti.Count >= 2 && parti[1].Contains('.'))
                Clic(Trova(parti[0]), parti[1], parti.Skip(2).ToList());
            else
                throw new ArgumentException("comando non riconosciuto: " + riga);
            // Three frames follow every command, including "?". The state reported is therefore
            // read before those frames.
            Frame(3);
            return risposta;
        }

        private static GameObject Trova(string nome)
        {
            // Unlike Oggetto, it never creates an object: a misspelt name throws, and Program
            // prints the message.
            GameObject go = GameObject.Cerca(nome, false);
            if (go == null)
                throw new ArgumentException("oggetto inesistente: " + nome);
            return go;
        }

        /// <summary>
        /// Splits on whitespace outside double quotes. The quotes themselves are dropped, and a
        /// quote starts a part even when empty, so `a "b c" ""` gives a, "b c" and an empty string.
        /// The space appended to the line flushes the last part.
        /// </summary>
        private static List<string> Dividi(string riga)
        {
            List<string> parti = new List<string>();
            StringBuilder sb = null;
            bool virgolette = false;
            foreach (char c in riga.Trim() + " ")
            {
                if (c == '"')
                {
                    virgolette = !virgolette;
                    sb = sb ?? new StringBuilder();
                }
                else if (char.IsWhiteSpace(c) && !virgolette)
                {
                    if (sb != null)
                        parti.Add(sb.ToString());
                    sb = null;
                }
                else
                    (sb = sb ?? new StringBuilder()).Append(c);
            }
            return parti;
        }

        private static void Clic(GameObject go, string chiamata, List<string> argomenti)
        {
            // The component is matched by its simple type name, with no namespace. The first
            // component with that name on the object is used.
            string tipo = chiamata.Substring(0, chiamata.LastIndexOf('.'));
            string metodo = chiamata.Substring(chiamata.LastIndexOf('.') + 1);
            Component c = go.Componenti.FirstOrDefault(x => x.GetType().Name == tipo);
            if (c == null)
                throw new ArgumentException(go.name + " non ha il componente " + tipo);
            MethodInfo mi = null;
            // Each step looks at methods declared on one type only, starting from the runtime
            // type, so a method on a derived type is found before one on its base. Private methods
            // count too. Among overloads with the same number of parameters, the first one
            // reflection returns is used.
            for (Type t = c.GetType(); t != null && mi == null; t = t.BaseType)
                mi = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == metodo && Adatto(m.GetParameters(), argomenti.Count));
            if (mi == null)
                throw new ArgumentException(tipo + " non ha il metodo " + metodo + " con " + argomenti.Count + " argomenti");
            ParameterInfo[] pi = mi.GetParameters();
            object[] valori = new object[pi.Length];
            for (int i = 0; i < pi.Length; i++)
            {
                // A params parameter receives all the remaining words as a string array. For M(int
                // a, params string[] r) with "1 x y", a is 1 and r is {"x","y"}; with "1" alone, r
                // is empty.
                if (pi[i].GetCustomAttribute<ParamArrayAttribute>() != null)
                    valori[i] = argomenti.Skip(i).ToArray();
                else
                    valori[i] = Valore(argomenti[i], pi[i].ParameterType);
            }
            Motore.Invoca(c, mi, valori);
        }

        private static bool Adatto(ParameterInfo[] pi, int n)
        {
            bool variabili = pi.Length > 0 && pi[pi.Length - 1].GetCustomAttribute<ParamArrayAttribute>() != null;
            // With params, at least the fixed parameters are needed. Otherwise the count must
            // match exactly: for (int, params string[]), counts 1, 2 and 3 all fit, and 0 does
            // not.
            return variabili ? n >= pi.Length - 1 : n == pi.Length;
        }

        private static object Valore(string testo, Type tipo)
        {
            // A GameObject argument is a name looked up with Trova, so it must already exist.
            if (tipo == typeof(GameObject))
                return Trova(testo);
            if (tipo == typeof(string))
                return testo;
            // Enum.Parse is case-sensitive here and also accepts the numeric value.
            if (tipo.IsEnum)
                return Enum.Parse(tipo, testo);
            if (tipo == typeof(DateTime))
                return DateTime.Parse(testo, CultureInfo.InvariantCulture);
            // Everything else goes through ChangeType with the invariant culture, so "1.5"
            // converts to a float and "true" or "True" to a bool.
            return Convert.ChangeType(testo, tipo, CultureInfo.InvariantCulture);
        }

        private static void Imposta(GameObject go, string valore)
        {
            // Componenti lists only the components already on the object, so these checks add
            // nothing. A calendar wins over a dropdown, which wins over a toggle; an object with
            // none of these gets its InputField text set.
            Calendar calendario = go.Componenti.OfType<Calendar>().FirstOrDefault();
            Dropdown tendina = go.Componenti.OfType<Dropdown>().FirstOrDefault();
            Toggle interruttore = go.Componenti.OfType<Toggle>().FirstOrDefault();
            if (calendario != null)
                calendario.DateTime = DateTime.ParseExact(valore, new[] { "yyyy-MM-dd", "yyyy-MM-dd HH:mm" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
            else if (tendina != null)
                tendina.value = int.Parse(valore);
            else if (interruttore != null)
                interruttore.isOn = bool.Parse(valore);
            else
                go.GetComponent<InputField>().text = valore;
        }

        /// <summary>Una riga con lo stato dell'oggetto e dei suoi widget (più una riga per riga di tabella o lista)</summary>
        public static string Stato(GameObject go)
        {
            // activeInHierarchy is used, so an object under a hidden parent is reported as
            // inactive even when its own flag is on.
            StringBuilder sb = new StringBuilder(go.Percorso + (go.activeInHierarchy ? " attivo" : " inattivo"));
            foreach (Component c in go.Componenti)
            {
                // Widgets are reported in the order they sit on the object. A Browser shows only
                // its last call. Table rows and logbook entries each get an indented line, and the
                // selected dive is marked "* ".
                if (c is Text)
                    sb.Append(" testo=\"" + ((Text)c).text + "\"");
                else if (c is Dropdown)
                    sb.Append(" valore=" + ((Dropdown)c).value + " opzioni=[" + string.Join("|", ((Dropdown)c).options.Select(o => o.text)) + "]");
                else if (c is Toggle)
                    sb.Append(" attivato=" + ((Toggle)c).isOn);
                else if (c is Calendar)
                    sb.Append(" data=" + ((Calendar)c).DateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
                else if (c is OnlineMaps)
                    sb.Append(" " + c);
                else if (c is Browser && ((Browser)c).Chiamate.Count > 0)
                    sb.Append(Environment.NewLine + "  " + ((Browser)c).Chiamate.Last());
                else if (c is Table)
                    foreach (string r in ((Table)c).Righe())
                        sb.Append(Environment.NewLine + "  " + r);
                else if (c is ScrollerController)
                    foreach (LogbookData d in ((ScrollerController)c).Elenco)
                        sb.Append(Environment.NewLine + "  " + (d.Selected ? "* " : "") + d.DataImmersione + " | " + d.TipoImmersione
                            + " | " + d.NomeSubImmersione + " | " + d.NomeSitoImmersione);
            }
            return sb.ToString();
        }
    }
}
