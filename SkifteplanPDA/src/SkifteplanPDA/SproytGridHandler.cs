/*
 * Shows the spraying rows of app.Sproyt for the selected fields in nine columns after a marker
 * column, dispatching by column index. The title array, the width switch and every handler use the
 * same index order: Skifte, Dato, Klokke, Tidspunkt, Middel, Mengde, Enhet, Skadegjører, Notat.
 * Choosing a product in column 4 also sets the amount and redraws amount and unit, since both
 * follow from the product.
 */
using System;
using System.Data;
using Lantanix.Skifteplan;
using Garnovia.Components;
using Garnovia.Components.Controls;

namespace SkifteplanPDA
{
	/// <summary>
	/// Fanen Sprøyting: radene i Sproyt for de valgte skiftene
	/// </summary>
	public class SproytGridHandler : SkifteplanDetailGridHandler
	{
		public SproytGridHandler(ApplicationLogic app, CEGrid grid)
			: base(app, grid)
		{
		}

		protected override DataTable Table
		{
			get { return app.Sproyt; }
		}

		protected override string ParentRelationName
		{
			get { return "skiftdatSproyt"; }
		}

		protected override string GetColapseKey(DataRow row)
		{
			// Only these seven fields form the key, so rows that differ only in ID, SkifteID or
			// any other column get the same key. With MiddelID 2, Mengde 3 and the rest empty, the
			// key is "|||2|3||".
			return string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}", row["Dato"], row["DatoType"], row["Tidspunkt"], row["MiddelID"], row["Mengde"], row["SkadegjorerID"], row["NotaterID"]);
		}

		protected override int OnGetColumnCount(object sender, GridRequest gridRequest)
		{
			if (gridRequest.blockColumnIndex == 0)
				return 1;
			else if (gridRequest.blockColumnIndex == 1)
				return 9;
			return 0;
		}

		protected override int OnGetColumnWidth(object sender, GridRequest gridRequest)
		{
			int ret = 16;
			if (gridRequest.blockColumnIndex == 1)
			{
				switch (gridRequest.columnIndex)
				{
					case 0: ret = 80; break;	// Skifte
					case 1: ret = 48; break;	// Dato
					case 2: ret = 48; break;	// Klokke
					case 3: ret = 70; break;	// Tidspunkt
					case 4: ret = 80; break;	// Middel
					case 5: ret = 45; break;	// Mengde
					case 6: ret = 40; break;	// Enhet
					default: ret = 90; break;	// Skadegjører, Notat
				}
			}
			// 70 for Tidspunkt at dpiFactorX 2 gives 140.
			return (int)(ret * dpiFactorX + 0.5f);
		}

		protected override int OnRequestCell(object sender, GridRequest gridRequest)
		{
			gridRequest.text = "";
			if (gridRequest.blockRowIndex == 1 && gridRequest.blockColumnIndex == 0)
			{
				gridRequest.gridFormat.isOwnerDrawn = true;
			}
			else if (gridRequest.blockRowIndex == 0 && gridRequest.blockColumnIndex == 1)
			{
				string[] titles = { "Skifte", "Dato", "Klokke", "Tidspunkt", "Middel", "Mengde", "Enhet", "Skadegjører", "Notat" };
				gridRequest.text = titles[gridRequest.columnIndex];
			}
			else if (gridRequest.blockRowIndex == 1 && gridRequest.blockColumnIndex == 1)
			{
				DataRowPlaceHolder row = placeHolders[gridRequest.rowIndex];
				switch (gridRequest.columnIndex)
				{
					case 0: GetSkiftenavn(row, gridRequest); break;
					case 1: GetDato(row, gridRequest); break;
					case 2: GetKlokke(row, gridRequest); break;
					case 3: GetTidspunkt(row, gridRequest); break;
					case 4:
						GetMiddel(row, "plvernsproyt", "MiddelID", "Middel", gridRequest);
						// The product cell gets an edit button, which opens QueryPlantevernmiddel
						// in OnEditButtonClick.
						gridRequest.gridFormat.hasEditButton = true;
						break;
					case 5: GetFloatField(row, "Mengde", gridRequest); break;
					case 6:
						DataRow middel = row.dataRows[0].GetParentRow("plvernsproyt");
						// When MiddelID equals DBVariant.Value, the unit cell is owner-drawn
						// instead of given text. Otherwise it shows the linked product's Enhet, or
						// nothing if no product row is linked.
						if (row["MiddelID"] == DBVariant.Value)
							gridRequest.gridFormat.isOwnerDrawn = true;
						else if (middel != null)
							gridRequest.text = middel["Enhet"].ToString();
						break;
					// The pest and note columns use the same GetNotat, each with its own relation.
					case 7: GetNotat(row, "skadegjørerSproyt", gridRequest); break;
					case 8: GetNotat(row, "notaterSproyt", gridRequest); break;
				}
			}
			return 0;
		}

