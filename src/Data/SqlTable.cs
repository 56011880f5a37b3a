/*
 * Wraps a DataTable together with a list holding one SqlRow per DataRow, built in table order when
 * constructed or when Table is assigned. The list is a snapshot: rows added to the DataTable later
 * are missing until Table is assigned again. Disposing the object or replacing the table disposes
 * the held DataTable. ExportToExcel walks the column names and the SqlRow list to write an .xls
 * file through NPOI, and SetCellValue maps each cell's CLR type to an NPOI cell value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Data.Common;

namespace DORNEFEN.Data
{
    public class SqlTable : IDisposable
    {
        /// <summary>
        /// Stays null after the parameterless constructor until Table is set. ExportToExcel then
        /// fails on m_Table.Columns and returns false.
        /// </summary>
        private DataTable m_Table;
        private List<SqlRow> m_Rows;

        public SqlTable()
        {
            m_Rows = new List<SqlRow>();
        }

        public SqlTable(DataTable Table)
        {
            m_Table = Table;
            m_Rows = new List<SqlRow>();
            this.Init();
        }

        /// <summary>
        /// Only appends rows and never clears. The constructor starts from a new list and the
        /// setter clears the list before calling this.
        /// </summary>
        private void Init()
        {
            if (m_Table != null)
            {
                foreach (DataRow row in m_Table.Rows)
                {
                    m_Rows.Add(new SqlRow(row));
                }
            }
        }

        /// <summary>
        /// After this call m_Rows is null, so Count, IsEmpty, the Table setter and a second Dispose
        /// throw NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            m_Rows.Clear();
            m_Rows = null;

            if (m_Table != null)
            {
                try { m_Table.Dispose(); }
                finally { m_Table = null; }
            }
        }

        /// <summary>
        /// Writes the legacy binary workbook format (HSSF) with one sheet, named after the file
        /// name without its extension, made a valid sheet name (at most 31 characters, none of
        /// : \ / ? * [ ]). Row 0 holds the column names and data starts at row 1. Any
        /// failure returns false and leaves no detail.
        /// </summary>
        public bool ExportToExcel(string fileName)
        {
            try
            {
                var workbook = new NPOI.HSSF.UserModel.HSSFWorkbook();
                var sheet = workbook.CreateSheet(NPOI.SS.Util.WorkbookUtil.CreateSafeSheetName(System.IO.Path.GetFileNameWithoutExtension(fileName)));
                var headerRow = sheet.CreateRow(0);

                for (var i = 0; i < m_Table.Columns.Count; i++)
                {
                    var cell = headerRow.CreateCell(i);
                    cell.SetCellValue(m_Table.Columns[i].ColumnName);
                }
                // Iterates the Rows list rather than m_Table.Rows. Excel row i+1 holds list entry
                // i, because row 0 is the header.
                for (var i = 0; i < Rows.Count; i++)
                {
                    var row = sheet.CreateRow(i + 1);
                    for (var j = 0; j < m_Table.Columns.Count; j++)
                    {
                        var cell = row.CreateCell(j);
                        SetCellValue(cell, Rows[i].GetValue(j));
                    }
                }

                // Zorg ervoor dat het Excel-bestand wordt opgeslagen
                if (System.IO.File.Exists(fileName))
                {
                    System.IO.File.Delete(fileName);
                }
                using var file = new System.IO.FileStream(fileName, System.IO.FileMode.Create);
                // false leaves the stream open, and Close below ends it; if Write throws, using
                // closes it.
                workbook.Write(file, false);
                file.Close();
                return true;
            }
            catch (Exception )
            {
                return false;
            }

        }

        /// <summary>
        /// Null and DBNull become blank cells. String, DateTime, bool and double are set directly.
        /// Float, int and long are widened to double.
        /// </summary>
        private void SetCellValue(NPOI.SS.UserModel.ICell cell, object value)
        {
            if (value == null || value == DBNull.Value)
            {
                cell.SetCellType(NPOI.SS.UserModel.CellType.Blank);
            }
            else if (value is string)
            {
                cell.SetCellValue((string)value);
            }
            else if (value is DateTime)
            {
                cell.SetCellValue((DateTime)value);
            }
            else if (value is bool)
            {
                cell.SetCellValue((bool)value);
            }
            else if (value is double)
            {
                cell.SetCellValue((double)value);
            }
            else if (value is float)
            {
                cell.SetCellValue(Convert.ToDouble(value));
            }
            else if (value is int)
            {
                cell.SetCellValue(Convert.ToDouble(value));
            }
            else if (value is long)
            {
                // A long above 2^53 loses precision: 9007199254740993 is written as
                // 9007199254740992.
                cell.SetCellValue(Convert.ToDouble(value));
            }
            else
            {
                // Decimal, short, byte, Guid and similar values are written as text. The decimal
                // 12.50m becomes "12.50", or "12,50" under a comma-decimal culture, and a byte[]
                // becomes "System.Byte[]".
                cell.SetCellValue(value.ToString());
            }
        }

        public List<SqlRow> Rows
        {
            get { return m_Rows; }
        }

        public int Count
        {
            get
            {
                return m_Rows.Count;
            }
        }

        public bool IsEmpty
        {
            get
            {
                return (m_Rows.Count == 0);
            }
        }

        public DataTable Table
        {
            get
            {
                return m_Table;
            }
            set
            {
                // Clears the wrappers, disposes the old table and then wraps the new one.
                // Assigning the same instance disposes it before it is re-wrapped, and assigning
                // null leaves an empty list.
                m_Rows.Clear();
                if (m_Table != null)
                {
                    try { m_Table.Dispose(); }
                    finally { m_Table = null; }
                }
                m_Table = value;
                this.Init();
            }
        }
    }
}
