using System;
using System.Collections;
using System.Data;
using System.Xml;
using System.IO;

namespace Garnovia.Components
{
	/// <summary>
	/// Keeps reference-to-context links as XML in a row's REF column. One static DataSet is shared,
	/// so every public method reloads it from the row first and writes it back after a change.
	/// Calls must not overlap, and Initialize must run before any of them.
	/// </summary>
	public class Reference
	{
		public Reference()
		{
		}

		private static System.Data.DataSet	referenceDataSet=null;

		/// <summary>
		/// Opprett referanse-datasettet med tabellene Reference, Context og ReferenceContext
		/// </summary>
		public static void Initialize()
		{
			referenceDataSet=new System.Data.DataSet("ref");
			DataTable referenceTable=new DataTable("Reference");
			DataTable contextTable=new DataTable("Context");
			DataTable referenceContextTable=new DataTable("ReferenceContext");

			referenceTable.Columns.Add("ReferenceID",typeof(long));
			referenceTable.Columns.Add("REF",typeof(string));

			contextTable.Columns.Add("ContextID",typeof(long));
			contextTable.Columns.Add("ContextName",typeof(string));

			referenceContextTable.Columns.Add("ReferenceID",typeof(long));
			referenceContextTable.Columns.Add("ContextID",typeof(long));

			referenceDataSet.Tables.Add(referenceTable);
			referenceDataSet.Tables.Add(contextTable);
			referenceDataSet.Tables.Add(referenceContextTable);

			// With createConstraints true, ContextID and ReferenceID become unique in their parent
			// tables and the link table gets foreign keys, so a link needs both parents to exist.
			referenceDataSet.Relations.Add("Context",contextTable.Columns["ContextID"],referenceContextTable.Columns["ContextID"],true);
			referenceDataSet.Relations.Add("Reference",referenceTable.Columns["ReferenceID"],referenceContextTable.Columns["ReferenceID"],true);
		}

		private static DataTable ContextTable
		{
			get {return referenceDataSet.Tables["Context"];}
		}

		private static DataTable ReferenceTable
		{
			get {return referenceDataSet.Tables["Reference"];}
		}

		private static DataTable ReferenceContextTable
		{
			get {return referenceDataSet.Tables["ReferenceContext"];}
		}

		/// <summary>
		/// Looking up an unknown REF adds it, so this lookup also inserts.
		/// </summary>
		private static DataRow GetReferenceRow(string REF)
		{
			DataRow[] referenceRows=ReferenceTable.Select(String.Format("REF='{0}'",EscapeFilterValue(REF)));
			DataRow refrow=null;
			if (referenceRows.Length == 0)
			{
				refrow=ReferenceTable.NewRow();
				// The new ID is the last row's ID plus one, or 1 for an empty table. Rows with IDs
				// 1, 2, 5 give 6.
				refrow["ReferenceID"]=(ReferenceTable.Rows.Count>0)?(long)ReferenceTable.Rows[ReferenceTable.Rows.Count-1]["ReferenceID"]+1:1;
				refrow["REF"]=REF;
				ReferenceTable.Rows.Add(refrow);
			}
			else
			{
				refrow=referenceRows[0];
			}
			return refrow;
		}

		private static DataRow GetContextRow(string contextName)
		{
			DataRow[] contextRows=ContextTable.Select(String.Format("ContextName='{0}'",EscapeFilterValue(contextName)));
			DataRow conrow=null;
			if (contextRows.Length == 0)
			{
				conrow=ContextTable.NewRow();
				conrow["ContextID"]=(ContextTable.Rows.Count>0)?(long)ContextTable.Rows[ContextTable.Rows.Count-1]["ContextID"]+1:1;
				conrow["ContextName"]=contextName;
				ContextTable.Rows.Add(conrow);
			}
			else
			{
				conrow=contextRows[0];
			}
			return conrow;
		}

		private static DataRow GetReferenceContext(string reference, string context)
		{
			DataRow conrow=GetContextRow(context);
			DataRow refrow=GetReferenceRow(reference);
			// Any missing context row, reference row or link is added before the link is returned.
			DataRow[] referenceContextRows=ReferenceContextTable.Select(String.Format("ContextID='{0}' and ReferenceID={1}",conrow["ContextID"],refrow["ReferenceID"]));

			DataRow refconrow=null;

			if (referenceContextRows.Length == 0)
			{
				refconrow=ReferenceContextTable.NewRow();
				refconrow["ContextID"]=conrow["ContextID"];
				refconrow["ReferenceID"]=refrow["ReferenceID"];
				ReferenceContextTable.Rows.Add(refconrow);
			}
			else
			{
				refconrow=referenceContextRows[0];
			}
			return refconrow;
		}

		internal static string EscapeFilterValue(string value)
		{
			// Doubles single quotes for filter literals, so O'Neil becomes O''Neil. Null passes
			// through unchanged.
			return (value==null)?value:value.Replace("'","''");
		}

