/*
 * Writes the plug-in's WXFLite table to a new .xls workbook with one sheet named after UID_CODE.
 * The column names go in row 0 and data row r goes in row r + 1. The file is saved under the
 * document folder, and its path is left in FileUrl for the handler that sends it.
 */
using System.Data;
using System.IO;

using Ixlelin.Framework.Business;

using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

// The spreadsheet plug-in (key "xls"): the rows of WXFLite under a header row of their columns,
// in one sheet of an .xls file.
public class XlsDocument : PrintableDocument {
  public override void Execute() {
    HSSFWorkbook book                                 = new HSSFWorkbook();
    ISheet sheet                                      = book.CreateSheet(UID_CODE);
    IRow header                                       = sheet.CreateRow(0);
    for (int c = 0; c < WXFLite.Columns.Count; c++) {
      header.CreateCell(c).SetCellValue(WXFLite.Columns[c].ColumnName);
    }
    for (int r = 0; r < WXFLite.Rows.Count; r++) {
      IRow row                                        = sheet.CreateRow(r + 1);
      for (int c = 0; c < WXFLite.Columns.Count; c++) {
        object value                                  = WXFLite.Rows[r][c];
        // Only double and long become numeric cells. Int, decimal, dates and DBNull all go through
        // Convert.ToString, so DBNull gives an empty text cell.
        if (value is double || value is long) {
          row.CreateCell(c).SetCellValue(System.Convert.ToDouble(value));
        } else {
          row.CreateCell(c).SetCellValue(System.Convert.ToString(value));
        }
      }
    }
    FileUrl                                           = NewFile(".xls");
    using (FileStream file = File.Create(FileUrl)) {
      book.Write(file);
    }
  }
}
