// Small working replacement for ExcelLibrary, which no registry serves here: the workbook is
// kept in memory and written as an .xls file by NPOI.
using System.Collections.Generic;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace ExcelLibrary.SpreadSheet
{
    public class Workbook
    {
        public List<Worksheet> Worksheets { get; } = new List<Worksheet>();

        /// <summary>
        /// Writes every worksheet to an .xls file, replacing an existing one. Double values become
        /// numeric cells and any other value text.
        /// </summary>
        public void Save(string file)
        {
            var book = new HSSFWorkbook();
            foreach (var worksheet in Worksheets)
            {
                ISheet sheet = book.CreateSheet(worksheet.Name);
                foreach (var pair in worksheet.Cells.Items)
                {
                    IRow row = sheet.GetRow(pair.Key.Item1) ?? sheet.CreateRow(pair.Key.Item1);
                    ICell cell = row.CreateCell(pair.Key.Item2);
                    if (pair.Value.Value is double number)
                        cell.SetCellValue(number);
                    else
                        cell.SetCellValue(pair.Value.Value?.ToString());
                }
                foreach (var width in worksheet.Cells.ColumnWidth)
                    sheet.SetColumnWidth(width.Key, width.Value);
            }
            using (var stream = new FileStream(file, FileMode.Create))
                book.Write(stream);
        }
    }

    public class Worksheet
    {
        public Worksheet(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public CellCollection Cells { get; } = new CellCollection();
    }

    public class CellCollection
    {
        internal Dictionary<(int, int), Cell> Items { get; } = new Dictionary<(int, int), Cell>();

        /// <summary>
        /// Widths in 1/256 of a character, keyed by column.
        /// </summary>
        public Dictionary<ushort, ushort> ColumnWidth { get; } = new Dictionary<ushort, ushort>();

        public Cell this[int row, int column]
        {
            set { Items[(row, column)] = value; }
        }
    }

    public class Cell
    {
        public Cell(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }
}
