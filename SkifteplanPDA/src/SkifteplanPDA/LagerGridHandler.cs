/*
 * Shows one child table of the plan (fertilizer, lime, manure or work) as a grid for the selected
 * fields: a marker column, then one column per title. Every cell request, edit button, combo box
 * and typed text is routed through Column, which names a column by its title, except that index 2
 * is always the store. The titles array passed in therefore decides which fields a tab shows and
 * in what order. Relation names are built from this table's name, so the dataset must hold
 * relations named "skiftdat", "notater" and the store table name, each followed by that table
 * name.
 */
using System;
using System.Data;
using Lantanix.Skifteplan;
using Garnovia.Components;
using Garnovia.Components.Controls;

namespace SkifteplanPDA
{
	/// <summary>
	/// Fanene Gjødsling, Kalking, Husdyrgjødsel og Arbeid: radene i en tabell som henter
	/// gjødsel, kalk, husdyrgjødsel eller arbeidsoppgave fra et lager. Kolonne 2 er lageret.
	/// </summary>
	public class LagerGridHandler : SkifteplanDetailGridHandler
	{
		/// <summary>
		/// The child table shown; its name also forms the relation names used below.
		/// </summary>
		private DataTable table;
		private string lagerTableName;
		/// <summary>
		/// Column in table that holds the ID of the chosen store row; OnSetComboBoxValue writes it.
		/// </summary>
		private string lagerKey;
		/// <summary>
		/// Column titles in display order. The cases below match them by exact text, so an unknown
		/// title gets width 90 and an empty cell.
		/// </summary>
		private string[] titles;

		/// <param name="lagerTableName">Lagertabellen, f.eks. gjodsel</param>
		/// <param name="lagerKey">Fremmednøkkelen til lageret, f.eks. GjodselID</param>
		/// <param name="titles">Kolonnene: Skifte, Dato, lageret, så Mengde, Spredemetode og Notat der tabellen har dem</param>
		public LagerGridHandler(ApplicationLogic app, CEGrid grid, DataTable table, string lagerTableName, string lagerKey, string[] titles)
			: base(app, grid)
		{
			this.table = table;
			this.lagerTableName = lagerTableName;
			this.lagerKey = lagerKey;
			this.titles = titles;
			// The fields are assigned before Resize, since every override here reads them.
			Resize();
		}

		protected override DataTable Table
		{
			get { return table; }
		}

		protected override string ParentRelationName
		{
			get { return "skiftdat" + table.TableName; }
		}

		protected override string GetColapseKey(DataRow row)
		{
			// Joins every column except ID and SkifteID, each followed by "|". Rows that differ
			// only in ID or field therefore get the same key. With columns ID, SkifteID, GjodselID
			// and Mengde holding 5, 2, 3 and 120, the key is "3|120|". A DBNull value adds an
			// empty part.
			string key = "";
			foreach (DataColumn column in table.Columns)
			{
				if (column.ColumnName != "ID" && column.ColumnName != "SkifteID")
					key += row[column].ToString() + "|";
			}
			return key;
		}

		private string Column(GridRequest gridRequest)
		{
			// Index 2 maps to "Lager" whatever its title says. In the Gjødsling tab, index 2
			// (titled "Gjødsel") gives "Lager", and index 3 gives "Mengde".
			return gridRequest.columnIndex == 2 ? "Lager" : titles[gridRequest.columnIndex];
		}

		protected override int OnGetColumnCount(object sender, GridRequest gridRequest)
		{
			// Block column 0 is the single marker column that OnRequestCell marks as owner-drawn.
			// A null titles gives no data columns.
			if (gridRequest.blockColumnIndex == 0)
				return 1;
			else if (gridRequest.blockColumnIndex == 1 && titles != null)
				return titles.Length;
			return 0;
		}

		protected override int OnGetColumnWidth(object sender, GridRequest gridRequest)
		{
			int ret = 16;
			if (gridRequest.blockColumnIndex == 1)
			{
				switch (Column(gridRequest))
				{
					case "Skifte": ret = 80; break;
					case "Dato": ret = 48; break;
					case "Mengde": ret = 45; break;
					default: ret = 90; break;	// Lager, Spredemetode, Notat
				}
			}
			// Widths are in 96 dpi units, scaled and rounded to the nearest pixel: 45 at
			// dpiFactorX 1.5 gives 67.5 + 0.5 = 68. The marker column is 16 before scaling.
			return (int)(ret * dpiFactorX + 0.5f);
		}

