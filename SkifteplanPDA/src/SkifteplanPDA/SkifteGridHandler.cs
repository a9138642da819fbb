/*
 * Lists the rows of app.Skiftetabell by position, with a marker column on the left and the name,
 * plus the crop when ShowSkifteOgVekstnavn is set. Clicking a data row toggles its selection,
 * repaints the marker and raises OnSelectionChanged. SelectedRows then turns the selected grid row
 * indexes back into table rows, which MainForm hands to the detail tabs.
 */
using System;
using System.Data;
using System.Drawing;
using Lantanix.Skifteplan;
using Garnovia.Components.Controls;

namespace SkifteplanPDA
{
	/// <summary>
	/// Viser skiftene; et klikk velger eller fjerner et skifte fra utvalget
	/// </summary>
	public class SkifteGridHandler : GridHandler
	{
		public event EventHandler OnSelectionChanged;

		public SkifteGridHandler(ApplicationLogic app, CEGrid grid)
			: base(app, grid)
		{
		}

		/// <summary>
		/// De valgte radene i skiftdat
		/// </summary>
		public DataRow[] SelectedRows
		{
			get
			{
				// A grid row index equals the row's position in Skiftetabell.Rows, the same
				// mapping OnRequestCell uses; selected indexes 0 and 2 give the first and third
				// rows.
				int[] indexes = grid.SelectedRowIndexes;
				DataRow[] rows = new DataRow[indexes.Length];
				for (int i = 0; i < indexes.Length; i++)
					rows[i] = app.Skiftetabell.Rows[indexes[i]];
				return rows;
			}
		}

		protected override int OnGetColumnCount(object sender, GridRequest gridRequest)
		{
			if (gridRequest.blockColumnIndex == 0)
				return 1;
			else if (gridRequest.blockColumnIndex == 1)
				return app.ShowSkifteOgVekstnavn ? 2 : 1;
			return 0;
		}

		protected override int OnGetColumnWidth(object sender, GridRequest gridRequest)
		{
			if (gridRequest.blockColumnIndex == 0)
				return (int)(16f * dpiFactorX + 0.5f);
			// In block column 1, index 0 (the name) gets 120 and index 1 (the crop) gets 80. 120
			// at dpiFactorX 1.5 gives 180.5, truncated to 180.
			if (gridRequest.columnIndex == 1)
				return (int)(80f * dpiFactorX + 0.5f);
			return (int)(120f * dpiFactorX + 0.5f);
		}

		protected override int OnGetRowCount(object sender, GridRequest gridRequest)
		{
			if (gridRequest.blockRowIndex == 0)
				return 1;
			else if (gridRequest.blockRowIndex == 1)
				return app.Skiftetabell.Rows.Count;
			return 0;
		}

		protected override int OnGetRowHeight(object sender, GridRequest gridRequest)
		{
			return (int)(16f * dpiFactorY + 0.5f);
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
				gridRequest.text = gridRequest.columnIndex == 0 ? "Skifte" : "Vekst";
			}
			else if (gridRequest.blockRowIndex == 1 && gridRequest.blockColumnIndex == 1)
			{
				DataRow row = app.Skiftetabell.Rows[gridRequest.rowIndex];
				// A DBNull value shows as empty text.
				gridRequest.text = row[gridRequest.columnIndex == 0 ? "Navn" : "Vekst"].ToString();
			}
			return 0;
		}

		protected override int OnCellClick(object sender, GridRequest gridRequest)
		{
			if (gridRequest.blockRowIndex == 1)
			{
				grid.ToggleRowSelection(gridRequest.rowIndex);
				// Repaints block column 0 of that row, where OnDrawCell draws the marker.
				grid.ScheduleRepaint(1, 0, gridRequest.rowIndex, -1);
				if (OnSelectionChanged != null)
					OnSelectionChanged(this, EventArgs.Empty);
			}
			return 0;
		}

		protected override int OnDrawCell(object sender, GridRequest gridRequest, Graphics g)
		{
			if (gridRequest.blockRowIndex == 1 && gridRequest.blockColumnIndex == 0 && grid.IsRowSelected(gridRequest.rowIndex))
				g.FillRectangle(Brushes.Black, gridRequest.cellBounds);
			return 0;
		}
	}
}
