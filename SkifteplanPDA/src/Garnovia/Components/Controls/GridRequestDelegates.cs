/*
 * Callback signatures a grid uses to query its owner; CalendarForm's count, size, cell and click
 * handlers match GridRequestHandler.
 */
using System;
using System.Drawing;

namespace Garnovia.Components.Controls
{
    public delegate int GridRequestHandler(Object sender, GridRequest gridRequest);
    public delegate int DrawGridCellRequestHandler(Object sender, GridRequest gridRequest, Graphics g);
    public delegate int[] GridScrollRequestHandler();
}
