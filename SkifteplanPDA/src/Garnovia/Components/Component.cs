using System;
using System.Collections;
using System.Data;

namespace Garnovia.Components
{
	/// <summary>
	/// Base for program components. Each instance registers itself with Reference when constructed
	/// and logs through the shared static _log.
	/// </summary>
	public class Component
	{
		protected string name;
		public string Name
		{
			get 
			{ 
				return name;
			}
		}

		/// <summary>
		/// Keyed "Name_TableName". Holds the last id SetPrimaryKey handed out, so a table is
		/// scanned only on the first call for it.
		/// </summary>
		private Hashtable IDKeys = new Hashtable(10);		// Contains last primary key id for any program component + table

		#region constructor
		public Component(string name)
		{
			this.name=name;
			
			// A failed registration is logged at level 1, not thrown. Log itself throws if _log
			// has not been assigned yet.
			try
			{
				Garnovia.Components.Reference.RegisterComponent(this);
			}
			catch (Exception e)
			{
				Log(1,e.Message);
			}
		}
		#endregion

		#region	public virtual methods
		public virtual void Execute()
		{
		}


		/// <summary>
		/// Builds "Name\Table\key filter". For component "Plan", table "Shift" and long key id=42
		/// this gives "Plan\Shift\id=42". Several keys are joined by '|', and string values are
		/// quoted and escaped so each part works as a DataTable.Select filter.
		/// </summary>
		public virtual string ConstructReference(DataRow row)
		{
			string reference=Name +"\\"+row.Table.TableName+"\\";

			string sPKs="";

			foreach(DataColumn pkDataColumn in row.Table.PrimaryKey)
			{
				if (sPKs!="")
					sPKs+="|";
				if (pkDataColumn.DataType==typeof(string))
					sPKs+=String.Format("{0}='{1}'",pkDataColumn.ColumnName,Reference.EscapeFilterValue(row[pkDataColumn.ColumnName].ToString()));
				else
					sPKs+=String.Format("{0}={1}",pkDataColumn.ColumnName,row[pkDataColumn.ColumnName]);

			}
			reference+=sPKs;
			return reference;
		}

		/// <summary>
		/// Hent row fra DataSet og returner DataRow-objekt. Dette er en virtuell metode og må implementeres av komponenter som ønsker å tilby DataRows sine via REF-oppslag
		/// </summary>
		/// <param name="reference"></param>
		/// <returns></returns>
		public virtual DataRow GetRowByReference(string reference)
		{	// Overstyres av komponenter som kan slå opp på REF
			// Expects the reference without the leading component name: part 0 is the table and
			// part 1 the key list. Relies on a subclass overriding InternalDataSet.
			string[] refParts=reference.Split(new Char[] { '\\' });	// Tabellnavn\pk
			DataTable table=InternalDataSet.Tables[refParts[0]];
			string[] pks=refParts[1].Split(new Char[] { '|'});	// pk1=[value] or pk1='[value]' | pk2=[value] or pk2='[value]'
			string where="";

			if (pks.Length==0)
			{
				Log(1,String.Format("GetRowByReference({0}): Reference does not contain any primary keys.",reference));
				return null;
			}

			// "id=42|name='x'" becomes "id=42 and name='x'".
			for (int i=0;i<pks.Length;i++)
			{
				if (where!="")
					where+=" and ";
				where+=pks[i];
			}
			DataRow[] rows=table.Select(where);

			if (rows.Length==0)
			{
				Log(2,String.Format("GetRowByReference({0}): Table does not contain any rows with this reference.",reference));
				return null;
			}

			// Duplicates are logged at level 2, and the first match is returned.
			if (rows.Length!=1)
			{
				Log(2,String.Format("GetRowByReference({0}): Table contains more than one row with this reference.",reference));
			}
			return rows[0];
		}
		#endregion

		/// <summary>
		/// Logg informasjon til applikasjonslogg og event handlers for hhv. kritiske feil og feil
		/// </summary>
		/// <param name="logLevel">
		///		1. Kritiske feil, utløser OnCriticalError event.
		///		2. Feil/advarsler, utløser OnWarning event.
		///		3-10. Informasjon. Skrives til loggfil hvis nivået er innenfor loggens logLevel.
		/// </param>
		/// <param name="moduleName"></param>
		/// <param name="message"></param>
		public bool Log(int logLevel, string moduleName, string message)
		{
			if (logLevel<1 || logLevel>10)
				throw new Exception("logLevel utenfor grense");

			if (Garnovia.Components.Component._log==null)
				throw new Exception("static Component member Log has not ben initiated. Cannot log any information");

			return Garnovia.Components.Component._log.WriteLine(logLevel,moduleName,message);
		}

		public bool Log(int logLevel, string message)
		{
			return Log(logLevel,this.Name,message);
		}

		/// <summary>
		/// The base has no data set. Save and Load then only log a level-2 warning.
		/// </summary>
		public virtual System.Data.DataSet InternalDataSet
		{
			get { return null;}
			set { }
		}
		
		/// <summary>
		/// A null row is always allowed. Empty State and Source are filled in, so the row is
		/// modified. Access is allowed when the requested state is not above the row's state in
		/// SyncState order.
		/// </summary>
		public bool CheckSyncState(DataRow row, SyncState syncstate)
		{
			bool allowed=false;
			if (row==null)
			{
				allowed=true;
			}
			else
			{
				if (row["State"] == System.DBNull.Value)
					row["State"] = SyncState.SyncMainSystem;
				if (row["Source"] == System.DBNull.Value)
					row["Source"] = Source.MainSystem;
				SyncState rowState=(SyncState)row["State"];
				if (syncstate<=rowState)
					allowed=true;
			}
			return allowed;
		}