		/// <summary>
		/// The row's table must have a REF column or this throws. true serializes the set into REF,
		/// false reloads the set from REF.
		/// </summary>
		private static void UpdateDataSet(DataRow row, bool saveAndValidate)
		{	// Om man her henter en liste med dataset-objekter og legger opp i en Hashtable, som regel i denne klassen, vil metoden være atskillig mye raskere
			// Om mulig konverteres kun inn og ut av datasettet ved load og save
			if (row.Table.Columns["REF"]==null)
				throw new Exception (String.Format("Column REF is not defined in table {0}",row.Table.TableName));

			if (saveAndValidate)
			{
				StringWriter stringWriter = new StringWriter();
				XmlTextWriter tw = new XmlTextWriter(stringWriter); 
				// Writes data only, not schema. Reading it back relies on the tables and types set
				// up in Initialize.
				referenceDataSet.WriteXml(tw,XmlWriteMode.IgnoreSchema); 
				row["REF"] = stringWriter.GetStringBuilder().ToString();
			}
			else
			{
				// Clearing first means a null REF leaves an empty set rather than the previous
				// row's data.
				referenceDataSet.Clear();
				if (row["REF"]!=DBNull.Value)
				{
					StringReader stringReader = new StringReader(row["REF"].ToString()); 
					XmlTextReader txtReader = new XmlTextReader(stringReader); 
					// A null resolver keeps the reader from fetching external DTDs or entities.
					txtReader.XmlResolver = null;
					referenceDataSet.ReadXml(txtReader,XmlReadMode.Auto); 
				}
			}
		}

		/// <summary>
		/// Hent liste av referanser som er knyttet til gitt context og row
		/// </summary>
		/// <param name="contextName"></param>
		/// <param name="row"></param>
		/// <returns></returns>
		public static string[] GetReferences(string contextName, DataRow row)
		{
			UpdateDataSet(row,false);	// Clear dataset and load contents for this row. Always reload the dataset, the user may have made changes without updating the dataset

			DataRow[] contextRows=referenceDataSet.Tables["Context"].Select(String.Format("ContextName='{0}'",EscapeFilterValue(contextName)));
			

			// An unknown context gives an empty array, never null.
			if (contextRows.Length==0)
				return new string[0];  // Empty string array
			else
			{
				DataRow[] refconRows=contextRows[0].GetChildRows("Context");
				string[] resultstring=new string[refconRows.Length];
				for (int i=0;i<resultstring.Length;i++)
				{
					// Goes from each link row up to its Reference row to get the REF text.
					resultstring[i]=refconRows[i].GetParentRow("Reference")["REF"].ToString();
				}
				
				return resultstring;
			}				
		}
		/// <summary>
		/// Legge til referanse og connect til context
		/// </summary>
		/// <param name="row"></param>
		/// <param name="reference"></param>
		/// <param name="context"></param>
		public static void AddReference(DataRow row,string reference, string context)
		{
			UpdateDataSet(row,false);	// Clear dataset and load contents for this row. Always reload the dataset, the user may have made changes without updating the dataset

			GetReferenceContext(reference,context);

			UpdateDataSet(row,true);

		}

		/// <summary>
		/// Remove connection mellom referanse og gitt context
		/// </summary>
		/// <param name="row"></param>
		/// <param name="reference"></param>
		/// <param name="context"></param>
		public static void RemoveReference(DataRow row,string reference, string context)
		{
			UpdateDataSet(row,false);	// Clear dataset and load contents for this row. Always reload the dataset, the user may have made changes without updating the dataset

			// A count taken before the lookup shows whether GetReferenceContext had to create the
			// link.
			int links=ReferenceContextTable.Rows.Count;
			DataRow referenceContext=GetReferenceContext(reference,context);
			if (ReferenceContextTable.Rows.Count>links)
				return;	// Koblingen fantes ikke, og det som ble laget nå lagres ikke

			referenceContext.Delete();

			UpdateDataSet(row,true);
		}

		/// <summary>
		/// Remove referanse og all connection til alle kontexter
		/// </summary>
		/// <param name="row"></param>
		/// <param name="reference"></param>
		public static void RemoveReference(DataRow row,string reference)
		{
			UpdateDataSet(row,false);	// Clear dataset and load contents for this row. Always reload the dataset, the user may have made changes without updating the dataset

			// Remove reference context connection
			DataRow referenceRow=GetReferenceRow(reference);
			// An unknown reference is created above and deleted again below, so the saved XML has
			// no entry for it.
			DataRow[] referenceContexts=ReferenceContextTable.Select(String.Format("ReferenceID={0}",referenceRow["ReferenceID"]));
			foreach (DataRow referenceContext in referenceContexts)
			{
				referenceContext.Delete();
			}
			// The link rows are deleted before the reference row they point at.
			referenceRow.Delete();

			UpdateDataSet(row,true);
		}

		/// <summary>
		/// Registrer komponent for REF-oppslag. Komponenten må implementere metoden GetRowByReference() som returnerer en rad fra intern datalagring.
		/// </summary>
		/// <param name="component"></param>
		public static void RegisterComponent(Component component)
		{
			// Component names must be unique; a duplicate throws.
			if (components[component.Name]!=null)
				throw new Exception(String.Format("A Component with this name ({0})already exists",component.Name));

			components[component.Name]=component;
		}

		/// <summary>
		/// Hent row fra Component som refereres til. Her må være registrert den aktuelle komponenten 
		/// </summary>
		/// <param name="reference"></param>
		/// <returns></returns>
		public static DataRow GetRow(string reference)
		{
			// The first backslash-separated part names a registered component, and the rest goes
			// to it unchanged. For example A\B\C gives component A and B\C.
			string[] referenceParts=reference.Split(new Char[] { '\\' });
			Component component=(Component)Reference.components[referenceParts[0]];

			return component.GetRowByReference(String.Join("\\",referenceParts,1,referenceParts.Length-1));
		}

		public static Hashtable components=new Hashtable();			// Objekts in the system which can provide rows based on GetRowByReference
	}
}
