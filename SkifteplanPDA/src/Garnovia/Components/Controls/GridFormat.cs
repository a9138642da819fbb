/*
 * Holds the data passed around for one grid cell. A GridRequest carries the block and cell
 * position, the text, a menu, selection flags, the bounds and a GridFormat. The GridFormat holds
 * colors, alignment, editor flags and the value type. Both types copy field by field, so one
 * request can be refilled from another without sharing its format object.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Garnovia.Components.Controls
{
	public class GridRequest
	{
		public int blockRowIndex = -1;
		public int blockColumnIndex = -1;
		/// <summary>
		/// A request built with the two-argument constructor keeps rowIndex and columnIndex at -1.
		/// </summary>
		public int rowIndex = -1;
		public int columnIndex = -1;

		public bool isDirty = false;
		public string text;
		public ContextMenu contextMenu;

		public bool isCurrentCell;
		public bool isRowSelected;

		/// <summary>
		/// Each request owns its own format; CopyFrom writes values into this instance rather than
		/// replacing the reference.
		/// </summary>
		public GridFormat gridFormat = new GridFormat();
		public Rectangle cellBounds;

		public GridRequest(int blockRowIndex, int blockColumnIndex)
		{
			this.blockRowIndex = blockRowIndex;
			this.blockColumnIndex = blockColumnIndex;
		}

		public GridRequest(int blockRowIndex, int blockColumnIndex, int rowIndex, int columnIndex)
		{
			this.blockRowIndex = blockRowIndex;
			this.blockColumnIndex = blockColumnIndex;
			this.rowIndex = rowIndex;
			this.columnIndex = columnIndex;
		}

		/// <summary>
		/// Copies position, bounds, text and format values; isDirty, contextMenu, isCurrentCell and
		/// isRowSelected keep their current values.
		/// </summary>
		public void CopyFrom(GridRequest source)
		{
			blockRowIndex = source.blockRowIndex;
			blockColumnIndex = source.blockColumnIndex;
			cellBounds = new Rectangle(source.cellBounds.X, source.cellBounds.Y, source.cellBounds.Width, source.cellBounds.Height);
			columnIndex = source.columnIndex;
			rowIndex = source.rowIndex;
			text = source.text;
			gridFormat.CopyFrom(source.gridFormat);
		}
	}

	public class GridFormat
	{
		public Color backColor = Color.White;
		public Color textColor = Color.Black;
		public Color borderColor = Color.Black;
		public VerticalAlignment verticalAlignment = VerticalAlignment.Top;
		public HorizontalAlignment horizontalAlignment = HorizontalAlignment.Left;
		public bool hasEditButton = false;
		public bool hasTextBox = false;
		public bool isOwnerDrawn = false;
		public bool hasComboBox = false;
		public bool hasCheckBox = false;
		/// <summary>
		/// With these defaults a fresh format describes a string cell, white background, black text
		/// and border, top-left aligned, with no editor controls.
		/// </summary>
		public Type dataType = typeof(string);

		public GridFormat()
		{
		}

		public void CopyFrom(GridFormat source)
		{
			backColor = source.backColor;
			textColor = source.textColor;
			borderColor = source.borderColor;
			verticalAlignment = source.verticalAlignment;
			horizontalAlignment = source.horizontalAlignment;
			hasEditButton = source.hasEditButton;
			hasTextBox = source.hasTextBox;
			isOwnerDrawn = source.isOwnerDrawn;
			hasComboBox = source.hasComboBox;
			hasCheckBox = source.hasCheckBox;
			dataType = source.dataType;
		}

		/// <summary>
		/// Returns a new GridFormat with the same eleven field values, so later changes to the copy
		/// leave this instance unchanged.
		/// </summary>
		public GridFormat CloneOld()
		{
			GridFormat gridFormat = new GridFormat();
			gridFormat.backColor = this.backColor;
			gridFormat.textColor = this.textColor;
			gridFormat.borderColor = this.borderColor;
			gridFormat.verticalAlignment = this.verticalAlignment;
			gridFormat.horizontalAlignment = this.horizontalAlignment;
			gridFormat.hasEditButton = this.hasEditButton;
			gridFormat.hasTextBox = this.hasTextBox;
			gridFormat.isOwnerDrawn = this.isOwnerDrawn;
			gridFormat.hasComboBox = this.hasComboBox;
			gridFormat.hasCheckBox = this.hasCheckBox;
			gridFormat.dataType = this.dataType;
			return gridFormat;
		}
	}
}