		protected override int OnEditButtonClick(object sender, GridRequest gridRequest)
		{
			if (gridRequest.blockRowIndex == 1 && gridRequest.blockColumnIndex == 1)
			{
				DataRowPlaceHolder row = placeHolders[gridRequest.rowIndex];
				switch (gridRequest.columnIndex)
				{
					case 1: QueryDate(row, "Dato", "Dato", gridRequest); break;
					// The clock edits the same Dato field as the date column.
					case 2: QueryTime(row, "Dato", "Klokkeslett", gridRequest); break;
					// The combo box is hidden before the product dialog opens.
					case 4: grid.comboBox.Visible = false; QueryPlantevernmiddel(row, "Middel", gridRequest); break;
					case 7: QuerySkadegjører(row, "Skadegjører", gridRequest); break;
					case 8: QueryNotat(row, "Notat", gridRequest); break;
				}
			}
			return 0;
		}

		protected override int OnInitializeComboBox(object sender, GridRequest gridRequest)
		{
			if (gridRequest.blockRowIndex == 1 && gridRequest.blockColumnIndex == 1)
			{
				DataRow row = placeHolders[gridRequest.rowIndex].dataRows[0];
				switch (gridRequest.columnIndex)
				{
					case 3: InitializeComboBoxFromSkifteTidspunkt(row, "Tidspunkt"); break;
					// The product list is app.Sprøytemidler, with the row's current MiddelID
					// passed along.
					case 4: InitializeComboBoxFromValues(app.Sprøytemidler, row["MiddelID"]); break;
				}
			}
			return 0;
		}

		protected override int OnSetComboBoxValue(object sender, GridRequest gridRequest)
		{
			if (gridRequest.blockRowIndex == 1 && gridRequest.blockColumnIndex == 1 && grid.comboBox.SelectedItem != null)
			{
				DataRowPlaceHolder row = placeHolders[gridRequest.rowIndex];
				switch (gridRequest.columnIndex)
				{
					case 3:
						row["Tidspunkt"] = ((StringShort)grid.comboBox.SelectedItem).Value;
						break;
					case 4:
						int id = ((StringInt)grid.comboBox.SelectedItem).Value;
						row["MiddelID"] = id;
						DataRow middel = app.FinnBlanding(id);
						// A mixture gets amount 1.0; a single product takes its own Mengde.
						// Columns 5 and 6 are then redrawn, since both depend on the product.
						row["Mengde"] = app.IsMixture(middel) ? 1.0f : middel["Mengde"];
						grid.ScheduleRepaint(1, 1, gridRequest.rowIndex, 5);
						grid.ScheduleRepaint(1, 1, gridRequest.rowIndex, 6);
						break;
				}
			}
			return 0;
		}

		protected override int OnSetCellText(object sender, GridRequest gridRequest)
		{
			if (gridRequest.blockRowIndex == 1 && gridRequest.blockColumnIndex == 1 && gridRequest.columnIndex == 5)
			{
				// Only Mengde, column 5, takes typed text.
				ParseFloat(placeHolders[gridRequest.rowIndex], "Mengde", gridRequest.text);
			}
			return 0;
		}
	}
}
