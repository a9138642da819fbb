/*
 * Shows an array of data rows in a grid as a narrow selection-marker column plus the three columns
 * Middel, Mengde and Enhet, under one header row. The grid pulls everything through the overridden
 * callbacks: counts and sizes, then cell text and format, then edits written back into the rows.
 * DataRows is the shared state that every data-row callback indexes by rowIndex. Middel and Enhet
 * are shown from the parent row found through the "blandingskomponent" relation. Mengde is read
 * from and written to the row itself. Clicking a data row keeps exactly one row selected, and that
 * row is shown by a black marker cell.
 */
using System;
using System.Windows.Forms;
using System.Data;

namespace SkifteplanPDA
{
    public class ComponentGridHandler : GridHandler
    {
        /// <summary>
        /// Starts empty, so the data block has zero rows until DataRows is assigned.
        /// </summary>
        private System.Data.DataRow[] dataRows = new System.Data.DataRow[] {};

        public ComponentGridHandler(Lantanix.Skifteplan.ApplicationLogic app, Garnovia.Components.Controls.CEGrid grid)
            : base(app, grid)
        {
        }

        public DataRow[] DataRows
        {
            get { return dataRows; }
            // Resizing after assignment makes the grid ask OnGetRowCount again, so the new array
            // length takes effect.
            set { dataRows = value; grid.ResizeGrid(); }
        }


        protected override int OnGetColumnCount(object sender, Garnovia.Components.Controls.GridRequest gridRequest)
        {
            int ret = 0;
            if (gridRequest.blockColumnIndex == 0)
            {
                ret = 1;
            }
            else if (gridRequest.blockColumnIndex == 1)
            {
                ret = 3; // Middel/Mengde/Enhet
            }
            return ret;
        }

        protected override int OnGetColumnWidth(object sender, Garnovia.Components.Controls.GridRequest gridRequest)
        {
            int ret = 0;
            if (gridRequest.blockColumnIndex == 0)
            {
                // Widths are scaled by dpiFactorX and rounded by adding 0.5 before truncating. For
                // example, a factor of 2 gives 32.5, which becomes 32 pixels.
                ret = (int)(16f * dpiFactorX + 0.5f);
            }
            else if (gridRequest.blockColumnIndex == 1)
            {
                switch (gridRequest.columnIndex)
                {
                    case 0: // Middel
                        // With a factor of 1.5, 80 becomes 120.5, which is 120 pixels. Any column
                        // index other than 0 to 2 gets width 0.
                        ret = (int)(80f * dpiFactorX + 0.5f);
                        break;
                    case 1:  // Mengde
                        ret = (int)(50f * dpiFactorX + 0.5f);
                        break;
                    case 2:  // Enhet
                        ret = (int)(50f * dpiFactorX + 0.5f);
                        break;
                }
            }
            return ret;
        }

        protected override int OnGetRowCount(object sender, Garnovia.Components.Controls.GridRequest gridRequest)
        {
            int ret = 0;
            if (gridRequest.blockRowIndex == 0)
            {
                // Block row 0 is the single header row. Block row 1 holds one grid row per entry
                // in dataRows.
                ret = 1;
            }
            else if (gridRequest.blockRowIndex == 1)
            {
                ret = dataRows.Length;
            }
            return ret;
        }

        protected override int OnGetRowHeight(object sender, Garnovia.Components.Controls.GridRequest gridRequest)
        {
            // Every row has the same height, whatever its block.
            return (int)(16f * dpiFactorY + 0.5f);
        }

        protected override int OnRequestCell(object sender, Garnovia.Components.Controls.GridRequest gridRequest)
        {
            gridRequest.text = "";
            // The data cells of the marker column have no text and are drawn by OnDrawCell.
            if (gridRequest.blockRowIndex == 1 && gridRequest.blockColumnIndex == 0)
            {
                switch (gridRequest.columnIndex)
                {
                    case 0:
                        gridRequest.gridFormat.isOwnerDrawn = true;
                        break;
                }
            }
            else if (gridRequest.blockRowIndex == 0 && gridRequest.blockColumnIndex == 1)
            {
                switch (gridRequest.columnIndex)
                {
                    case 0: // Middel
                        gridRequest.text = "Middel";
                        break;
                    case 1: // Mengde
                        gridRequest.text = "Mengde";
                        break;
                    case 2: // Enhet
                        gridRequest.text = "Enhet";
                        break;
                }
            }
            else if (gridRequest.blockRowIndex == 1 && gridRequest.blockColumnIndex == 1)
            {
                System.Data.DataRow r = dataRows[gridRequest.rowIndex];
                
                // The parent row may be missing, and then Middel and Enhet stay blank. The text
                // was already cleared above.
                System.Data.DataRow mr = r.GetParentRow("blandingskomponent");
                gridRequest.text = "";
                switch (gridRequest.columnIndex)
                {
                    case 0: // Middel ComboBox
                        if (mr != null)
                            gridRequest.text = mr["Middel"].ToString();
                        gridRequest.gridFormat.hasComboBox = true;
                        break;
                    case 1: // Mengde
                        object o = r["Mengde"];
                        if (o != DBNull.Value)
                            gridRequest.text = ((float)o).ToString("0.00;#.##");
                        gridRequest.gridFormat.dataType = typeof(float);
                        gridRequest.gridFormat.horizontalAlignment = HorizontalAlignment.Right;
                        // Mengde is the only column that gets a text box. Its edits come back
                        // through OnSetCellText.
                        gridRequest.gridFormat.hasTextBox = true;
                        break;
                    case 2: // Enhet
                        if (mr != null)
                            gridRequest.text = mr["Enhet"].ToString();
                        gridRequest.gridFormat.horizontalAlignment = HorizontalAlignment.Center;
                        break;
                }
            }
            return 0;
        }

