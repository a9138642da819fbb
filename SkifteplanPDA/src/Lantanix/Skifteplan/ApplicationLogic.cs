/*
 * Holds the application's DataSet, whose structure comes from SkifteplanDataSet.xsd in the given
 * folder, and gives named access to its tables, ID generation, lookups and settings. The
 * constructor only sets up a FileTriggerCE watching skifteplan.xml. ReadSchema must run before any
 * table accessor or lookup, because until then the dataset field is null. Any row change, pending
 * change or deletion in any table raises OnDatasetIsDirty. File updates reported by the trigger
 * are relayed as OnFileUpdated, and the trigger only checks when the host calls Execute. Combo
 * names resolve through ComboValues to ComboValuesItem, and the results are kept in a hashtable.
 * Settings are stored in Config under the component's Name.
 */
using System;
using System.Collections;
using System.Data;
using Garnovia;
using Garnovia.Components;

namespace Lantanix.Skifteplan
{
    /// <summary>
    /// The core logic of the skifteplanapplication.
    /// </summary>
    public class ApplicationLogic : Component
    {
        /// <summary>
        /// Stays null until ReadSchema runs, so every accessor below fails if it is used before
        /// then.
        /// </summary>
        private System.Data.DataSet dataset;
        private string path;
        /// <summary>
        /// Watches skifteplan.xml under path; its update callback is turned into the public
        /// OnFileUpdated event.
        /// </summary>
        private Garnovia.Components.FileTriggerCE fileTrigger;

        // Buffer that stores results from ShortNameByValue and LongNameByValue
        Hashtable comboNameLookup = new Hashtable();

        /// <summary>
        /// Only records the path and wires the file trigger; no schema or data is loaded here.
        /// </summary>
        public ApplicationLogic(string name, string path)
            : base(name)
        {
            this.path = path;

            fileTrigger = new Garnovia.Components.FileTriggerCE("FILETRIGGER", path, "skifteplan.xml", Interval.Insert);
            fileTrigger.OnFileUpdated += new Garnovia.Components.FileTriggerCE.FileFoundEventHandler(fileTrigger_OnFileUpdated);
        }

        /// <summary>
        /// Replaces dataset with a new one built from the schema and attaches handlers to its
        /// tables; tables of an earlier dataset keep their own handlers.
        /// </summary>
        public void ReadSchema()
        {
            CreateDataSet(path);

            foreach (DataTable dt in dataset.Tables)
            {
                // Let us listen for changes in the dataset
                dt.RowChanging += new DataRowChangeEventHandler(table_RowChanged);
                // RowChanging and RowChanged both fire for a single edit, so OnDatasetIsDirty is
                // raised at least twice per change; RowDeleted covers deletions.
                dt.RowChanged += new DataRowChangeEventHandler(table_RowChanged);
                dt.RowDeleted += new DataRowChangeEventHandler(table_RowChanged);
            }
        }

        /// <summary>
        /// Reads only the table structure and relations; no rows are loaded.
        /// </summary>
        void CreateDataSet(string path)
        {
            dataset = new DataSet();

            // Read XML schema
            string fileName = System.IO.Path.Combine(path, "SkifteplanDataSet.xsd");
            dataset.ReadXmlSchema(fileName);
        }

        public override System.Data.DataSet InternalDataSet
        {
            get { return dataset; }
        }

        public string[] TableNames
        {
            get
            {
                // The array follows the index order of dataset.Tables.
                string[] names = new string[dataset.Tables.Count];

                for (int i = 0; i < dataset.Tables.Count; i++)
                {
                    names[i] = dataset.Tables[i].TableName;
                }

                return names;
            }
        }

        public event EventHandler OnDatasetIsDirty;

