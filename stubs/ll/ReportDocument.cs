// STAND-IN for the report engine behind key "ll", which can't be had here. It does not read the
// layout in Template: it writes the rows of WXFLite as a plain HTML table document.
using System.Data;
using System.IO;
using System.Text;
using System.Web;

using Ixlelin.Framework.Business;

public class ReportDocument : PrintableDocument {
  public override void Execute() {
    StringBuilder sb                                  = new StringBuilder();
    sb.AppendFormat("<html><head><meta charset=utf-8><title>{0}</title></head><body><h1>{0}</h1><table border=1><tr>", UID_CODE);
    foreach (DataColumn column in WXFLite.Columns) {
      sb.AppendFormat("<th>{0}</th>", HttpUtility.HtmlEncode(column.ColumnName));
    }
    sb.Append("</tr>");
    foreach (DataRow row in WXFLite.Rows) {
      sb.Append("<tr>");
      foreach (object value in row.ItemArray) {
        sb.AppendFormat("<td>{0}</td>", HttpUtility.HtmlEncode(value));
      }
      sb.Append("</tr>");
    }
    sb.AppendFormat("</table><p>{0}</p></body></html>", WXFLite.RecordCount);
    FileUrl                                           = NewFile(".html");
    File.WriteAllText(FileUrl, sb.ToString());
  }
}
