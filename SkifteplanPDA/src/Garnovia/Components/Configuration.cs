using System;
using System.Xml;
using System.Data;

namespace Garnovia.Components
{
    public class Configuration
    {
        private DataSet dataset;

        private bool dirty;

        public event System.EventHandler OnChanged;

        /// <summary>
        /// The default constructor
        /// </summary>
        public Configuration()
        {
            CreateDataSet();
        }

        private void CreateDataSet()
        {
            //Create a new DataSet
            dataset = new DataSet("Configuration");

            //Create a new DataTable, add columns to it and then add it to the DataSet
            DataTable itemTable = new DataTable("Item");

            itemTable.Columns.Add(new DataColumn("Name", typeof(string)));
            itemTable.Columns.Add(new DataColumn("Value", typeof(string)));
            itemTable.Columns.Add(new DataColumn("ModuleID", typeof(long)));

            dataset.Tables.Add(itemTable);

            //Create the "Module" Data table
            DataTable moduleTable = new DataTable("Module");

            moduleTable.Columns.Add(new DataColumn("ModuleID", typeof(long)));
            moduleTable.Columns.Add(new DataColumn("Name", typeof(string)));

            dataset.Tables.Add(moduleTable);
        }

        /// <summary>
        /// Returns the value for a name in the deafult module
        /// </summary>
        /// <param name="name">The key</param>
        public string this[string name]
        {
            // Keys without a module go to the module named DEFAULT, which is created on first use.
            get { return GetValue("DEFAULT", name); }

            set { SetValue("DEFAULT", name, value); }
        }

        /// <summary>
        /// Save the configuration as an XML file
        /// </summary>
        /// <param name="filePath">Filepath for the XML file</param>
        public void Save(string filePath)
        {
            dataset.WriteXml(filePath);
            // Runs only after WriteXml returns, so a failed write leaves the flag set.
            dirty = false;
        }

        /// <summary>
        /// Load a configuration from an XML file
        /// </summary>
        /// <param name="filePath">Filepath for the XML file</param>
        public void Load(string filePath)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            // DTDs are refused and no resolver is set, so the file cannot pull in external
            // entities or other resources while it is read.
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;

            using (XmlReader reader = XmlReader.Create(filePath, settings))
            {
                // ReadXml adds rows to the tables already in the DataSet rather than replacing
                // them, so loading into a used instance keeps earlier rows.
                dataset.ReadXml(reader);
            }
            dirty = false;
        }

        /// <summary>
        /// Escapes a value for use inside a quoted filter expression
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            // A null name filters the same as an empty one.
            if (value == null)
                return "";

            // Single quotes are doubled so a name like O'Neil becomes O''Neil and stays inside the
            // quoted filter literal.
            return value.Replace("'", "''");
        }

        /// <summary>
        /// Retreives the DataRow of a module. Module is created if it does not extist
        /// </summary>
        /// <param name="moduleName"></param>
        /// <returns>DataRow of the module specified</returns>
        private DataRow GetModule(string moduleName)
        {
            DataTable moduleTable = dataset.Tables["Module"];

            // Only the first match is used if several modules share a name.
            DataRow[] rows = moduleTable.Select(String.Format("name = '{0}'", EscapeFilterValue(moduleName)));

            if (rows.Length > 0)
                return rows[0];
            else
            {
                //Module was not found, create it!
                DataRow moduleRow = moduleTable.NewRow();
                // IDs come from the current row count, so the first module gets 1 and the third
                // gets 3.
                moduleRow["ModuleID"] = moduleTable.Rows.Count + 1;
                moduleRow["Name"] = moduleName;

                moduleTable.Rows.Add(moduleRow);

                return moduleRow;
            }
        }

        /// <summary>
        /// Retrieves the DataRow that represents a particular configured item in a module, if the
        /// configured item does not exist in the module, it will be created.
        /// </summary>
        /// <param name="moduleRow">The module that the configuration item should belong to</param>
        /// <param name="configName">The name of the configuration item</param>
        /// <returns>DataRow representing the configured item</returns>
        private DataRow GetModuleConfig(DataRow moduleRow, string configName)
        {
            DataTable configTable = dataset.Tables["Item"];

            long moduleID = (long)moduleRow["ModuleID"];
            DataRow[] rows = configTable.Select(String.Format("ModuleID={0} and name = '{1}'", moduleID, EscapeFilterValue(configName)));

            if (rows.Length > 0)
                return rows[0];
            else
            {
                //Configuration was not found, create it!
                DataRow configRow = configTable.NewRow();
                configRow["Name"] = configName;
                // New items start empty, so reading an unknown key yields an empty string.
                configRow["Value"] = "";
                configRow["ModuleID"] = moduleID;

                configTable.Rows.Add(configRow);

                return configRow;
            }
        }

        /// <summary>
        /// Retrives the configured item for a module
        /// </summary>
        /// <param name="moduleName">The module the configuration item belongs to</param>
        /// <param name="key">The name of the configuration item</param>
        /// <returns>String representing the value of the configuration item</returns>
        public string GetValue(string moduleName, string key)
        {
            // Reading a missing module or key adds rows as a side effect but leaves IsDirty
            // unchanged.
            DataRow moduleRow = GetModule(moduleName);
            DataRow configRow = GetModuleConfig(moduleRow, key);

            return configRow["Value"].ToString();
        }

        /// <summary>
        /// Sets the value of a configuration item for a module
        /// </summary>
        /// <param name="moduleName">The module the configuration item belongs to</param>
        /// <param name="key">The name of the configuration item</param>
        /// <param name="Value">The value to set for the configuration item</param>
        public void SetValue(string moduleName, string key, string Value)
        {
            DataRow moduleRow = GetModule(moduleName);
            DataRow configRow = GetModuleConfig(moduleRow, key);

            configRow["Value"] = Value;

            dirty = true;

            // Raised on every SetValue, even when the new value equals the old one.
            if (OnChanged != null)
                OnChanged(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Returns a boolean that represents if the current datset has changed since the last save
        /// </summary>
        public bool IsDirty
        {
            get { return dirty; }
        }
    }
}