        /// <summary>
        /// Returns a detached copy: Clone copies the schema and table name, and ImportRow copies
        /// rows with their row state, so edits reach the dataset only through SaveChildRecords. For
        /// IDs {3,7} the filter is " SkifteID = 3 or SkifteID = 7"; an empty array leaves the
        /// filter empty, and Select then returns every row.
        /// </summary>
        public System.Data.DataTable GetChildRecords(int[] skifteID, string tableName)
        {
            DataTable dt = dataset.Tables[tableName].Clone();

            string where = "";
            foreach (int i in skifteID)
            {
                if (where != "")
                    where += " or";
                where += " SkifteID = " + i.ToString();
            }

            DataRow[] rows = dataset.Tables[tableName].Select(where);

            foreach (DataRow row in rows)
            {
                dt.ImportRow(row);
            }

            return dt;
        }

        /// <summary>
        /// Will be issued from the main program when the inbox is manually
        /// refreshed.
        /// </summary>
        public void UpdateFileTrigger(string filePath)
        {
            fileTrigger.UpdateFileInfo(filePath);
        }

        /// <summary>
        /// Merges a table returned by GetChildRecords back into the master table with the same
        /// TableName, matching rows by ID. Unchanged rows are skipped, and the changes made here
        /// raise OnDatasetIsDirty through the table handlers.
        /// </summary>
        public void SaveChildRecords(int[] skifteID, System.Data.DataTable childRecords)
        {
            string tableName = childRecords.TableName;

            // delete marked rows, add new rows and update changed rows
            DataRow[] rowsToDelete;
            {
                DataTable tbl = dataset.Tables[tableName];
                foreach (DataRow row in childRecords.Rows)
                {
                    if (row.RowState == DataRowState.Deleted)
                    {
                        // A deleted row's current values cannot be read, so its ID comes from the
                        // Original version; the master row with that ID must still exist for index
                        // 0 to be valid.
                        rowsToDelete = tbl.Select("ID=" + row["ID", DataRowVersion.Original].ToString());
                        rowsToDelete[0].Delete();
                    }
                    else if (row.RowState == DataRowState.Added || row.RowState == DataRowState.Modified)
                    {
                        // When the master table has no row with this ID, the values are added as a
                        // new row; otherwise every column is overwritten by position, which works
                        // because the copy came from Clone and keeps the same column order.
                        DataRow[] rowsToUpdate = tbl.Select("ID=" + row["ID"].ToString());
                        if (rowsToUpdate.Length == 0)
                            tbl.Rows.Add(row.ItemArray);
                        else
                            rowsToUpdate[0].ItemArray = row.ItemArray;
                    }
                }
            }
        }

        /// <summary>
        /// This and the other table properties look up tables by name; a name the schema does not
        /// define gives null.
        /// </summary>
        public DataTable Skiftetabell
        {
            get
            {
                return dataset.Tables["skiftdat"];
            }
        }

        public DataTable Gjødsel
        {
            get
            {
                return dataset.Tables["gjodsel"];
            }
        }

        public DataTable Kalk
        {
            get
            {
                return dataset.Tables["kalk"];
            }
        }

        public DataTable Hdlager
        {
            get
            {
                return dataset.Tables["hdlager"];
            }
        }


        public DataTable Saamengde
        {
            get
            {
                return dataset.Tables["Saamengde"];
            }
        }

        public DataTable HusdyrGjødsel
        {
            get
            {
                return dataset.Tables["hdgjslr"];
            }
        }

        public DataTable MineralGjødsel
        {
            get
            {
                return dataset.Tables["gjodslr"];
            }
        }

        public DataTable Kalker
        {
            get
            {
                return dataset.Tables["kalker"];
            }
        }


        public System.Data.DataTable Sproyt
        {
            get { return dataset.Tables["Sproyt"]; }
        }

        public DataTable Arbeid
        {
            get
            {
                return dataset.Tables["arbop"];
            }
        }

        public DataTable Arbeidsoppgaver
        {
            get
            {
                return dataset.Tables["jordarb"];
            }
        }

        public DataTable Egenskaper
        {
            get
            {
                return dataset.Tables["Egenskaper"];
            }
        }

        public DataTable Notater
        {
            get
            {
                return dataset.Tables["Notater"];
            }
        }

        public DataTable Plvern
        {
            get
            {
                return dataset.Tables["plvern"];
            }
        }

