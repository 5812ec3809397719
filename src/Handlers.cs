/*
 * Two handlers answer requests directly, without a screen. PrintableDocumentHandler either sends a
 * file already named in the request or builds one: it reads the cached rows, loads the plug-in
 * from its own DLL, runs Execute, then checks and sends the FileUrl it leaves. LookupHandler finds
 * a screen's lookup definition in ZUPRGDTM and answers either a pick-list page or one display
 * text. Both read parameters through ZZGeneral.XRequest, so an absent parameter is an empty
 * string.
 */
using System;
using System.IO;
using System.Web;

using Ixlelin.Framework.Business;
using Ixlelin.Framework.Util;

using Dot.StreamObject;

namespace Ixlelin.Framework.UI {

  // PrintableDocument.ashx. With Txt_FileURL it sends that file, only from the plug-ins' folder.
  // Else it reads the rows cached under Txt_LOGON_CACHE for Txt_UID_CODE in database d, runs the
  // plug-in of key lnk_DefaultPrintableDocument from cfg/PrintableDocument.xml, and sends its file
  // as a download.
  public class PrintableDocumentHandler : IHttpHandler {
    public bool IsReusable {
      get { return false; }
    }
    // --------------------------------------------------------
    public void ProcessRequest(HttpContext objHttpContext) {
      string APP_PATH                                 = objHttpContext.Request.PhysicalApplicationPath;
      string FileUrl                                  = ZZGeneral.XRequest("Txt_FileURL");
      if (FileUrl == "") {
        XDataCache objDataCache                       = new XDataCache();
        objDataCache.LOGON_CACHE                      = ZZGeneral.XRequest("Txt_LOGON_CACHE");
        objDataCache.UID_CODE                         = ZZGeneral.XRequest("Txt_UID_CODE");
        objDataCache.DbName                           = ZZGeneral.DbName();
        // The config maps keys to class names; a key not in it gives an empty class name.
        VContexts ctxs                                = new VContexts(ZZGeneral.ReadStream(APP_PATH + "cfg\\PrintableDocument.xml").ToString());
        string DocumentClass                          = ctxs.getValue(ZZGeneral.XRequest("lnk_DefaultPrintableDocument"));
        // One string names both the DLL and the type, so the type's full name must equal the DLL's
        // file name. For example, a key xls mapped to XlsDocument loads
        // System\Extensions\XlsDocument.dll and creates XlsDocument.
        PrintableDocument doc                         = (PrintableDocument)Business.Util.ReadAssembly(APP_PATH + @"System\Extensions\" + DocumentClass + ".dll").CreateInstance(DocumentClass);
        doc.LOGON_LANG                                = ZZGeneral.XRequest("l");
        doc.UID_CODE                                  = objDataCache.UID_CODE;
        doc.APP_PATH                                  = APP_PATH;
        doc.Trans                                     = new StreamContext(objDataCache.DbName);
        doc.Template                                  = APP_PATH + "Layouts\\Default\\UID03101A.lst";
        // Read must come before Execute, since the plug-in writes whatever WXFLite holds.
        doc.WXFLite                                   = objDataCache.Read();
        doc.Execute();
        FileUrl                                       = doc.FileUrl;
        // Only a newly built document gets Content-Disposition. A file named by Txt_FileURL is
        // sent without it, so the browser may show it inline.
        objHttpContext.Response.AddHeader("Content-Disposition", "attachment; filename=" + Path.GetFileName(FileUrl));
      }
      // Both branches meet here. The path is made absolute, collapsing any .. segments, before the
      // prefix test; a relative path resolves against the process's current directory.
      FileUrl                                         = Path.GetFullPath(FileUrl);
      // A path outside the document folder and a missing file both answer 404 with an empty body.
      if (!FileUrl.StartsWith(PrintableDocument.DocumentFolder(APP_PATH)) || !File.Exists(FileUrl)) {
        objHttpContext.Response.StatusCode            = 404;
        return;
      }
      // The content type comes from the file extension, for example application/vnd.ms-excel for
      // .xls.
      objHttpContext.Response.ContentType             = MimeMapping.GetMimeMapping(FileUrl);
      objHttpContext.Response.BinaryWrite(File.ReadAllBytes(FileUrl));
    }
  }