		protected override int OnRequestCell(object sender, GridRequest gridRequest)
		{
			// Cleared first, so any cell that no branch fills, including one under an unknown
			// title, shows empty.
			gridRequest.text = "";
			if (gridRequest.blockRowIndex == 1 && gridRequest.blockColumnIndex == 0)
			{
				gridRequest.gridFormat.isOwnerDrawn = true;
			}
			else if (gridRequest.blockRowIndex == 0 && gridRequest.blockColumnIndex == 1)
			{
				// Header cells show the real title, so the store column reads "Gjødsel", "Kalk",
				// "Lager" or "Arbeid".
				gridRequest.text = titles[gridRequest.columnIndex];
			}
			else if (gridRequest.blockRowIndex == 1 && gridRequest.blockColumnIndex == 1)
			{
				DataRowPlaceHolder row = placeHolders[gridRequest.rowIndex];
				switch (Column(gridRequest))
				{
					case "Skifte": GetSkiftenavn(row, gridRequest); break;
					case "Dato": GetDato(row, gridRequest); break;
					// The relation name is the store table name plus this table's name.
					case "Lager": GetMiddel(row, lagerTableName + table.TableName, lagerKey, "Navn", gridRequest); break;
					case "Mengde": GetFloatField(row, "Mengde", gridRequest); break;
					case "Spredemetode": GetGridCellComboValue(row, "Spredemetode", gridRequest); break;
					case "Notat": GetNotat(row, "notater" + table.TableName, gridRequest); break;
				}
			}
			return 0;
		}

		protected override int OnEditButtonClick(object sender, GridRequest gridRequest)
		{
			if (gridRequest.blockRowIndex == 1 && gridRequest.blockColumnIndex == 1)
			{
				DataRowPlaceHolder row = placeHolders[gridRequest.rowIndex];
				switch (Column(gridRequest))
				{
					// Only the date and note columns react to the edit button.
					case "Dato": QueryDate(row, "Dato", "Dato", gridRequest); break;
					case "Notat": QueryNotat(row, "Notat", gridRequest); break;
				}
			}
			return 0;
		}

		protected override int OnInitializeComboBox(object sender, GridRequest gridRequest)
		{
			if (gridRequest.blockRowIndex == 1 && gridRequest.blockColumnIndex == 1)
			{
				// The combo box is filled from the placeholder's first data row.
				DataRow row = placeHolders[gridRequest.rowIndex].dataRows[0];
				if (Column(gridRequest) == "Spredemetode")
				{
					InitializeComboBox(row, "Spredemetode");
				}
				else if (Column(gridRequest) == "Lager")
				{
					// A store table name other than these four leaves the combo box unfilled.
					switch (lagerTableName)
					{
						case "gjodsel": InitializeComboBoxFromMineralgjødsellager(row, lagerKey); break;
						case "kalk": InitializeComboBoxFromKalklager(row, lagerKey); break;
						case "hdlager": InitializeComboBoxFromHDLager(row, lagerKey); break;
						case "jordarb": InitializeComboBoxFromArbeidsoppgaver(row, lagerKey); break;
					}
				}
			}
			return 0;
		}

		protected override int OnSetComboBoxValue(object sender, GridRequest gridRequest)
		{
			// Nothing is written when no item is chosen in the combo box.
			if (gridRequest.blockRowIndex == 1 && gridRequest.blockColumnIndex == 1 && grid.comboBox.SelectedItem != null)
			{
				DataRowPlaceHolder row = placeHolders[gridRequest.rowIndex];
				if (Column(gridRequest) == "Spredemetode")
					row["Spredemetode"] = ((StringShort)grid.comboBox.SelectedItem).Value;
				else if (Column(gridRequest) == "Lager")
					row[lagerKey] = ((StringInt)grid.comboBox.SelectedItem).Value;
			}
			return 0;
		}

		protected override int OnSetCellText(object sender, GridRequest gridRequest)
		{
			// Mengde is the only column that takes typed text; the others are edited through combo
			// boxes or dialogs.
			if (gridRequest.blockRowIndex == 1 && gridRequest.blockColumnIndex == 1 && Column(gridRequest) == "Mengde")
			{
				ParseFloat(placeHolders[gridRequest.rowIndex], "Mengde", gridRequest.text);
			}
			return 0;
		}
	}
}
