/*
 * Drives a grid that lists the child rows of the selected parent rows, matched on SkifteID, and
 * lets the user edit, add and delete them. Assigning SelectedParentRows filters the subclass's
 * Table and wraps the matches in DataRowPlaceHolder objects, one per row or grouped by
 * GetColapseKey when spesifiserteRader is false. It then selects the first grid row and raises
 * OnSelecedParentChanged; cell clicks move the selection and raise the same event. The grid
 * callbacks read placeHolders for row counts and cell content, while the Get* and Query* helpers
 * format or edit one field through a placeholder. Subclasses must supply Table and
 * ParentRelationName, since the base versions return null and throw.
 */
using System;

namespace SkifteplanPDA
{
	public class SkifteplanDetailGridHandler : GridHandler
	{

		/// <summary>
		/// Parent rows last given to SelectedParentRows. The setter compares new values against
		/// this array, so setting it to null first forces a rebuild.
		/// </summary>
		protected System.Data.DataRow[] selectedParentRows;
		/// <summary>
		/// Child rows of Table whose SkifteID matches one of selectedParentRows, in the order
		/// Table.Select returns them.
		/// </summary>
		protected System.Data.DataRow[] dataRows;
		/// <summary>
		/// One entry per grid body row; OnGetRowCount and the cell helpers index it by grid row
		/// index. It stays null until SelectedParentRows is first assigned.
		/// </summary>
		protected DataRowPlaceHolder[] placeHolders;
		public System.Data.DataRow selectedParent;
		/// <summary>
		/// Parent rows of the placeholder in the selected grid row, taken through
		/// ParentRelationName; empty when the grid has no rows.
		/// </summary>
		public System.Data.DataRow[] selectedParents;
		
		EventHandler OnSelecedParentChangedHandler;
		/// <summary>
		/// When true each data row gets its own grid row; when false, rows sharing a GetColapseKey
		/// value are merged into one placeholder. The "Spesifisert" menu item toggles it.
		/// </summary>
		public bool spesifiserteRader = true;
		
		public SkifteplanDetailGridHandler(Lantanix.Skifteplan.ApplicationLogic app, Garnovia.Components.Controls.CEGrid grid) : base (app, grid)
		{
		}
		/// <summary>
		/// Grouping key used when spesifiserteRader is false; rows returning equal keys end up in
		/// the same placeholder.
		/// </summary>
		virtual protected string GetColapseKey(System.Data.DataRow row)
		{
			return "";
		}
		virtual protected System.Data.DataTable Table
		{
			get
			{
				return null;
			}
		}
		