        protected override int OnSetCellText(object sender, Garnovia.Components.Controls.GridRequest gridRequest)
        {
            // Only the Mengde column is written back. Edits to other cells are ignored.
            if (gridRequest.blockRowIndex == 1 && gridRequest.blockColumnIndex == 1)
            {
                DataRow r = dataRows[gridRequest.rowIndex];
                switch (gridRequest.columnIndex)
                {
                    case 1: 
                        ParseFloat(r, "Mengde", gridRequest.text);
                        break;
                }

            }
            return 0;
        }

        /// <summary>
        /// Empty input or input that fails to parse stores DBNull instead of throwing. For example,
        /// "abc" clears the field. ParseFloat and ParseShort follow the same pattern for their
        /// types.
        /// </summary>
        public void ParseInt(DataRow row, string field, string Value)
        {
            if (Value == "")
            {
                row[field] = DBNull.Value;
                return;
            }
            try
            {
                row[field] = int.Parse(Value);
            }
            catch
            {
                row[field] = DBNull.Value;
            }
        }

        public void ParseFloat(DataRow row, string field, string Value)
        {
            if (Value == "")
            {
                row[field] = DBNull.Value;
                return;
            }
            try
            {
                // float.Parse uses the current culture, so the decimal separator the user must
                // type depends on device settings.
                row[field] = float.Parse(Value);
            }
            catch
            {
                row[field] = DBNull.Value;
            }
        }

        public void ParseShort(DataRow row, string field, string Value)
        {
            if (Value == "")
            {
                row[field] = DBNull.Value;
                return;
            }
            try
            {
                row[field] = short.Parse(Value);
            }
            catch
            {
                row[field] = DBNull.Value;
            }

        }
        
        protected override int OnInitializeComboBox(object sender, Garnovia.Components.Controls.GridRequest gridRequest)
        {
            if (gridRequest.blockRowIndex == 1 && gridRequest.blockColumnIndex == 1)
            {
                DataRow r = dataRows[gridRequest.rowIndex];
                DataRow mr = r.GetParentRow("blandingskomponent");
                
                switch (gridRequest.columnIndex)
                {
                    case 0: // Middel
                        // The first pass counts the rows for which app.IsMixture is false, so that
                        // the array can be sized exactly. The second pass fills it in the same
                        // order.
                        int n = 0;
                        foreach (DataRow r2 in app.Plvern.Rows)
                        {
                            if(!app.IsMixture(r2))
                                n++;
                        }
                        

                        Garnovia.Components.StringInt[] items = new Garnovia.Components.StringInt[n];
                        n = 0;
                        foreach (DataRow r2 in app.Plvern.Rows)
                        {
                            if (!app.IsMixture(r2))
                                items[n++] = new Garnovia.Components.StringInt((int)r2["ID"], r2["Middel"].ToString());
                        }
                        // The row's current MiddelID is passed in as the value to preselect.
                        InitializeComboBoxFromValues(items, r["MiddelID"]);
                         break;
                }
            }
            return 0;
        }

        protected override int OnSetComboBoxValue(object sender, Garnovia.Components.Controls.GridRequest gridRequest)
        {
            if (gridRequest.blockRowIndex == 1 && gridRequest.blockColumnIndex == 1)
            {
                DataRow r = dataRows[gridRequest.rowIndex];
				DataRow mr;
				switch(gridRequest.columnIndex)
                {
                    case 0:
                        // The selected item's Value is the ID stored in OnInitializeComboBox.
                        r["MiddelID"] = ((Garnovia.Components.StringInt)grid.comboBox.SelectedItem).Value;
                        // The parent is looked up after MiddelID has been changed, so the defaults
                        // come from the newly chosen row.
                        mr = r.GetParentRow("blandingskomponent");
                        // Choosing a Middel overwrites the row's Mengde and Enhet with the
                        // parent's values, replacing any amount entered earlier.
                        r["Mengde"] = mr["Mengde"];
                        r["Enhet"] = mr["Enhet"];
                        // Repaints the whole data-block row, which makes Mengde and Enhet show the
                        // copied values.
                        grid.ScheduleRepaint(1, 1, gridRequest.rowIndex, -1);
                        break;
                }
            }
            return 0;
        }

        protected override int OnCellClick(object sender, Garnovia.Components.Controls.GridRequest gridRequest)
        {
            if (gridRequest.blockRowIndex == 1)
            {
                // The previously selected rows are repainted before the selection is cleared, so
                // that their black markers get erased.
                int[] rowIndexes = grid.SelectedRowIndexes;
                for (int i = 0; i < rowIndexes.Length; i++)
                    grid.ScheduleRepaint(1, 0, rowIndexes[i], -1);
                grid.ClearRowSelection();
                // Selection is reset to the clicked row alone, even if several rows were selected
                // before.
                grid.SelectRow(gridRequest.rowIndex);
                grid.ScheduleRepaint(1, 0, gridRequest.rowIndex, -1);

            }
            // The base handler still runs for every click, including clicks on the header row.
            return base.OnCellClick(sender, gridRequest);
        }

        protected override int OnDrawCell(object sender, Garnovia.Components.Controls.GridRequest gridRequest, System.Drawing.Graphics g)
        {
            if (gridRequest.blockRowIndex == 1 && gridRequest.blockColumnIndex == 0)
            {
                int col = gridRequest.columnIndex;
                if (col == 0 && grid.IsRowSelected(gridRequest.rowIndex))
                    g.FillRectangle(System.Drawing.Brushes.Black, gridRequest.cellBounds);
            }
            return 0;
        }


    }
}