  // ZZLookup.ashx: the values of a field's lookup. The screen u and code c (a RELY_DEFAULT or
  // RELY_VIEW of ZUPRGDTM) name the base table, column and Data_Viewer column; the request names
  // none of them. Without v it lists the values to pick into box f; with v it answers the
  // Data_Viewer text of that value, or that it was not found.
  public class LookupHandler : IHttpHandler {
    public bool IsReusable {
      get { return false; }
    }
    // --------------------------------------------------------
    public void ProcessRequest(HttpContext objHttpContext) {
      string DbName                                   = ZZGeneral.DbName();
      string UID_CODE                                 = ZZGeneral.XRequest("u");
      string Value                                    = ZZGeneral.XRequest("v");
      StreamContext Trans                             = new StreamContext(DbName);
      QueryRows aRow                                  = new QueryRows(Trans);
      aRow.CommandText                                = "SELECT BASE_TABLE_NAME, BASE_COLUMN_NAME, DATA_VIEWER FROM ZUPRGDTM"
                                                      + " WHERE UID_CODE = @UID_CODE AND BASE_TABLE_NAME <> '' AND (RELY_DEFAULT = @CODE OR RELY_VIEW = @CODE)";
      aRow.Parameters["@UID_CODE"]                    = UID_CODE;
      aRow.Parameters["@CODE"]                        = ZZGeneral.XRequest("c");
      aRow.Open();
      // No lookup definition for this screen and code gives 404 with no body. When several rows
      // match, only the first is used.
      if (aRow.EOF) {
        objHttpContext.Response.StatusCode            = 404;
        return;
      }
      string Column                                   = aRow.getValue("BASE_COLUMN_NAME");
      QueryRows vRow                                  = new QueryRows(Trans);
      // The table, column and Data_Viewer names are read from ZUPRGDTM and placed into the SQL
      // text; only the looked-up value is a parameter. DISTINCT drops repeated value-and-text
      // pairs, and ORDER BY 1 sorts by the value.
      vRow.CommandText                                = "SELECT DISTINCT " + Column + " AS V, " + aRow.getValue("DATA_VIEWER") + " AS D"
                                                      + " FROM " + aRow.getValue("BASE_TABLE_NAME")
                                                      + (Value != "" ? " WHERE " + Column + " = @VALUE" : "") + " ORDER BY 1";
      // The parameter is added in both cases; without v the statement never refers to it.
      vRow.Parameters["@VALUE"]                       = Value;
      vRow.Open();
      objHttpContext.Response.ContentType             = Value != "" ? "text/plain" : "text/html";
      if (Value != "" && vRow.EOF) {
        ZZCaptions oZZCaptions                        = new ZZCaptions();
        oZZCaptions.DbName                            = DbName;
        oZZCaptions.LOGON_LANG                        = ZZGeneral.XRequest("l");
        objHttpContext.Response.StatusCode            = 404;
        // The body joins the value and the localized lbl_NotFound caption. For example, A12 with
        // no caption row gives "A12: lbl_NotFound".
        objHttpContext.Response.Write(Value + ": " + oZZCaptions.Caption(UID_CODE, "lbl_NotFound"));
      } else if (Value != "") {
        // Only the D text of the first matching row is written, as plain text.
        objHttpContext.Response.Write(vRow.getValue("D"));
      } else {
        objHttpContext.Response.Write("<html><head><title>" + HttpUtility.HtmlEncode(Column) + "</title></head><body><table>");
        for (; !vRow.EOF; vRow.MoveNext()) {
          // Each link calls opener.ZZPick with the target box f and the row's value, then closes
          // the popup. Both strings are JavaScript-encoded here, and the whole script is
          // HTML-encoded once more for the onclick attribute.
          string pick                                 = "opener.ZZPick('" + HttpUtility.JavaScriptStringEncode(ZZGeneral.XRequest("f")) + "','"
                                                      + HttpUtility.JavaScriptStringEncode(vRow.getValue("V")) + "');window.close();return false;";
          objHttpContext.Response.Write("<tr><td><a href=# onclick=\"" + HttpUtility.HtmlAttributeEncode(pick) + "\">"
                                        + HttpUtility.HtmlEncode(vRow.getValue("V")) + "</a></td><td>" + HttpUtility.HtmlEncode(vRow.getValue("D")) + "</td></tr>");
        }
        objHttpContext.Response.Write("</table></body></html>");
      }
    }
  }
}
