/*
 * Fills in an existing .xls workbook through NPOI's HSSF classes. The wrapper opens an
 * ExcelWorkbook, which reads the whole file into memory. Cells are then written through
 * ExcelSheet, and Save writes the workbook to any path. Disposing the wrapper closes the workbook.
 */
using System;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace PellaRa.LineGene.Commons.Excel
{
    /// <summary>
    /// Opens an .xls workbook file for filling in.
    /// </summary>
    public class ExcelWrapper : IDisposable
    {
        public ExcelWrapper(string excelPath)
        {
            Book = new ExcelWorkbook(excelPath);
        }

        public ExcelWorkbook Book { get; private set; }

        public void Dispose()
        {
            Book.Close();
        }
    }

    /// <summary>
    /// An .xls workbook read from its file.
    /// </summary>
    public class ExcelWorkbook
    {
        private readonly HSSFWorkbook _workbook;

        public ExcelWorkbook(string excelPath)
        {
            ExcelPath = excelPath;
            // The file is read in full here and its stream is closed at once, so the file is not
            // held open afterwards, and Save may write over it.
            using (var stream = File.OpenRead(excelPath))
            {
                _workbook = new HSSFWorkbook(stream);
            }
        }

        public string ExcelPath { get; private set; }

        public ExcelSheet GetSheet(int index)
        {
            // Each call makes a new wrapper around the NPOI sheet; the index counts from 0.
            return new ExcelSheet(_workbook.GetSheetAt(index));
        }

        public void Save(string excelPath)
        {
            using (var stream = File.Create(excelPath))
            {
                _workbook.Write(stream);
            }
        }

        internal void Close()
        {
            _workbook.Close();
        }
    }

    /// <summary>
    /// One sheet; rows and columns count from 0.
    /// </summary>
    public class ExcelSheet
    {
        private readonly ISheet _sheet;

        internal ExcelSheet(ISheet sheet)
        {
            _sheet = sheet;
        }

        public void SetCellText(int row, int column, string text)
        {
            // The row and the cell are created on first use, so writing to an empty part of the
            // sheet works; a value already there is replaced.
            var sheetRow = _sheet.GetRow(row) ?? _sheet.CreateRow(row);
            var cell = sheetRow.GetCell(column) ?? sheetRow.CreateCell(column);
            cell.SetCellValue(text);
        }

        public void SetRowText(int row, string[] texts)
        {
            // Texts go into the row from column 0 on; the columns past the array are left as they
            // are.
            for (int column = 0; column < texts.Length; column++)
            {
                SetCellText(row, column, texts[column]);
            }
        }
    }
}
