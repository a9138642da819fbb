using System;
using System.Drawing;
using System.Windows.Forms;
using Lantanix.Skifteplan;
using Garnovia.Components;
using Garnovia.Components.Controls;

namespace SkifteplanPDA
{
    /// <summary>
    /// Handles the communication between the given CEGrid and the ApplicationLogic
    /// </summary>
    public class GridHandler
    {
        protected ApplicationLogic app;
        protected CEGrid grid;

        private CalendarForm calendarDialog;
        public event EventHandler OnRequestCalendarDialog;
        public CalendarForm Calendar
        {
            get
            {
                // Only the first access raises the event; a dialog assigned through the setter is
                // returned as is, without these year limits.
                if (calendarDialog == null)
                {
                    // Lazy creation relies on a subscriber: at least one handler must be attached,
                    // and it must assign Calendar before returning, because the lines below use
                    // the dialog it assigned.
                    OnRequestCalendarDialog.Invoke(this, EventArgs.Empty);

                    // Widens the year picker to every year DateTime can hold, 1 through 9999.
                    calendarDialog.Year.Minimum = DateTime.MinValue.Year;
                    calendarDialog.Year.Maximum = DateTime.MaxValue.Year;
                }

                return calendarDialog;
            }
            set
            {
                calendarDialog = value;
            }
        }

        // dpi calculation factor
        public static float dpiFactorX
        {
            // Static and forwarded to CEGrid, so changing it affects every grid, not only the one
            // this handler wraps.
            get { return CEGrid.dpiFactorX; }
            set { CEGrid.dpiFactorX = value; }
        }
        public static float dpiFactorY
        {
            get { return CEGrid.dpiFactorY; }
            set { CEGrid.dpiFactorY = value; }
        }

        
        #region CONSTRUCTOR

        /// <param name="grid">The grid which will be handled by this class</param>
        public GridHandler(ApplicationLogic app, CEGrid grid)
        {
            this.app = app;

            this.grid = grid;

            // Each handler is attached once per GridHandler; two handlers on the same grid would
            // both answer its requests.
            grid.OnGetColumnCount += new GridRequestHandler(OnGetColumnCount);
            grid.OnGetColumnWidth += new GridRequestHandler(OnGetColumnWidth);
            grid.OnGetRowCount += new GridRequestHandler(OnGetRowCount);
            grid.OnGetRowHeight += new GridRequestHandler(OnGetRowHeight);
            grid.OnRequestCell += new GridRequestHandler(OnRequestCell);
            grid.OnContextMenuPopUp += new GridRequestHandler(OnContextMenuPopUp);
            grid.OnCellClick += new GridRequestHandler(OnCellClick);
            grid.OnEditButtonClick += new GridRequestHandler(OnEditButtonClick);
            grid.OnSetCellText += new GridRequestHandler(OnSetCellText);
            grid.OnDrawCell += new DrawGridCellRequestHandler(OnDrawCell);
            grid.OnInitializeComboBox += new GridRequestHandler(OnInitializeComboBox);
            grid.OnSetComboBoxValue += new GridRequestHandler(OnSetComboBoxValue);
            grid.OnGetVerticalScrollColumn += new GridScrollRequestHandler(OnGetVerticalScrollColumn);

            // Runs after all handlers are attached, so any size or count requests it makes reach
            // this class.
            grid.ResizeGrid();
        }
        #endregion

        
        #region HELPER METHODS

        /// <summary>
        /// Schedules a repaint of the whole grid
        /// </summary>
        public void Refresh()
        {
            // The repaint is queued before StartInvalidate so the invalidation covers it.
            grid.ScheduleRepaint(-1, -1, -1, -1);
            grid.StartInvalidate();
        }

        /// <summary>
        /// Recalculates the size of the grid the grid.
        /// Wrapper for calling ResizeGrid on the grid
        /// Used for reposing the grid after hiding elements which surround the grid
        /// </summary>
        public void Resize()
        {
            grid.ResizeGrid();
        }

        #endregion


        #region EVENT HANDLERS

        /// <summary>
        /// Gets the number of columns to be displayed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="gridRequest"></param>
        /// <returns></returns>
        protected virtual int OnGetColumnCount(Object sender, GridRequest gridRequest)
        {
            // Base handlers return 0 and describe an empty grid; subclasses override them to
            // supply real data.
            return 0;
        }

        /// <summary>
        /// Gets the width of the specified column
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="gridRequest"></param>
        /// <returns></returns>
        protected virtual int OnGetColumnWidth(Object sender, GridRequest gridRequest)
        {
            return 0;
        }

        /// <summary>
        /// Gets the number of rows to be displayed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="gridRequest"></param>
        /// <returns></returns>
        protected virtual int OnGetRowCount(Object sender, GridRequest gridRequest)
        {
            return 0;
        }

