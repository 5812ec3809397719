/*
 * Holds the shared pieces that screens and plug-ins build on. BaseAction drives one request
 * through the OnInit, Process and Render hooks, and Process picks the event hook from
 * ZZEventStatus. VContexts is the string-keyed bag passed between classes; it is filled from a
 * settings XML or from the current row of a QueryRows. XLiveManagement, ZZCaptions, XOption and
 * XDataCache each read one table, through either a StreamContext they open from DbName or the
 * Trans they are given. XDataCache stores a search's rows, which PrintableDocument plug-ins later
 * read back and write to a file under App_Data/Documents.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Xml;

using Ixlelin.Framework.Util;

using Dot.StreamObject;

namespace Ixlelin.Framework {

  // The ASP.NET handler of a screen: the host calls ProcessRequest, which runs OnInit, Process
  // and Render in turn.
  public class BaseAction : IHttpHandler {
    /// <summary>
    /// These fields start empty and stay so unless a subclass fills them. Process compares
    /// ZZEventStatus with fixed event names, so an unset status runs no event.
    /// </summary>
    public string ZZLiveBlock                         = "";
    public string ZZLOGON_ID                          = "";
    public string LOGON_LANG                          = "";
    public string APP_PATH                            = "";
    public string DbName                              = "";
    public string UID_CODE                            = "";
    public string ZZVIEW_STATUS_CODE                  = "";
    public string ZZEventStatus                       = "";
    public string ZZEventArgs                         = "";
    public StreamContext Trans;
    // --------------------------------------------------------
    public bool IsReusable {
      // Each request gets a fresh handler, so the fields set during ProcessRequest never carry
      // over to another request.
      get { return false; }
    }
    // --------------------------------------------------------
    public void ProcessRequest(HttpContext objHttpContext) {
      // Set before OnInit, so any override can already build file paths from it.
      APP_PATH                                        = objHttpContext.Request.PhysicalApplicationPath;
      OnInit(objHttpContext);
      Process();
      // Render writes through this HtmlTextWriter over the response output. The Flush after it
      // pushes out what Render buffered, because nothing else disposes the writer.
      HtmlTextWriter objTextWriter                    = new HtmlTextWriter(objHttpContext.Response.Output);
      Render(objTextWriter);
      objTextWriter.Flush();
    }
    // --------------------------------------------------------
    public virtual void OnInit(HttpContext objHttpContext) {}
    // --------------------------------------------------------
    public virtual void Process() {
      // Names are compared exactly and case-sensitively. Any other status, including the empty
      // one, falls through and runs no hook.
      if (ZZEventStatus == "SEARCH") { OnSearch(); }
      else if (ZZEventStatus == "PREVIEW") { OnPreview(); }
      else if (ZZEventStatus == "CANCEL") { OnCancel(); }
    }
    // --------------------------------------------------------
    public virtual void OnSearch() {}
    // --------------------------------------------------------
    public virtual void OnPreview() {}
    // --------------------------------------------------------
    public virtual void OnCancel() {}
    // --------------------------------------------------------
    public virtual void Render(HtmlTextWriter objTextWriter) {}
  }

  // String-keyed values; new VContexts(text) reads the <add key="" value=""/> entries of a
  // settings XML.
  public class VContexts : Dictionary<string, object> {
    public VContexts() {}
    // --------------------------------------------------------
    public VContexts(string text) {
      // LoadXml throws on text that is not well-formed XML, and that exception reaches the caller.
      XmlDocument objXml                              = new XmlDocument();
      objXml.LoadXml(text);
      // //add matches add elements at any depth. A later entry with the same key overwrites an
      // earlier one, and a missing key or value attribute reads as "", since GetAttribute returns
      // the empty string for absent attributes.
      foreach (XmlElement add in objXml.SelectNodes("//add")) {
        this[add.GetAttribute("key")]                 = add.GetAttribute("value");
      }
    }
    // --------------------------------------------------------
    public VContexts(QueryRows aRow) {
      // Copies every column of the cursor's current row, each already turned into a string by
      // getValue. The caller must check EOF first, because getValue indexes the current row.
      foreach (DataColumn column in aRow.Table.Columns) {
        this[column.ColumnName]                       = aRow.getValue(column.ColumnName);
      }
    }
    // --------------------------------------------------------
    public string getValue(string key) {
      object value;
      // A missing key and a null value both come back as "", because Convert.ToString of a null
      // object is empty. Callers therefore cannot tell an absent setting from an empty one.
      return TryGetValue(key, out value) ? Convert.ToString(value) : "";
    }
    // --------------------------------------------------------
    public int getInteger(string key) {
      string value                                    = getValue(key);
      // Empty means 0; any other text must parse as an Int32 or Convert throws. For example, "12"
      // gives 12 but "1.5" throws FormatException.
      return value == "" ? 0 : Convert.ToInt32(value);
    }
  }

  // The status a screen carries from post to post.
  public class XStatus {
    /// <summary>
    /// Only these keys are read from the request. A value later set through the indexer under
    /// another name is still written back by CodeBlock.
    /// </summary>
    private static string[] Keys                      = { "ZZLiveBlock", "ZZEventStatus", "ZZEventArgs", "ZZVIEW_STATUS_CODE", "LOGON_LANG" };
    private VContexts Values                          = new VContexts();
    // --------------------------------------------------------
    public string this[string name] {
      get { return Values.getValue(name); }
      set { Values[name] = value; }
    }
    // --------------------------------------------------------
    public void OnInit(HttpContext objHttpContext) {
      foreach (string key in Keys) {
        // A key absent from the request is stored as "", so after OnInit every one of Keys is
        // present and CodeBlock writes it.
        Values[key]                                   = objHttpContext.Request[key] ?? "";
      }
    }
    // --------------------------------------------------------
    public void CodeBlock(TextWriter objTextWriter) {
      foreach (KeyValuePair<string, object> value in Values) {
        // Skipped because Window.Render writes its own empty ZZEventStatus input right after this
        // block, so the last event is not carried into the next post.
        if (value.Key != "ZZEventStatus") {
          // The value is attribute-encoded, so a quote or ampersand inside posted text stays
          // within the quoted value attribute. The name is written unquoted.
          objTextWriter.WriteLine("<input type=hidden name={0} value=\"{1}\">", value.Key, HttpUtility.HtmlAttributeEncode(value.Value.ToString()));
        }
      }
    }
  }

  // The live blocks: the sessions that the sign-in opens, one row each in ZZLIVEBLK.
  public class XLiveManagement {
    /// <summary>
    /// One instance is shared by the whole process. DbName on it is a plain field that each caller
    /// sets before indexing, as MessageInfo does.
    /// </summary>
    private static XLiveManagement Instance           = new XLiveManagement();
    public string DbName                              = "";
    // --------------------------------------------------------
    public static XLiveManagement getInstance() {
      return Instance;
    }
    // --------------------------------------------------------
    public VContexts this[string liveBlock] {
      get {
        // Every lookup opens a fresh StreamContext on the current DbName and queries ZZLIVEBLK
        // again; nothing is cached between calls.
        QueryRows aRow                                = new QueryRows(new StreamContext(DbName));
        aRow.CommandText                              = "SELECT * FROM ZZLIVEBLK WHERE LIVE_BLOCK = @LIVE_BLOCK";
        aRow.Parameters["@LIVE_BLOCK"]                = liveBlock;
        aRow.Open();
        // An unknown live block yields an empty VContexts, so every getValue on it answers "". If
        // several rows match, only the first is copied.
        VContexts ctxs                                = aRow.EOF ? new VContexts() : new VContexts(aRow);
        aRow.Close();
        return ctxs;
      }
    }
    // --------------------------------------------------------
    public bool CheckValidRequest(string liveBlock) {
      // The stored IP_ADDRESS and the caller's UserHostAddress are compared as exact strings, so
      // the same client reached through a different address fails the check.
      return this[liveBlock].getValue("IP_ADDRESS") == ZZGeneral.IPAddress();
    }
  }
}

namespace Ixlelin.Framework.Util {

  /// <summary>
  /// Helpers reading HttpContext.Current need a request in progress, because that property is null
  /// outside one.
  /// </summary>
  public class ZZGeneral {
    // --------------------------------------------------------
    public static string XUID() {
      // Gives 32 lowercase hex digits without hyphens. It is used as the cache key in XDataCache
      // and in the document file names.
      return Guid.NewGuid().ToString("N");
    }
    // --------------------------------------------------------
    public static string IPAddress() {
      return HttpContext.Current.Request.UserHostAddress;
    }
    // --------------------------------------------------------
    public static StringBuilder ReadStream(string path) {
      // File.ReadAllText detects the encoding from a byte-order mark and otherwise reads the file
      // as UTF-8.
      return new StringBuilder(File.ReadAllText(path));
    }
    // --------------------------------------------------------
    public static string XUrlEncode(string text) {
      return HttpUtility.UrlEncode(text);
    }
    // --------------------------------------------------------
    public static string XRequest(string name) {
      // Request[name] searches the query string, form, cookies and server variables in turn. A
      // parameter found nowhere becomes "", so callers test against the empty string, never null.
      return HttpContext.Current.Request[name] ?? "";
    }
    // --------------------------------------------------------
    public static bool IsMobile() {
      // A plain substring test on the user agent; a request without that header counts as not
      // mobile.
      return (HttpContext.Current.Request.UserAgent ?? "").Contains("Mobi");
    }
    // --------------------------------------------------------
    public static string DbName() {
      string DbName                                   = XRequest("d");
      // The d parameter wins over the DbName app setting. For example, ?d=sales makes
      // StreamContext open sales.db in the data directory.
      return DbName != "" ? DbName : ConfigurationManager.AppSettings["DbName"];
    }
  }

  // --------------------------------------------------------
  public class ZZTrace {
    public static void Debug(string fileName, object message) {
      // Messages go to the configured trace listeners prefixed with the given file name and a
      // colon.
      Trace.WriteLine(fileName + ": " + message);
    }
    // --------------------------------------------------------
    public static void Error(string fileName, string message) {
      Trace.TraceError(fileName + ": " + message);
    }
  }
}

namespace Ixlelin.Framework.Business {

  public class Util {
    // The plug-in's own folder must be a real path, so that the DLLs beside it are found.
    public static Assembly ReadAssembly(string path) {
      // Backslashes become the platform's separator, so System\Extensions\XlsDocument.dll turns
      // into System/Extensions/XlsDocument.dll where the separator is '/'.
      return Assembly.LoadFrom(path.Replace('\\', Path.DirectorySeparatorChar));
    }
  }

  // The rows of a query: columns and rows, with their count.
  public class WXFLite : DataTable {
    /// <summary>
    /// The fixed table name keeps the XML written by XDataCache.Write matching the table that Read
    /// loads it into.
    /// </summary>
    public WXFLite() : base("WXFLite") {}
    // --------------------------------------------------------
    public int RecordCount {
      get { return Rows.Count; }
    }
  }

  // A rule of the business that the user's input breaks; Name is the message id.
  public class LogisticException : Exception {
    public string Name;
    public string Logistic;
    public string Refx;
    // --------------------------------------------------------
    public LogisticException(string name, string logistic, string refx) : base(name + ": " + logistic) {
      Name                                            = name;
      Logistic                                        = logistic;
      Refx                                            = refx;
    }
  }

  // The localized text of a message: the caption of that id in the live block's language, with
  // {0} standing for the caption of Logistic and {1} for Refx of the exception.
  public class MessageInfo {
    public string DbName                              = "";
    public string ZZLiveBlock                         = "";
    public StreamContext Trans;
    // --------------------------------------------------------
    public string XMessageInfo(string uid, string name, string logistic, string refx) {
      XLiveManagement ll                              = XLiveManagement.getInstance();
      // This sets DbName on the shared XLiveManagement instance, so it also changes it for every
      // later caller.
      ll.DbName                                       = DbName;
      ZZCaptions oZZCaptions                          = new ZZCaptions();
      oZZCaptions.ZZLiveBlock                         = ZZLiveBlock;
      oZZCaptions.DbName                              = DbName;
      // An unknown live block gives an empty LOGON_LANG, so captions are loaded for that empty
      // language. Labels without a caption there fall back to their ids.
      oZZCaptions.LOGON_LANG                          = ll[ZZLiveBlock].getValue("LOGON_LANG");
      // string.Format throws on a placeholder above {1} or a stray brace. For example, the caption
      // "{0} must be under {1}", with logistic caption "Qty" and refx "5", gives "Qty must be
      // under 5".
      return string.Format(oZZCaptions.Caption(uid, name), oZZCaptions.Caption(uid, logistic), refx);
    }
  }

  // The captions of the screens in one language, from ZZCAPTION.
  public class ZZCaptions {
    public string ZZLiveBlock                         = "";
    public string DbName                              = "";
    public string LOGON_LANG                          = "";
    /// <summary>
    /// Null until the first Caption call. After that, one ZZCaptions serves every lookup for its
    /// language from memory.
    /// </summary>
    private Dictionary<string, string> Captions;
    // --------------------------------------------------------
    public string Caption(string uid, string labelId) {
      if (Captions == null) { LoadCaption(); }
      string caption;
      // Keys join UID_CODE and LABEL_ID with a dot, and a missing pair returns labelId itself. For
      // example, Caption("UID03101", "lbl_NotFound") gives "lbl_NotFound" when no caption row
      // exists.
      return Captions.TryGetValue(uid + "." + labelId, out caption) ? caption : labelId;
    }
    // --------------------------------------------------------
    public void LoadCaption() {
      // Loads every caption of the language, for all screens, into one dictionary. A repeated
      // UID_CODE and LABEL_ID pair keeps the last row read.
      Captions                                        = new Dictionary<string, string>();
      QueryRows aRow                                  = new QueryRows(new StreamContext(DbName));
      aRow.CommandText                                = "SELECT * FROM ZZCAPTION WHERE LOGON_LANG = @LOGON_LANG";
      aRow.Parameters["@LOGON_LANG"]                  = LOGON_LANG;
      aRow.Open();
      for (; !aRow.EOF; aRow.MoveNext()) {
        Captions[aRow.getValue("UID_CODE") + "." + aRow.getValue("LABEL_ID")] = aRow.getValue("CAPTION");
      }
      aRow.Close();
    }
  }

  // --------------------------------------------------------
  public class ZZDocsPermission {
    public string ZZLiveBlock                         = "";
    public StreamContext Trans;
    // --------------------------------------------------------
    public bool AccessRight(string uid, string logonId, string right) {
      // Uses the caller's Trans, which must be set first. The right counts as granted when at
      // least one matching row exists.
      QueryRows aRow                                  = new QueryRows(Trans);
      aRow.CommandText                                = "SELECT 1 FROM ZZDOCPERM WHERE UID_CODE = @UID_CODE AND LOGON_ID = @LOGON_ID AND RIGHT_CODE = @RIGHT_CODE";
      aRow.Parameters["@UID_CODE"]                    = uid;
      aRow.Parameters["@LOGON_ID"]                    = logonId;
      aRow.Parameters["@RIGHT_CODE"]                  = right;
      aRow.Open();
      bool granted                                    = !aRow.EOF;
      aRow.Close();
      return granted;
    }
  }

  // The user's own settings of a screen; nothing is read from it yet.
  public class ZZUSRDefine {
    public string ZZLiveBlock                         = "";
  }

  // The choices of one option code in one language, value -> caption, from ZZOPTION.
  public class XOption {
    public string ZZLiveBlock                         = "";
    public string UID_CODE                            = "";
    public string LOGON_LANG                          = "";
    public string OPT_CODE                            = "";
    public bool All_Opt                               = false;
    public StreamContext Trans;
    public VContexts Option;
    // --------------------------------------------------------
    public void Process() {
      Option                                          = new VContexts();
      QueryRows aRow                                  = new QueryRows(Trans);
      aRow.CommandText                                = "SELECT OPT_VALUE, CAPTION FROM ZZOPTION WHERE OPT_CODE = @OPT_CODE AND LOGON_LANG = @LOGON_LANG ORDER BY ORDINAL";
      aRow.Parameters["@OPT_CODE"]                    = OPT_CODE;
      aRow.Parameters["@LOGON_LANG"]                  = LOGON_LANG;
      aRow.Open();
      for (; !aRow.EOF; aRow.MoveNext()) {
        // A repeated OPT_VALUE keeps the caption of the later row in ORDINAL order.
        Option[aRow.getValue("OPT_VALUE")]            = aRow.getValue("CAPTION");
      }
      aRow.Close();
    }
  }

  // The rows of one search, kept in ZZDATACACHE under LOGON_CACHE for the export.
  public class XDataCache {
    public string LOGON_CACHE                         = "";
    public string APP_PATH                            = "";
    public string ZZLOGON_ID                          = "";
    public string ZZLiveBlock                         = "";
    public string UID_CODE                            = "";
    public string IPAddress                           = "";
    public string DbName                              = "";
    public WXFLite CONTEXT;
    // --------------------------------------------------------
    public void Write() {
      // A blank key gets a fresh XUID. It stays in LOGON_CACHE so the caller can hand it to the
      // export request later.
      if (LOGON_CACHE == "") { LOGON_CACHE = ZZGeneral.XUID(); }
      StringWriter objStringWriter                    = new StringWriter();
      // WriteSchema puts the column types into the XML, so Read restores typed columns rather than
      // strings. This lets the .xls plug-in keep double and long values numeric.
      CONTEXT.WriteXml(objStringWriter, XmlWriteMode.WriteSchema);
      QueryRows aRow                                  = new QueryRows(new StreamContext(DbName));
      aRow.CommandText                                = "INSERT INTO ZZDATACACHE (LOGON_CACHE, UID_CODE, LOGON_ID, LIVE_BLOCK, IP_ADDRESS, CONTEXT)"
                                                      + " VALUES (@LOGON_CACHE, @UID_CODE, @LOGON_ID, @LIVE_BLOCK, @IP_ADDRESS, @CONTEXT)";
      aRow.Parameters["@LOGON_CACHE"]                 = LOGON_CACHE;
      aRow.Parameters["@UID_CODE"]                    = UID_CODE;
      aRow.Parameters["@LOGON_ID"]                    = ZZLOGON_ID;
      aRow.Parameters["@LIVE_BLOCK"]                  = ZZLiveBlock;
      aRow.Parameters["@IP_ADDRESS"]                  = IPAddress;
      aRow.Parameters["@CONTEXT"]                     = objStringWriter.ToString();
      // The INSERT runs through Open; Table.Load receives no rows from it, and Close just disposes
      // the empty table.
      aRow.Open();
      aRow.Close();
    }
    // --------------------------------------------------------
    public WXFLite Read() {
      QueryRows aRow                                  = new QueryRows(new StreamContext(DbName));
      // Matched on both the cache key and the screen, so a key used with another UID_CODE finds
      // nothing. LOGON_ID, LIVE_BLOCK and IP_ADDRESS are stored but not compared here.
      aRow.CommandText                                = "SELECT CONTEXT FROM ZZDATACACHE WHERE LOGON_CACHE = @LOGON_CACHE AND UID_CODE = @UID_CODE";
      aRow.Parameters["@LOGON_CACHE"]                 = LOGON_CACHE;
      aRow.Parameters["@UID_CODE"]                    = UID_CODE;
      aRow.Open();
      CONTEXT                                         = new WXFLite();
      // With no match, CONTEXT stays an empty WXFLite with no columns or rows, and the plug-in
      // writes that. With several matches, only the first row's XML is read.
      if (!aRow.EOF) {
        CONTEXT.ReadXml(new StringReader(aRow.getValue("CONTEXT")));
      }
      aRow.Close();
      return CONTEXT;
    }
  }

  // A document plug-in: Execute writes WXFLite into a file under DocumentFolder and sets FileUrl
  // to its path.
  public abstract class PrintableDocument {
    public string LOGON_LANG                          = "";
    public string UID_CODE                            = "";
    public string APP_PATH                            = "";
    public string Template                            = "";
    public string FileUrl                             = "";
    public StreamContext Trans;
    public WXFLite WXFLite;
    // --------------------------------------------------------
    public abstract void Execute();
    // --------------------------------------------------------
    public static string DocumentFolder(string APP_PATH) {
      // GetFullPath normalizes the folder, and the trailing separator makes a StartsWith test
      // against it require a path inside the folder rather than a sibling such as Documents2. For
      // example, APP_PATH C:\site\ gives C:\site\App_Data\Documents\.
      return Path.GetFullPath(Path.Combine(APP_PATH, "App_Data", "Documents")) + Path.DirectorySeparatorChar;
    }
    // --------------------------------------------------------
    protected string NewFile(string extension) {
      // CreateDirectory does nothing when the folder already exists. The name joins UID_CODE, an
      // underscore and a fresh XUID, for example UID03101_ followed by 32 hex digits and .xls.
      Directory.CreateDirectory(DocumentFolder(APP_PATH));
      return DocumentFolder(APP_PATH) + UID_CODE + "_" + ZZGeneral.XUID() + extension;
    }
  }
}
