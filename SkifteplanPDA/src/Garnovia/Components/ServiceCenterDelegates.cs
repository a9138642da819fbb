/*
 * Signatures for the component events. An ErrorEventHandler's bool becomes Log.WriteLine's result;
 * GetPrimaryKeyPrefixHandler returns the base of the key range SetPrimaryKey draws new ids from.
 */
using System;
using System.Data;

namespace Garnovia.Components
{
	public delegate bool ErrorEventHandler(string componentname,string message);
	public delegate long GetPrimaryKeyPrefixHandler();
	public delegate object GetDataRowByReferenceHandler(string REF);
	public delegate object RequestDataByIDHandler(object primaryKey);
	public delegate void LogEventHandler(DateTime time, int level, string componentname, string message);

	public delegate int RequestNewItemNumberHandler();
	public delegate void RowsInModuleModified();
	
	public delegate bool HasUserRightsHandler();

	public delegate void CurrentRowChanged(DataRow NewCurrent);
}