		/// <summary>
		/// Rebuilds placeHolders only when the new array differs element by element from the stored
		/// one. SelectedParentChanged is raised in both cases.
		/// </summary>
		virtual public System.Data.DataRow[] SelectedParentRows
		{
			set
			{
				if(!IsEqual(selectedParentRows, value))
				{
					selectedParentRows = value;
					// Builds an OR filter over the parents' ID column, e.g. parents with ID 1 and
					// 5 give "SkifteID=1 or SkifteID=5".
					string filter = "";
					foreach(System.Data.DataRow row in selectedParentRows)
					{
						if(filter != "")
						{
							filter += " or ";
						}
						filter += "SkifteID=" + row["ID"].ToString();
					}
					
					if(filter != "")
					{
						dataRows = Table.Select(filter);
						if(!this.spesifiserteRader)
						{
							//Finn unike datarader
							System.Collections.Hashtable rowsByKey = new System.Collections.Hashtable(10);
							// Groups rows by key: the first row with a new key creates its
							// placeholder, and later rows with that key are added to it.
							for(int i=0; i < dataRows.Length; i++)
							{
								string key = GetColapseKey(dataRows[i]);
								DataRowPlaceHolder row = (DataRowPlaceHolder)rowsByKey[key];
								if(row == null)
								{
									row = new DataRowPlaceHolder();
									rowsByKey[key] = row;
								}
								row.Add(dataRows[i]);
							}
							this.placeHolders = new DataRowPlaceHolder[rowsByKey.Count];
							int index = 0;
							// Hashtable key order is unspecified, so grouped grid rows need not
							// follow the order of dataRows.
							foreach(string key in rowsByKey.Keys)
							{
								this.placeHolders[index++] = (DataRowPlaceHolder)rowsByKey[key];
							}
						}
						else
						{
							this.placeHolders = new DataRowPlaceHolder[dataRows.Length];
							for(int i=0; i < dataRows.Length; i++)
							{
								this.placeHolders[i] = new DataRowPlaceHolder();
								this.placeHolders[i].Add(this.dataRows[i]);
							}
						}		
					}
					else
					{
						// No parents, so the filter is empty and Table is not queried; the grid is
						// emptied instead.
						this.placeHolders = new DataRowPlaceHolder[0];
						this.selectedParents = new System.Data.DataRow[0];
					}
					
					// Called after placeHolders has been replaced, since OnGetRowCount reads that
					// array.
					this.grid.ResizeGrid();
					if(this.placeHolders.Length > 0)
					{
						this.grid.ClearRowSelection();
						this.grid.SelectRow(0);
						// The first grid row is selected by default, and selectedParents follows
						// it so listeners see a consistent state.
						selectedParents = this.placeHolders[0].GetParentRows(this.ParentRelationName);
					}
					else
					{
						this.grid.ClearRowSelection();
						this.selectedParents = new System.Data.DataRow[0];
					}
				}
				SelectedParentChanged();
			}
		}
		/// <summary>
		/// Two nulls count as equal, one null as different. Otherwise arrays are equal only when
		/// they have the same length and reference the same rows at the same positions, so a
		/// reordered array counts as a change.
		/// </summary>
		protected bool IsEqual(System.Data.DataRow[] r1, System.Data.DataRow[] r2)
		{
			if(r1 == null && r2 == null)
			{
				return true;
			}
			if(r1 == null)
			{
				return false;
			}
			if(r2 == null)
			{
				return false;
			}
			if(r1.Length != r2.Length)
			{
				return false;
			}
			for(int i = 0; i < r1.Length; i++)
			{
				if(r1[i] != r2[i])
				{
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Paints the selection marker: a selected body row (block row 1) gets its first-column
		/// cell filled black.
		/// </summary>
		override protected int OnDrawCell(object sender, Garnovia.Components.Controls.GridRequest gridRequest, System.Drawing.Graphics g)
		{
			if(gridRequest.blockColumnIndex == 0 && gridRequest.blockRowIndex == 1)
			{
				if(grid.IsRowSelected(gridRequest.rowIndex))
				{
					g.FillRectangle(System.Drawing.Brushes.Black, gridRequest.cellBounds);
				}
			}
			return 0;
		}
		/// <summary>
		/// Block row 0 is a single header row. The body has one row per placeholder, or none before
		/// any parents have been assigned.
		/// </summary>
		override protected int OnGetRowCount(object sender, Garnovia.Components.Controls.GridRequest gridRequest)
		{
			if(gridRequest.blockRowIndex == 0)
				return 1;
			else if(gridRequest.blockRowIndex == 1 && placeHolders != null)
				return placeHolders.Length;
			return 0;
		}
		/// <summary>
		/// Scales the 16-pixel base height by dpiFactorY and rounds: a factor of 2.0 gives 32
		/// pixels.
		/// </summary>
		override protected int OnGetRowHeight(object sender, Garnovia.Components.Controls.GridRequest gridRequest)
		{
			return (int)(16f * dpiFactorY + 0.5f);
		}
		override protected int OnContextMenuPopUp(object sender, Garnovia.Components.Controls.GridRequest gridRequest)
		{
			BuildDetailGridMenu(gridRequest);
			return 0;
		}
		/// <summary>
		/// Every context menu item is wired here, and the subclass's Table is passed on as the
		/// target for new rows.
		/// </summary>
		override protected void MenuItem_Click(object sender, EventArgs e)
		{
			DetailGridMenuItem_Click(sender, Table);
		}
		/// <summary>
		/// Relation from a child row to its parent row. Subclasses must override it; the setter,
		/// cell clicks and several helpers call it.
		/// </summary>
		virtual protected string ParentRelationName
		{
			get
			{
				throw new Exception("ParentRelationName må overrides");
			}
		}
		
		/// <summary>
		/// Explicit accessors over a private delegate, so that SelectedParentChanged and
		/// OnCellClick can invoke it directly.
		/// </summary>
		public event System.EventHandler OnSelecedParentChanged
		{
			add
			{
				OnSelecedParentChangedHandler += value;
			}
			remove
			{
				OnSelecedParentChangedHandler -= value;
			}
		}
		protected void SelectedParentChanged()
		{
			if(OnSelecedParentChangedHandler != null)
				OnSelecedParentChangedHandler(this, System.EventArgs.Empty);
		}
		/// <summary>
		/// Only body clicks change the selection. The previous marker cell is repainted before the
		/// selection is cleared, so its black fill disappears.
		/// </summary>
		override protected int OnCellClick(object sender, Garnovia.Components.Controls.GridRequest gridRequest)
		{
			if(gridRequest.blockRowIndex == 1)
			{
				int[] rows = grid.SelectedRowIndexes;
				if(rows.Length > 0)
				{
					grid.ScheduleRepaint(1, 0, grid.SelectedRowIndexes[0], 0);
				}
				grid.ClearRowSelection();
				grid.SelectRow(gridRequest.rowIndex);
				grid.ScheduleRepaint(1, 0, gridRequest.rowIndex, 0);
				// Keeps selectedParents in step with the clicked row before listeners are
				// notified.
				this.selectedParents = placeHolders[gridRequest.rowIndex].GetParentRows(ParentRelationName);
				if(OnSelecedParentChangedHandler != null)
					OnSelecedParentChangedHandler(this, System.EventArgs.Empty);
			}
			return 0;
		}
		
		/// <summary>
		/// Without a DatoType column, any non-null value counts as having a time. With the column,
		/// bit 2 of DatoType decides: DatoType 3 reports both a date and a time, and 1 reports a
		/// date only.
		/// </summary>
		protected bool HasTime(System.Data.DataRow row, string dateTimeFieldName)
		{
			bool hasFlags = (row.Table.Columns["DatoType"] != null);
			object val = row[dateTimeFieldName];
			if(val == System.DBNull.Value)
			{
				return false;
			}
			else if(hasFlags)
			{
				val = row["DatoType"];
				if(val == System.DBNull.Value)
				{
					return false;
				}
				int flags = (int)val;
				if((flags & 2) != 0)
				{
					return true;
				}
			}
			else
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Mirrors HasTime but tests bit 1 of DatoType, e.g. DatoType 2 means the row has a time
		/// and no date.
		/// </summary>
		protected bool HasDate(System.Data.DataRow row, string dateTimeFieldName)
		{
			bool hasFlags = (row.Table.Columns["DatoType"] != null);
			object val = row[dateTimeFieldName];
			if(val == System.DBNull.Value)
			{
				return false;
			}
			else if(hasFlags)
			{
				val = row["DatoType"];
				if(val == System.DBNull.Value)
				{
					return false;
				}
				int flags = (int)val;
				if((flags & 1) != 0)
				{
					return true;
				}
			}
			else
			{
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Returns only the date part of a stored value. A null value falls back to the current
		/// date and time, without truncation.
		/// </summary>
		protected DateTime GetDate(System.Data.DataRow row, string dateFieldName)
		{
			object obj = row[dateFieldName];
			if(obj == System.DBNull.Value)
			{
				return DateTime.Now;
			}
			else
			{
				DateTime dt = (DateTime)obj;
				return new DateTime(dt.Year, dt.Month, dt.Day);
			}
		}
		/// <summary>
		/// Reads the existing value from the placeholder's first data row and writes through the
		/// placeholder. With DatoType present, the old time of day is kept and the date bit is set
		/// while the time bit is preserved: an old DatoType of 2 becomes 3, and null becomes 1.
		/// </summary>
		protected void SetDate(DataRowPlaceHolder row, string dateFieldName, DateTime date)
		{
			bool hasFlags = (row.Table.Columns["DatoType"] != null);
			
			System.Data.DataRow dr = row.dataRows[0];
			object obj = dr[dateFieldName];
			if(hasFlags)
			{
				DateTime dt = (obj == System.DBNull.Value) ? DateTime.Now : (DateTime)obj;
				row[dateFieldName] = new DateTime(date.Year, date.Month, date.Day, dt.Hour, dt.Minute, dt.Second);
				obj = dr["DatoType"];
				if(obj == System.DBNull.Value)
				{
					row["DatoType"] = 1;
				}
				else
				{
					row["DatoType"] = ((int)obj & 2) + 1;
				}
			}
			else
			{
				row[dateFieldName] = date;
			}
		}

		/// <summary>
		/// Moves the stored time of day onto today's date, so callers should use only the hour,
		/// minute and second.
		/// </summary>
		protected DateTime GetTime(System.Data.DataRow row, string dateFieldName)
		{
			object obj = row[dateFieldName];
			if(obj == System.DBNull.Value)
			{
				return DateTime.Now;
			}
			else
			{
				DateTime dt = (DateTime)obj;
				DateTime now = DateTime.Now;
				return new DateTime(now.Year, now.Month, now.Day, dt.Hour, dt.Minute, dt.Second);
			}
		}
		
		/// <summary>
		/// Keeps the stored date and replaces the time of day. DatoType gets bit 2 while bit 1 is
		/// preserved: an old value of 1 becomes 3, and null becomes 2. A null stored value takes
		/// the whole time argument, date included.
		/// </summary>
		protected void SetTime(DataRowPlaceHolder row, string dateFieldName, DateTime time)
		{
			bool hasFlags = (row.Table.Columns["DatoType"] != null);
			System.Data.DataRow dr = row.dataRows[0];
			if(hasFlags)
			{
				object obj = dr[dateFieldName];
				if(obj == System.DBNull.Value)
				{
					row[dateFieldName] = time;
				}
				else
				{
					DateTime dt = (DateTime)obj;
					row[dateFieldName] = new DateTime(dt.Year, dt.Month, dt.Day, time.Hour, time.Minute, time.Second);
				}
				obj = dr["DatoType"];
				if(obj == System.DBNull.Value)
				{
					row["DatoType"] = 2;
				}
				else
				{
					row["DatoType"] = ((int)obj & 1) + 2;
				}
			}
			else
			{
				row[dateFieldName] = time;
			}			
		}
		
		/// <summary>
		/// Shows the shared calendar and writes the chosen date only on OK. It returns true only
		/// when the user confirmed.
		/// </summary>
		protected bool QueryDate(DataRowPlaceHolder row, string dateTimeField, string caption, Garnovia.Components.Controls.GridRequest gridRequest)
		{
			bool result = false;
			CalendarForm calendarForm = this.Calendar;
			if(HasDate(row.dataRows[0], dateTimeField))
			{
				calendarForm.SelectedDate = GetDate(row.dataRows[0], dateTimeField);
			}
			else
			{
				// Without a date, the dialog opens on today's month and day in app.CurrentYear,
				// with the day clamped to that month's length; 29 February becomes the 28th when
				// CurrentYear is not a leap year.
				DateTime now = DateTime.Now;
				calendarForm.SelectedDate = new DateTime(app.CurrentYear, now.Month, Math.Min(now.Day, DateTime.DaysInMonth(app.CurrentYear, now.Month)));
			}
			
			int year = app.CurrentYear;
			// The year can only be CurrentYear or the following year.
			calendarForm.Year.Minimum = year;
			calendarForm.Year.Maximum = year+1;
			calendarForm.Year.Value = year;
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
			if(calendarForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				SetDate(row, dateTimeField, calendarForm.SelectedDate);
				grid.ScheduleRepaint(1, 1, gridRequest.rowIndex, gridRequest.columnIndex);
				grid.StartInvalidate();
				result = true;
			}
			return result;
		}
		/// <summary>
		/// Opens a time dialog seeded with the stored time, or the current time when there is none.
		/// On OK it writes the chosen hour and minute with seconds set to zero.
		/// </summary>
		protected bool QueryTime(DataRowPlaceHolder row, string dateTimeField, string caption, Garnovia.Components.Controls.GridRequest gridRequest)
		{
			bool result = false;
			TimeForm timeForm = new TimeForm();
			timeForm.infoLabel.Text = caption;
			DateTime now = DateTime.Now;
			if(HasTime(row.dataRows[0], dateTimeField))
			{
				now = GetTime(row.dataRows[0], dateTimeField);
			}
			timeForm.Hour = now.Hour;
			timeForm.Minute = now.Minute;
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
			if(timeForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				SetTime(row, dateTimeField, new DateTime(now.Year, now.Month, now.Day, timeForm.Hour, timeForm.Minute, 0));
				grid.ScheduleRepaint(1, 1, gridRequest.rowIndex, gridRequest.columnIndex);
				grid.Repaint();
				result = true;
			}
			timeForm.Dispose();
			return result;
		}
		/// <summary>
		/// Fills a note cell. DBVariant.Value makes the cell owner-drawn; otherwise it shows a
		/// shortened preview of the note found through the relation.
		/// </summary>
		protected void GetNotat(DataRowPlaceHolder row, string relation, Garnovia.Components.Controls.GridRequest gridRequest)
		{
			object obj =  row["NotaterID"];
			if(obj == DBVariant.Value)
			{
				gridRequest.gridFormat.isOwnerDrawn = true;
			}
			else
			{
				gridRequest.text = GetNote(row.dataRows[0], relation);
			}
			gridRequest.gridFormat.hasEditButton = true;
			gridRequest.gridFormat.verticalAlignment = Garnovia.Components.Controls.VerticalAlignment.Top;
		}
		/// <summary>
		/// Turns CRLF line breaks into spaces, merges doubled spaces and cuts anything over 20
		/// characters: a 25-character note shows its first 20 characters followed by "...".
		/// </summary>
		protected string GetNote(System.Data.DataRow row, string relationName)
		{
			string result = "";
			System.Data.DataRow note = row.GetParentRow(relationName);
			if(note != null)
			{
				result = note["Data"].ToString();
				result = result.Replace("\r\n", " ");
				result = result.Replace("  ", " ");
				if(result.Length > 20)
				{
					result = result.Substring(0, 20) + "...";
				}
			}
			return result;
		}

		/// <summary>
		/// Opens the note editor on a table named "skadegjører" followed by the row's table name,
		/// e.g. TableName "X" gives "skadegjørerX", keyed by SkadegjorerID.
		/// </summary>
		protected void QuerySkadegjører(DataRowPlaceHolder row, string caption, Garnovia.Components.Controls.GridRequest gridRequest)
		{
			string tableName = "skadegjører" + row.Table.TableName;
			Notatblokk notatblokk = new Notatblokk(app, row, tableName, "SkadegjorerID");
			notatblokk.infoLabel.Text = caption;
			if(notatblokk.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				grid.ScheduleRepaint(1, 1, gridRequest.rowIndex, gridRequest.columnIndex);
				grid.Repaint();
			}
			notatblokk.Dispose();
		}

		/// <summary>
		/// A selectedID of -1 after OK means nothing was chosen, and the row is left untouched.
		/// </summary>
		protected void QueryPlantevernmiddel(DataRowPlaceHolder row, string caption, Garnovia.Components.Controls.GridRequest gridRequest)
		{
			BlandingDialog blandingForm = new BlandingDialog(app, row["MiddelID"], row.dataRows[0]);
			if(blandingForm.ShowDialog() == System.Windows.Forms.DialogResult.OK && blandingForm.selectedID != -1)
			{
				int val = blandingForm.selectedID;
				row["MiddelID"] = val;
				System.Data.DataRow[] tmpRows = app.Plvern.Select("ID=" + val.ToString());
				// For a mixture the amount is reset to 1.0; otherwise the chosen entry's own
				// Mengde is copied into the row.
				if(app.IsMixture(tmpRows[0]))
				{
					row["Mengde"] = 1.0f;
				}
				else
				{
					row["Mengde"] = tmpRows[0]["Mengde"];
				}
				// The hard-coded columns 4, 5 and 6 of this row are repainted, since the chosen
				// entry changes what they show.
				grid.ScheduleRepaint(1, 1, gridRequest.rowIndex, 4);
				grid.ScheduleRepaint(1, 1, gridRequest.rowIndex, 5);
				grid.ScheduleRepaint(1, 1, gridRequest.rowIndex, 6);
				grid.Repaint();
			}
			blandingForm.Dispose();
		}
		/// <summary>
		/// Shows the name from the parent row reached through the relation; if no parent row is
		/// found, the cell text is left unset.
		/// </summary>
		protected void GetMiddel(DataRowPlaceHolder row, string relation, string foreignKey, string parentNameField, Garnovia.Components.Controls.GridRequest gridRequest)
		{
			object obj = row[foreignKey];
			if(obj == DBVariant.Value)
			{
				gridRequest.gridFormat.isOwnerDrawn = true;
			}
			else
			{
				System.Data.DataRow foreignKeyRow = row.dataRows[0].GetParentRow(relation);
				if(foreignKeyRow != null)
				{
					gridRequest.text = foreignKeyRow[parentNameField].ToString();
				}
			}
			gridRequest.gridFormat.hasComboBox = true;
		}
		/// <summary>
		/// DBVariant.Value gives an owner-drawn cell, null leaves the text empty, and any other
		/// value is right-aligned. The editor is always a float text box.
		/// </summary>
		protected void GetFloatField(DataRowPlaceHolder row, string fieldName, Garnovia.Components.Controls.GridRequest gridRequest)
		{
			object obj = row[fieldName];
			if(obj == DBVariant.Value)
			{
				gridRequest.gridFormat.isOwnerDrawn = true;
			}
			else if(obj != System.DBNull.Value)
			{
				gridRequest.text = ((float)obj).ToString("0.00#.##");
				gridRequest.gridFormat.horizontalAlignment = System.Windows.Forms.HorizontalAlignment.Right;
			}
			gridRequest.gridFormat.hasTextBox = true;
			gridRequest.gridFormat.dataType = typeof(float);
		}
		protected void GetShortField(DataRowPlaceHolder row, string fieldName, Garnovia.Components.Controls.GridRequest gridRequest)
		{
			object obj = row[fieldName];
			if(obj == DBVariant.Value)
			{
				gridRequest.gridFormat.isOwnerDrawn = true;
			}
			else if(obj != System.DBNull.Value)
			{
				gridRequest.text = obj.ToString();
				gridRequest.gridFormat.horizontalAlignment = System.Windows.Forms.HorizontalAlignment.Right;
			}
			gridRequest.gridFormat.hasTextBox = true;
			gridRequest.gridFormat.dataType = typeof(short);
		}
		
		/// <summary>
		/// With exactly one parent, shows its name and tints the background when okologisk is 2, 3
		/// or 4. Otherwise it counts distinct parents: three rows from two parents give "2 skifter,
		/// 3 rader".
		/// </summary>
		protected void GetSkiftenavn(DataRowPlaceHolder row, Garnovia.Components.Controls.GridRequest gridRequest)
		{
			System.Data.DataRow[] parentRows = row.GetParentRows(ParentRelationName);
			string text = "";
			if(parentRows.Length == 1)
			{
				System.Data.DataRow skifte = parentRows[0];
				text = skifte["Navn"].ToString();
				object val = skifte["okologisk"];
				if(val != System.DBNull.Value)
				{
					switch((short)val)
					{
						case 2:
							gridRequest.gridFormat.backColor = System.Drawing.Color.FromArgb(255,255,208);
							break;
						case 3:
							gridRequest.gridFormat.backColor = System.Drawing.Color.FromArgb(239,255,208);
							break;
						case 4:
							gridRequest.gridFormat.backColor = System.Drawing.Color.FromArgb(208,255,208);
							break;
					}
				}
			}
			else
			{
				System.Collections.Hashtable hash = new System.Collections.Hashtable();
				int count = 0;
				foreach(System.Data.DataRow skifte in parentRows)
				{
					if(hash[skifte] == null)
					{
						count++;
					}
					hash[skifte] = "";
				}
				text = string.Format("{0} skifter, {1} rader", count, parentRows.Length);
			}
			gridRequest.text = text;
		}
		
		/// <summary>
		/// Shows the day and month as "dd.MM", e.g. 5 March becomes "05.03". The cell is left blank
		/// when HasDate reports no date.
		/// </summary>
		protected void GetDato(DataRowPlaceHolder row, Garnovia.Components.Controls.GridRequest gridRequest)
		{
			if(row["Dato"] == DBVariant.Value || row["DatoType"] == DBVariant.Value)
			{
				gridRequest.gridFormat.isOwnerDrawn = true;
			}
			else if(HasDate(row.dataRows[0], "Dato"))
			{
				gridRequest.text = GetDate(row.dataRows[0], "Dato").ToString("dd.MM");
			}
			gridRequest.gridFormat.hasEditButton = true;
		}

		/// <summary>
		/// Shows the time as "HH.mm", e.g. 14:07 becomes "14.07". The cell is left blank when
		/// HasTime reports no time.
		/// </summary>
		protected void GetKlokke(DataRowPlaceHolder row, Garnovia.Components.Controls.GridRequest gridRequest)
		{
			if(row["Dato"] == DBVariant.Value || row["DatoType"] == DBVariant.Value)
			{
				gridRequest.gridFormat.isOwnerDrawn = true;
			}
			else if(HasTime(row.dataRows[0], "Dato"))
			{
				gridRequest.text = GetTime(row.dataRows[0], "Dato").ToString("HH.mm");
			}
			gridRequest.gridFormat.hasEditButton = true;
		}
		
		/// <summary>
		/// Tidspunkt holds a short code, and app.FinnTidspunkt turns it into display text using the
		/// row's parent.
		/// </summary>
		protected void GetTidspunkt(DataRowPlaceHolder row, Garnovia.Components.Controls.GridRequest gridRequest)
		{
			object obj = row["Tidspunkt"];
			if(obj == DBVariant.Value)
			{
				gridRequest.gridFormat.isOwnerDrawn = true;
			}
			else if(obj != System.DBNull.Value)
			{
				gridRequest.text = app.FinnTidspunkt(row.dataRows[0], this.ParentRelationName, (short)obj);
			}
			gridRequest.gridFormat.hasComboBox= true;
		}
		/// <summary>
		/// Like QuerySkadegjører, but with a "notater" table name prefix and NotaterID as the key
		/// field. Returns true only on OK.
		/// </summary>
		protected bool QueryNotat(DataRowPlaceHolder row, string caption, Garnovia.Components.Controls.GridRequest gridRequest)
		{
			bool result = false;
			string tableName = "notater" + row.Table.TableName;
			Notatblokk notatblokk = new Notatblokk(app, row, tableName, "NotaterID");
			notatblokk.infoLabel.Text = caption;
			if(notatblokk.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				grid.ScheduleRepaint(1, 1, gridRequest.rowIndex, gridRequest.columnIndex);
				grid.Repaint();
				result = true;
			}
			notatblokk.Dispose();
			return result;
		}

		protected void InitializeComboBox(System.Data.DataRow row, string fieldName)
		{
			Garnovia.Components.StringShort[] comboValues = app.GetComboValues(row.Table.TableName, fieldName);
			InitializeComboBoxFromValues(comboValues, row[fieldName]);
		}
		/// <summary>
		/// The choices come from the row's parent through ParentRelationName, not from a lookup
		/// table.
		/// </summary>
		protected void InitializeComboBoxFromSkifteTidspunkt(System.Data.DataRow row, string fieldName)
		{
			System.Data.DataRow parent = row.GetParentRow(this.ParentRelationName);
			Garnovia.Components.StringShort[] comboValues = app.GetSkifteTider(parent);
			
			InitializeComboBoxFromValues(comboValues, row[fieldName]);
		}
		/// <summary>
		/// Builds (id, Navn) pairs from app.Hdlager in row order and preselects the row's current
		/// value; the next three methods do the same for their own tables.
		/// </summary>
		protected void InitializeComboBoxFromHDLager(System.Data.DataRow row, string fieldName)
		{
			Garnovia.Components.StringInt[] comboValues = new Garnovia.Components.StringInt[app.Hdlager.Rows.Count];
			for(int i=0 ; i < comboValues.Length; i++)
			{	
				System.Data.DataRow foreignKeyRow = app.Hdlager.Rows[i];
				comboValues[i] = new Garnovia.Components.StringInt((int)foreignKeyRow["id"], foreignKeyRow["Navn"].ToString());
			}
			InitializeComboBoxFromValues(comboValues, row[fieldName]);
		}
		protected void InitializeComboBoxFromArbeidsoppgaver(System.Data.DataRow row, string fieldName)
		{
			Garnovia.Components.StringInt[] comboValues = new Garnovia.Components.StringInt[app.Arbeidsoppgaver.Rows.Count];
			for(int i=0 ; i < comboValues.Length; i++)
			{	
				System.Data.DataRow foreignKeyRow = app.Arbeidsoppgaver.Rows[i];
				comboValues[i] = new Garnovia.Components.StringInt((int)foreignKeyRow["id"], foreignKeyRow["Navn"].ToString());
			}
			InitializeComboBoxFromValues(comboValues, row[fieldName]);
		}
		protected void InitializeComboBoxFromMineralgjødsellager(System.Data.DataRow row, string fieldName)
		{
			Garnovia.Components.StringInt[] comboValues = new Garnovia.Components.StringInt[app.Gjødsel.Rows.Count];
			for(int i=0 ; i < comboValues.Length; i++)
			{	
				System.Data.DataRow foreignKeyRow = app.Gjødsel.Rows[i];
				comboValues[i] = new Garnovia.Components.StringInt((int)foreignKeyRow["id"], foreignKeyRow["Navn"].ToString());
			}
			InitializeComboBoxFromValues(comboValues, row[fieldName]);
		}
		protected void InitializeComboBoxFromKalklager(System.Data.DataRow row, string fieldName)
		{
			Garnovia.Components.StringInt[] comboValues = new Garnovia.Components.StringInt[app.Kalk.Rows.Count];
			for(int i=0 ; i < comboValues.Length; i++)
			{	
				System.Data.DataRow foreignKeyRow = app.Kalk.Rows[i];
				comboValues[i] = new Garnovia.Components.StringInt((int)foreignKeyRow["id"], foreignKeyRow["Navn"].ToString());
			}
			InitializeComboBoxFromValues(comboValues, row[fieldName]);
		}
		/// <summary>
		/// Joins the distinct parent names in first-seen order, e.g. parents A, B and A give "A,
		/// B".
		/// </summary>
		protected string SkifteNavnListe(DataRowPlaceHolder pl)
		{
			string result = "";
			System.Collections.Hashtable hash = new System.Collections.Hashtable(10);
			foreach(System.Data.DataRow row in pl.GetParentRows(this.ParentRelationName))
			{
				string navn = row["Navn"].ToString();
				if(hash[navn] == null)
				{
					if(result != "")
						result += ", ";
					result += navn;
					hash[navn] = "";
				}
			}
			return result;
		}
		protected string FloatFormat
		{
			get
			{
				return "0.00;#.##";
			}
		}
		/// <summary>
		/// An empty string or text that does not parse stores DBNull rather than throwing. Parsing
		/// uses the current culture; the overloads below follow the same rule for floats and
		/// shorts.
		/// </summary>
		public void ParseInt(DataRowPlaceHolder row, string field, string Value)
		{
			if(Value == "")
			{
				row[field] = System.DBNull.Value;
			}
			else
			{
				try
				{
					row[field] = int.Parse(Value);
				}
				catch
				{
					row[field] = System.DBNull.Value;
				}
			}
		}

		public void ParseInt(System.Data.DataRow row, string field, string Value)
		{
			if(Value == "")
			{
				row[field] = System.DBNull.Value;
			}
			else
			{
				try
				{
					row[field] = int.Parse(Value);
				}
				catch
				{
					row[field] = System.DBNull.Value;
				}
			}
		}
			
		public void ParseFloat(DataRowPlaceHolder row, string field, string Value)
		{
			if(Value == "")
			{
				row[field] = System.DBNull.Value;
			}
			else
			{
				try
				{
					row[field] = float.Parse(Value);
				}
				catch
				{
					row[field] = System.DBNull.Value;
				}
			}
		}
		public void ParseFloat(System.Data.DataRow row, string field, string Value)
		{
			if(Value == "")
			{
				row[field] = System.DBNull.Value;
			}
			else
			{
				try
				{
					row[field] = float.Parse(Value);
				}
				catch
				{
					row[field] = System.DBNull.Value;
				}
			}
		}
		
		public void ParseShort(DataRowPlaceHolder row, string field, string Value)
		{
			if(Value == "")
			{
				row[field] = System.DBNull.Value;
			}
			else
			{
				try
				{
					row[field] = short.Parse(Value);
				}
				catch
				{
					row[field] = System.DBNull.Value;
				}
			}
		}
		public void ParseShort(System.Data.DataRow row, string field, string Value)
		{
			if(Value == "")
			{
				row[field] = System.DBNull.Value;
			}
			else
			{
				try
				{
					row[field] = short.Parse(Value);
				}
				catch
				{
					row[field] = System.DBNull.Value;
				}
			}
		}

		/// <summary>
		/// Looks up the display name for the stored code by table and field name. Unlike the
		/// DataRow overload below, it turns DBVariant.Value into an owner-drawn cell.
		/// </summary>
		protected void GetGridCellComboValue(DataRowPlaceHolder row, string fieldName, Garnovia.Components.Controls.GridRequest gridRequest)
		{
			string tableName = row.dataRows[0].Table.TableName;
			object val = row[fieldName];
			if(val == DBVariant.Value)
			{
				gridRequest.gridFormat.isOwnerDrawn = true;
			}
			else if(val != System.DBNull.Value)
			{
				gridRequest.text = app.LongNameByValue(tableName, fieldName, val.ToString());
			}
			gridRequest.gridFormat.hasComboBox = true;
		}

		protected void GetGridCellComboValue(System.Data.DataRow row, string fieldName, Garnovia.Components.Controls.GridRequest gridRequest)
		{
			string tableName = row.Table.TableName;
			object val = row[fieldName];
			if(val != System.DBNull.Value)
			{
				gridRequest.text = app.LongNameByValue(tableName, fieldName, val.ToString());
			}
			gridRequest.gridFormat.hasComboBox = true;
		}
		
		/// <summary>
		/// The item texts double as commands: DetailGridMenuItem_Click compares them in lower case,
		/// so renaming an item also changes its dispatch.
		/// </summary>
		protected void BuildDetailGridMenu(Garnovia.Components.Controls.GridRequest gridRequest)
		{
			System.Windows.Forms.MenuItem menuItem;

			menuItem = new System.Windows.Forms.MenuItem();
			menuItem.Text = "Spesifisert";
			menuItem.Checked = this.spesifiserteRader;
			menuItem.Click += new EventHandler(MenuItem_Click);
			gridRequest.contextMenu.MenuItems.Add(menuItem);
			
			menuItem = new System.Windows.Forms.MenuItem();
			menuItem.Text = "-";
			gridRequest.contextMenu.MenuItems.Add(menuItem);
			
			// "Ny rad" is offered only when parents are selected, because new rows are created per
			// parent.
			if(this.selectedParentRows.Length > 0)
			{
				menuItem = new System.Windows.Forms.MenuItem();
				menuItem.Text = "Ny rad";
				menuItem.Enabled = this.selectedParentRows.Length > 0;
				menuItem.Click += new EventHandler(MenuItem_Click);
				gridRequest.contextMenu.MenuItems.Add(menuItem);
			}

			// A rowIndex of -1 means the menu was opened outside a body row, and then no delete
			// item is offered.
			if(gridRequest.rowIndex != -1)
			{
				menuItem = new System.Windows.Forms.MenuItem();
				menuItem.Enabled = this.grid.SelectedRowIndexes.Length > 0;
				menuItem.Text = "Slett rad";
				menuItem.Click += new EventHandler(MenuItem_Click);
				gridRequest.contextMenu.MenuItems.Add(menuItem);
			}			
		}
		
		
		protected void DetailGridMenuItem_Click(object sender, System.Data.DataTable table)
		{
			System.Windows.Forms.MenuItem mi = (System.Windows.Forms.MenuItem)sender;
			string command = mi.Text.ToLower();

			// After each command, selectedParentRows is set to null and the same array is
			// reassigned, which forces the setter to rebuild placeHolders.
			if(command == "spesifisert")
			{
				this.spesifiserteRader = !this.spesifiserteRader;
				System.Data.DataRow[] rows = selectedParentRows;
				this.selectedParentRows = null;
				this.SelectedParentRows = rows;
			}
			else if(command == "ny rad")
			{
				// Adds one new row per selected parent, each with an ID from app.NextID and that
				// parent's id as SkifteID.
				foreach(System.Data.DataRow row in this.selectedParentRows)
				{
					System.Data.DataRow newRow = table.NewRow();
					newRow["ID"] = app.NextID(newRow);
					newRow["SkifteID"] = row["id"];
					table.Rows.Add(newRow);
				}
				System.Data.DataRow[] rows = selectedParentRows;
				this.selectedParentRows = null;
				this.SelectedParentRows = rows;
				
				this.grid.ClearRowSelection();
				// The rebuild selects row 0, so the selection is moved to the last grid row here.
				this.grid.SelectRow(this.grid.GetRowCount() - 1);
				
				
				grid.ScheduleRepaint(1, -1, -1, -1);
			}
			else if(command == "slett rad")
			{
				if(grid.SelectedRowIndexes.Length == 0)
				{
					return;
				}
				string text = "";
				// The plural wording is used when the first selected placeholder groups more than
				// one data row.
				if(placeHolders[grid.SelectedRowIndexes[0]].rowCount > 1)
				{
					text = "Er du helt sikker på at du vil slette disse radene?";
				}
				else
				{
					text = "Er du helt sikker på at du vil slette denne raden?";
				}
				if(System.Windows.Forms.MessageBox.Show(text, "Slette rader", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button1) == System.Windows.Forms.DialogResult.Yes)
				{
					// Deletes every selected placeholder before the grid is rebuilt from the
					// remaining rows.
					foreach(int i in grid.SelectedRowIndexes)
					{
						placeHolders[i].Delete();
					}
					System.Data.DataRow[] rows = selectedParentRows;
					this.selectedParentRows = null;
					this.SelectedParentRows = rows;
				}
			}
		}
		
	}
}