        public DataRow FinnBlanding(string navn)
        {
            DataRow row = null;
            // Let us locate the blanding in the "plvern" datatable
            DataRow[] rows = Plvern.Select(string.Format("Middel='{0}'", (navn ?? "").Replace("'", "''")));
            if (rows.Length > 0)
            {
                row = rows[0];
            }
            else
            {
                // When no row is found, a warning is logged and null is returned.
                Log(Garnovia.Components.Log.Level.Warning, "Blanding ikke funnet");
            }

            return row;
        }

        public DataRow FinnBlanding(int id)
        {
            DataRow row = null;
            // Let us locate the blanding in the "plvern" datatable
            DataRow[] rows = Plvern.Select("id=" + id.ToString());
            if (rows.Length > 0)
            {
                row = rows[0];
            }
            else
            {
                Log(Garnovia.Components.Log.Level.Warning, "Blanding ikke funnet");
            }

            return row;
        }

        public bool IsMixture(DataRow plvernRow)
        {
            // Needs a "plvernblanding" relation in the schema and a row from this dataset; any
            // child row makes the row count as a mixture.
            return plvernRow.GetChildRows("plvernblanding").Length > 0;
        }

        public DataTable Blanding
        {
            get
            {
                return dataset.Tables["Blanding"];
            }
        }

        /// <summary>
        /// The new component gets ID one above the current maximum, or 1 for an empty table (IDs 2
        /// and 5 give 6), and is linked to the given plvern row through BlandingID.
        /// </summary>
        public void AddMixtureComponent(DataRow plvernRow)
        {
            DataRow newRow = Blanding.NewRow();
            int id = 0;
            foreach (DataRow r in Blanding.Rows)
            {
                id = Math.Max(id, (int)r["ID"]);
            }
            newRow["ID"] = id + 1;
            newRow["BlandingID"] = plvernRow["ID"];
            Blanding.Rows.Add(newRow);
        }

        /// <summary>
        /// Uses the same max-plus-one scheme on Notater and returns the row after it has been
        /// added.
        /// </summary>
        public DataRow CreateNewNote(DataRow noteOwner)
        {
            DataRow newRow = Notater.NewRow();
            int id = 0;
            foreach (DataRow row in Notater.Rows)
            {
                id = Math.Max(id, (int)row["ID"]);
            }
            newRow["ID"] = id + 1;
            Notater.Rows.Add(newRow);

            return newRow;
        }

        /// <summary>
        /// An empty filter selects all plvern rows, sorted by Middel ascending; id must hold Int32
        /// values for the cast.
        /// </summary>
        public StringInt[] Sprøytemidler
        {
            get
            {
                DataTable plverntable = dataset.Tables["plvern"];
                DataRow[] rows = plverntable.Select("", "Middel asc");
                StringInt[] sprøytemidler = new StringInt[rows.Length];
                for (int i = 0; i < sprøytemidler.Length; i++)
                {
                    DataRow row = rows[i];
                    sprøytemidler[i] = new StringInt((int)row["id"], row["Middel"].ToString());
                }
                return sprøytemidler;
            }
        }

        /// <summary>
        /// Scans the column "id" of whatever table owns the row, which also works for a row made
        /// with NewRow and not yet added. Values 1, 4 and 2 give 5.
        /// </summary>
        public int NextID(DataRow row)
        {
            int id = 0;
            foreach (DataRow r in row.Table.Rows)
            {
                id = Math.Max(id, (int)r["id"]);
            }
            return id + 1;
        }

        /// <summary>
        /// Looks up the ComboValues definition for the table and field, then its items through
        /// TabellID. Returns null when no definition exists and an empty array when the definition
        /// has no items; only the first matching definition is used, and Verdi must be stored as
        /// Int16.
        /// </summary>
        public StringShort[] GetComboValues(string tableName, string fieldName)
        {
            string filterExp = (string.Format("Tabell='{0}' and Felt='{1}'", tableName, fieldName));
            DataRow[] rows = dataset.Tables["ComboValues"].Select(filterExp);

            if (rows.Length == 0)
                return null;

            filterExp = (string.Format("TabellID={0}", rows[0]["ID"]));
            DataRow[] rows2 = dataset.Tables["ComboValuesItem"].Select(filterExp);

            StringShort[] stringShortArray = new StringShort[rows2.Length];
            for (int i = 0; i < stringShortArray.Length; i++)
            {
                stringShortArray[i] = new StringShort((short)rows2[i]["Verdi"], rows2[i]["LangtNavn"].ToString());
            }

            return stringShortArray;
        }