        /// <summary>
        /// Gets height of the specified row
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="gridRequest"></param>
        /// <returns></returns>
        protected virtual int OnGetRowHeight(Object sender, GridRequest gridRequest)
        {
            return 0;
        }
        
        /// <summary>
        /// Requests the content of a specified cell
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="gridRequest"></param>
        /// <returns></returns>
        protected virtual int OnRequestCell(Object sender, GridRequest gridRequest)
        {
            return 0;
        }

        /// <summary>
        /// Called when a PopUp menu is requested
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="gridRequest"></param>
        /// <returns></returns>
        protected virtual int OnContextMenuPopUp(Object sender, GridRequest gridRequest)
        {
            return 0;
        }

        /// <summary>
        /// Reacts on the selection of any popup menu item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void MenuItem_Click(Object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Called when the user clicked on a cell
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="gridRequest"></param>
        /// <returns></returns>
        protected virtual int OnCellClick(Object sender, GridRequest gridRequest)
        {
            return 0;
        }

        /// <summary>
        /// Called when the user clicks the edit button of an editable cell
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="gridRequest"></param>
        /// <returns></returns>
        protected virtual int OnEditButtonClick(Object sender, GridRequest gridRequest)
        {
            return 0;
        }

        /// <summary>
        /// Called when the text in an editable textbox has changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="gridRequest"></param>
        /// <returns></returns>
        protected virtual int OnSetCellText(Object sender, GridRequest gridRequest)
        {
            return 0;
        }

        /// <summary>
        /// Called after a cell has been drawn to draw additional Elemets, e.g. an Icon
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="gridRequest"></param>
        /// <param name="g"></param>
        /// <returns></returns>
        protected virtual int OnDrawCell(Object sender, GridRequest gridRequest, Graphics g)
        {
            return 0;
        }

        /// <summary>
        /// Fills the comboBox for use in the grid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="gridRequest"></param>
        /// <returns></returns>
        protected virtual int OnInitializeComboBox(Object sender, GridRequest gridRequest)
        {
            return 0;
        }

        /// <summary>
        /// Sets the value of the combobox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="gridRequest"></param>
        /// <returns></returns>
        protected virtual int OnSetComboBoxValue(Object sender, GridRequest gridRequest)
        {
            return 0;
        }

        /// <summary>
        /// Returns the current row, column and page in this order
        /// -1 if not applicable
        /// </summary>
        /// <returns></returns>
        protected virtual int[] OnGetVerticalScrollColumn()
        {
            // -1 in any position means no row, column or page applies.
            int[] returnValue = { -1, -1, -1 };
            return returnValue;
        }
        #endregion

        #region COMBOBOX

        /// <summary>
        /// Populates the ComboBox with items and displaying a given value
        /// </summary>
        /// <param name="values"></param>
        /// <param name="objValue"></param>
        public void InitializeComboBoxFromValues(StringShort[] values, object objValue)
        {
            // -1 marks "no value" when objValue is DBNull, so an item whose Value is -1 would also
            // match it.
            int value = -1;
            if (objValue != DBNull.Value)
            {
                // Unboxing needs an exact boxed short; a boxed int throws InvalidCastException,
                // and null throws NullReferenceException.
                value = (short) objValue;
            }

            foreach (StringShort temp in values)
            {
                // Items are appended without clearing, so anything already in the combo box stays
                // in front of them.
                grid.comboBox.Items.Add(temp);
                // The first added item is selected as a fallback and stays selected if no item
                // matches. An empty array adds nothing and leaves the selection unchanged.
                if (grid.comboBox.SelectedIndex == -1)
                {
                    grid.comboBox.SelectedIndex = 0;
                }

                // With duplicate values the last matching item wins.
                if (temp.Value == value)
                {
                    grid.comboBox.SelectedItem = temp;
                }
            }
        }

        /// <summary>
        /// Populates the ComboBox with items and displaying a given value
        /// </summary>
        /// <param name="values"></param>
        /// <param name="objValue"></param>
        public void InitializeComboBoxFromValues(StringInt[] values, object objValue)
        {
            int value = -1;
            if (objValue != DBNull.Value)
            {
                // Same rules as the short overload: only DBNull or a boxed int is accepted, and
                // the -1 sentinel, fallback to the first item and last match winning apply here
                // too.
                value = (int)objValue;
            }

            foreach (StringInt temp in values)
            {
                grid.comboBox.Items.Add(temp);
                if (grid.comboBox.SelectedIndex == -1)
                {
                    grid.comboBox.SelectedIndex = 0;
                }

                if (temp.Value == value)
                {
                    grid.comboBox.SelectedItem = temp;
                }
            }
        }

        #endregion COMBOBOX

    }
}