		/// <summary>
		/// Write failures are logged at level 1 and not rethrown.
		/// </summary>
		public virtual void Save(string path)
		{
			if (InternalDataSet!=null)
			{
				try
				{
					InternalDataSet.WriteXml(System.IO.Path.Combine(path,this.name+".xml"));
				}
				catch (Exception e)
				{
					Garnovia.Components.Component._log.WriteLine(1,this.name,"Kunne ikke lagre datasett:"+e.Message);
				}
			}
			else
				Log(2,"Internt dataset er ikke definert");
		}

		public virtual void Load(string path)
		{
			if (InternalDataSet!=null)
			{
				try
				{
					// Constraints are off while tables are cleared and refilled, so related rows
					// can arrive in any order. Switching them back on validates everything and
					// throws on a violation.
					InternalDataSet.EnforceConstraints=false;
					foreach (DataTable table in InternalDataSet.Tables)
					{
						table.Clear();
					}

					InternalDataSet.ReadXml(System.IO.Path.Combine(path,this.name+".xml"));
					InternalDataSet.EnforceConstraints=true;
				}
				catch (Exception e)
				{
					Log(3,"Kunne ikke lese datasett:"+e.Message);
					
					foreach (DataTable datatable in InternalDataSet.Tables)
					{
						// This report needs an "id" column in every table.
						foreach(DataRow errorRow in datatable.GetErrors())
						{
							Log(3,String.Format("Tabell {0}, id={1}:{2}",datatable.TableName,errorRow["id"],errorRow.RowError));
						}
					}
					
					throw e;
				}
			}
			else
				Log(2,"Internt datasett er ikke definert");
		}		
		#region protected methods

		/// <summary>
		/// Extension event. Klasse som nedarver må definere og registrere event handler
		/// </summary>
		public static event GetPrimaryKeyPrefixHandler OnGetPrimaryKeyPrefix;

		/// <summary>
		/// Use this method espiecally in Load-mode, to add the common Reference and State fields to the DataTable
		/// </summary>
		/// <param name="table">Table to which the columns "Reference" and "State" should be added</param>
		protected void AddCommonFields(System.Data.DataTable table)
		{
			table.Columns.Add(new DataColumn("REF",typeof(string)));	// Eksternt ReferenceID
			table.Columns.Add(new DataColumn("State",typeof(int)));		// Internt State
			table.Columns.Add(new DataColumn("Source",typeof(int)));		// Kilden til denne datarekordet (PDA fra MA på PDA)
		}

		/// <summary>
		/// Set primary key.  This method uses 2 strategies for setting the primary key; 1. find the last primary key for this component+table (from memory);
		/// 2. Find the last primary key for this component+table from the table in the dataset. This query is done on the table (rows
		///	with primary keys with the primary key prefix and exits only if the key is not in memory (when the component has been loaded)
		/// </summary>
		/// <param name="row">The row to which the key should be assigned</param>
		protected void SetPrimaryKey(DataRow row)
		{
			// Takes the next long key in the range [prefix, prefix + 10,000,000,000). With prefix
			// 20,000,000,000 and a highest key of 20,000,000,041, the new key is 20,000,000,042.
			// With no key in range, the new key is the prefix itself.
			if (row.Table.PrimaryKey.Length!=1)
				throw new Exception("SetPrimaryKey can only be used when table contains exactly 1 primary key");

			if (row.Table.PrimaryKey[0].DataType!=typeof(long))
				throw new Exception("SetPrimaryKey requires a primary key of type long");

			String pkName=row.Table.PrimaryKey[0].ColumnName;	// Allways use the first primearykey, in the future check if the PrimaryKeyType is subclassed
			// Called unconditionally, so a handler must be registered.
			long prefix=OnGetPrimaryKeyPrefix();

			string idkey=String.Format("{0}_{1}",Name,row.Table.TableName);
			// After the first key, later keys come only from this cache. Rows added to the table
			// by other means are not seen.
			object nextid=IDKeys[idkey];
			long id=prefix;
			if (nextid==null)
			{
				// Find the last primary key for this component + table
				// Build filter which returns all the rows with keys within the prefix of this component

				long startID=prefix+0;
				long endID=prefix+10000000000;

				string filter=String.Format("{0}>={1} and {0}<{2}",pkName,startID,endID);
				DataRow[] lastestkeyrows=row.Table.Select(filter,pkName+" DESC");
				if (lastestkeyrows.Length> 0)
				{
					id=(long)lastestkeyrows[0][pkName]+1;	// Legg til 1 til forrige nøkkelverdi
				}
			}
			else
				id=(long)nextid+1;

			IDKeys[idkey]=id;

			row[pkName]=id;
			row["State"]= Garnovia.Components.SyncState.CanDelete;
			row["Source"]= Garnovia.Components.Source.PDA;
		}
		#endregion

		#region public methodes
		/// <summary>
		/// The copy is detached from the table and carries the same key values.
		/// </summary>
		public DataRow CreateDataRowCopy(DataRow originalRow)
		{
			DataRow newRow = originalRow.Table.NewRow();
			
			foreach (DataColumn column in originalRow.Table.Columns)
			{
				newRow[column.ColumnName] = originalRow[column.ColumnName];
			}

			return newRow;
		}
		#endregion
		#region static

		/// <summary>
		/// Shared by all components and must be set before any of them logs.
		/// </summary>
		public static Log _log=null;
		public static Configuration Config=null;
		#endregion
	}

}