        /// <summary>
        /// The parent row reached through the relation supplies the TidspunktID group, and id picks
        /// the Tidspunkt within it; Navn is returned, or "" when nothing matches.
        /// </summary>
        public string FinnTidspunkt(DataRow row, string relation, short id)
        {
            DataRow tidspunktRow = row.GetParentRow(relation);
            string filterExp = (string.Format("TidspunktID={0} and Tidspunkt={1}",
                tidspunktRow["TidspunktID"], id));
            // Only the Select is guarded: a filter or table error is logged at Error level and
            // turned into "".
            try
            {
                DataRow[] dtRows = dataset.Tables["Tidspkt"].Select(filterExp);

                if (dtRows.Length == 0)
                    return "";

                return dtRows[0]["Navn"].ToString();
            }
            catch (Exception e)
            {
                Log(Garnovia.Components.Log.Level.Error, e.Message);
                return "";
            }
        }

        /// <summary>
        /// A row in ComboValuesItem must contain:
        /// Kortnavn, Langtnavn, TabellID
        /// TabellID links to the table ComboValues which must have fields:
        /// Tabell (table name), Felt (field name)
        /// </summary>
        public DataRow ComboRowByValue(string tableName, string fieldName, string Value)
        {
            string filterExp = (string.Format("Tabell='{0}' and Felt='{1}'", tableName, fieldName));
            DataRow[] rows = dataset.Tables["ComboValues"].Select(filterExp);

            if (rows.Length == 0)
                return null;

            // Value goes into the filter unquoted, so it must be numeric text; "3" gives
            // "TabellID=<definition ID> and Verdi=3".
            filterExp = string.Format("TabellID={0} and Verdi={1}", rows[0]["ID"], Value);
            DataRow[] rows2 = dataset.Tables["ComboValuesItem"].Select(filterExp);

            if (rows2.Length == 0)
                return null;

            return rows2[0];
        }

        public string ShortNameByValue(string tableName, string fieldName, string Value)
        {
            // Speedup for repeated similar lookups
            string lookupKey = string.Format("{0}_{1}_{2}'", tableName, fieldName, Value);
            object cachedName = comboNameLookup[lookupKey];
            if (cachedName != null)
            {
                return cachedName.ToString();
            }

            DataRow comboRow = ComboRowByValue(tableName, fieldName, Value);

            // No row found
            if (comboRow == null)
            {
                // Misses are not cached, so an unknown value is looked up again on every call.
                return "";
            }

            comboNameLookup[lookupKey] = comboRow["Kortnavn"].ToString();
            return comboRow["Kortnavn"].ToString();
        }

        public string LongNameByValue(string tableName, string fieldName, string Value)
        {
            // Speedup for repeated similar lookups
            string lookupKey = string.Format("{0}_{1}_{2}'_long", tableName, fieldName, Value);
            object cachedName = comboNameLookup[lookupKey];
            if (cachedName != null)
            {
                return cachedName.ToString();
            }

            DataRow comboRow = ComboRowByValue(tableName, fieldName, Value);

            // No row found
            if (comboRow == null)
            {
                return "";
            }

            comboNameLookup[lookupKey] = comboRow["Langtnavn"].ToString();
            return comboRow["Langtnavn"].ToString();
        }

        public bool ShowLogAndDatabaseTabs
        {
            get
            {
                // Read from Config on every get. An empty value means false; bool.Parse accepts
                // the "True"/"False" that the setter writes and throws on other text.
                string p = Config.GetValue(Name, "ShowLogAndDatabaseTabs");
                if (p == "")
                {
                    p = "false";
                }

                return bool.Parse(p);
            }
            set
            {
                Config.SetValue(Name, "ShowLogAndDatabaseTabs", value.ToString());
            }
        }

