/*
 * Treats several DataRows as one record for editing. The indexer reads a field as the rows' common
 * value, or as the DBVariant.Value marker when any row differs, caching the result under the
 * lowercased field name; writing sets the field on every row and in the cache. Add clears the
 * cache so a new row's value is taken into account.
 */
using System;
using System.Data;
using System.Collections;

namespace SkifteplanPDA
{
    public class DataRowPlaceHolder
    {
        public int rowCount = 0;
        public DataRow[] dataRows = new DataRow[1];
        private Hashtable fieldValues = new Hashtable(50);


        public System.Data.DataTable Table
        {
            get
            {
                // Null until a row is added; otherwise the first row's table.
                if (rowCount > 0)
                    return dataRows[0].Table;
                return null;
            }
        }

        public void Add(DataRow row)
        {
            // Grows by five slots when full, so capacity goes 1, 6, 11.
            if (rowCount == dataRows.Length)
            {
                DataRow[] oldRows = dataRows;
                dataRows = new DataRow[rowCount + 5];
                for (int i = 0; i < oldRows.Length; i++)
                    dataRows[i] = oldRows[i];
            }
            dataRows[rowCount++] = row;
            fieldValues.Clear();
        }

        public void Delete()
        {
            for (int i = 0; i < rowCount; i++)
                dataRows[i].Delete();
        }

        public DataRow[] GetParentRows(string dataRelationName)
        {
            // One parent per row, in the order the rows were added.
            DataRow[] newRows = new DataRow[rowCount];
            for (int i = 0; i < rowCount; i++)
                newRows[i] = dataRows[i].GetParentRow(dataRelationName);
            return newRows;
        }

        public object this[string fieldName]
        {
            get
            {
                fieldName = fieldName.ToLower();
                // A Hashtable miss returns null; DBNull and the marker are real objects, so they
                // are cached too. At least one row must be added first, since the first row gives
                // the comparison value.
                object obj = fieldValues[fieldName];
                if (obj == null)
                {
                    obj = dataRows[0][fieldName];
                    for (int i = 0; i < rowCount; i++)
                    {
                        // Values are compared as text, so differently typed values with the same
                        // text count as equal.
                        if (dataRows[i][fieldName].ToString() != obj.ToString())
                        {
                            obj = DBVariant.Value;
                            break;
                        }
                    }
                    fieldValues[fieldName] = obj;
                }
                return obj;
            }
            set
            {
                fieldName = fieldName.ToLower();
                fieldValues[fieldName] = value;
                for (int i = 0; i < rowCount; i++)
                    dataRows[i][fieldName] = value;
            }
        }
    }

    /// <summary>
    /// A single shared instance marks mixed values; callers compare against DBVariant.Value by
    /// reference.
    /// </summary>
    public class DBVariant
    {
        public static DBVariant Value
        {
            get
            {
                return soleInstance;
            }
        }

        private static DBVariant soleInstance = new DBVariant();
    }

    
}