        bool showSkifteOgVekstnavn;
        /// <summary>
        /// Marks whether showSkifteOgVekstnavn has been loaded, so Config is read at most once.
        /// </summary>
        bool showSkifteOgVekstnavnInit; 
        public bool ShowSkifteOgVekstnavn
        { 
            get
            {
                // The first get loads and caches the value; later gets return the cached value
                // even if Config changes elsewhere.
                if (!showSkifteOgVekstnavnInit)
                {
                    string p = Config.GetValue(Name, "ShowSkifteOgVekstnavn");
                    if (p == "")
                    {
                        p = "false"; 
                    }
                    
                    showSkifteOgVekstnavnInit = true;
                    showSkifteOgVekstnavn = bool.Parse(p);
                }

                return showSkifteOgVekstnavn;
            }
            set
            {
                // Updates the cache as well as Config, so the cached value and the stored value
                // stay the same.
                showSkifteOgVekstnavn = value;
                showSkifteOgVekstnavnInit = true;
                Config.SetValue(Name, "ShowSkifteOgVekstnavn", value.ToString()); 
            }
        }
    

        public bool IsOldPDA
        { 
            get
            {
                // Not cached: Config is read on every get, and an empty value means false.
                string p = Config.GetValue(Name, "IsOldPDA");
                if (p == "")
                {
                    p = "false";
                }
                
                return bool.Parse(p);
            }
            set
            {
                Config.SetValue(Name, "IsOldPDA", value.ToString()); 
            }
        }

        public int LogLevel
        {
            get
            {
                string p = Config.GetValue(Name, "LogLevel");
                if (p == "")
                {
                    // 2 is the default when nothing is stored.
                    p = "2";
                }
                return int.Parse(p);
            }
            set
            {
                // Only the setter pushes the level to the shared component log; reading the
                // property does not apply the stored value.
                Config.SetValue(Name, "LogLevel", value.ToString());

                // Use this setting for the components too
                Component._log.logLevel = value;
            }
        }


        /// <summary>
        /// Shared by the changing, changed and deleted events of every table; the event details are
        /// not passed on.
        /// </summary>
        private void table_RowChanged(object sender, DataRowChangeEventArgs e)
        {
            if (OnDatasetIsDirty != null)
            {
                OnDatasetIsDirty(this, EventArgs.Empty);
            }
        }

        public int CurrentYear
        {
            get
            {
                // Reads Aar from the first Egenskaper row, where it is stored as Int16; an empty
                // table throws.
                return (short)Egenskaper.Rows[0]["Aar"];
            }
        }

        public StringShort[] GetSkifteTider(DataRow row)
        {
            // The row must have a TidspunktID column; every Tidspkt row in that group is returned
            // in table order.
            string filterExp = (string.Format("TidspunktID={0}", row["TidspunktID"]));

            DataRow[] rows = dataset.Tables["Tidspkt"].Select(filterExp);

            StringShort[] stringShortArray = new StringShort[rows.Length];
            for (int i = 0; i < stringShortArray.Length; i++)
            {
                stringShortArray[i] = new StringShort((short)rows[i]["Tidspunkt"], rows[i]["Navn"].ToString());
            }

            return stringShortArray;
        }

        public override void Execute()
        {
            // The file trigger checks only when the host calls this, so OnFileUpdated can fire
            // only from inside Execute.
            fileTrigger.Execute();
        }

        /// <summary>
        /// Backing delegate for OnFileUpdated; the explicit add and remove just combine handlers
        /// into it.
        /// </summary>
        EventHandler OnFileUpdatedEvent;
        public event EventHandler OnFileUpdated
        {
            add
            {
                OnFileUpdatedEvent += value;
            }
            remove
            {
                OnFileUpdatedEvent -= value;
            }
        }
        /// <summary>
        /// Turns the trigger's string callback into the EventHandler signature; the file path is
        /// not passed on to listeners.
        /// </summary>
        void fileTrigger_OnFileUpdated(string filePath)
        {
            if (OnFileUpdatedEvent != null)
            {
                OnFileUpdatedEvent(this, EventArgs.Empty);
            }
        }
    }
}
