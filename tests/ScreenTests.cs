/*
 * Drives screen UID03101A and the document and lookup handlers in-process by building an
 * HttpContext over a SimpleWorkerRequest, with no web server. Their data is a SQLite database
 * created from db/NIX.sql in a new temporary folder. MakeSite runs once, through the static
 * DataDir initializer, and also points the application paths and the current folder at web/. Every
 * request goes through Call, which returns the raw response bytes. Tests then check the HTML, the
 * cached rows, the written document or the exported file.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;

using Ixlelin.Framework.Business;
using Ixlelin.Framework.UI;
using Ixlelin.UserPanel;

using Dot.StreamObject;
using Mono.Data.Sqlite;
using Xunit;

// Each action of the screen through the handler that the site maps, as the host calls it, on a
// database made from db/NIX.sql, with the site's folder web/ as the application folder.
public class ScreenTests {
  /// <summary>
  /// Climbs four folders up from the build output to reach web/; MakeSite reads db/NIX.sql as
  /// web/'s sibling.
  /// </summary>
  static readonly string WebDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../web"));
  /// <summary>
  /// Static fields initialise in text order, so WebDir is already set when MakeSite reads it.
  /// </summary>
  static readonly string DataDir = MakeSite();

  static string MakeSite() {
    // A GUID-named folder per run, so each run starts from a database built only from the script.
    string dataDir = Path.Combine(Path.GetTempPath(), "UID03101A-" + Guid.NewGuid().ToString("N"));
    Directory.CreateDirectory(dataDir);
    using (SqliteConnection con = new SqliteConnection("Data Source=" + Path.Combine(dataDir, "NIX.db"))) {
      con.Open();
      // The whole script runs as one command, so it must hold every statement that creates and
      // fills the tables.
      new SqliteCommand(File.ReadAllText(Path.Combine(WebDir, "../db/NIX.sql")), con).ExecuteNonQuery();
    }
    // Sets DataDirectory and the virtual and physical roots that the hosting runtime and the code
    // under test read.
    AppDomain.CurrentDomain.SetData("DataDirectory", dataDir);
    AppDomain.CurrentDomain.SetData(".appVPath", "/");
    AppDomain.CurrentDomain.SetData(".appPath", WebDir + "/");
    // Makes relative file paths resolve inside web/.
    Directory.SetCurrentDirectory(WebDir);
    return dataDir;
  }

  class Request : SimpleWorkerRequest {
    public MemoryStream Body = new MemoryStream();
    /// <summary>
    /// TextWriter.Null discards the base class's writer; the body is captured by the override below
    /// instead.
    /// </summary>
    public Request(string page, string query) : base("/", WebDir, page, query, TextWriter.Null) {}
    /// <summary>
    /// Drops the leading slash, because Path.Combine would otherwise treat the path as rooted and
    /// ignore WebDir.
    /// </summary>
    public override string MapPath(string path) { return Path.Combine(WebDir, path.TrimStart('/')); }
    /// <summary>
    /// Keeps raw bytes, so binary answers such as the xls file can be checked byte for byte.
    /// </summary>
    public override void SendResponseFromMemory(byte[] data, int length) { Body.Write(data, 0, length); }
  }

  static byte[] Call(IHttpHandler handler, string page, string query) {
    // Serialises every request made through Call, since each one sets HttpContext.Current and
    // works on the shared database.
    lock (DataDir) {
      Request request = new Request(page, query);
      HttpContext.Current = new HttpContext(request);
      handler.ProcessRequest(HttpContext.Current);
      // Flush pushes buffered output through SendResponseFromMemory before Body is read.
      HttpContext.Current.Response.Flush();
      return request.Body.ToArray();
    }
  }

  static string Screen(string query) {
    // d=NIX selects the database; the caller adds the session, the event and the field values.
    return Encoding.UTF8.GetString(Call(new UID03101AUI(), "UPl/UID03101A.aspx", "d=NIX&" + query));
  }

  static string Cache(string page) {
    // Returns the hidden Txt_LOGON_CACHE value, or an empty string if the page has none.
    return Regex.Match(page, "name=Txt_LOGON_CACHE id=Txt_LOGON_CACHE value=\"(\\w*)\"").Groups[1].Value;
  }

  [Fact]
  public void OpenShowsEveryKindOfFieldOnlyToAGrantedUser() {
    string page = Screen("ZZLiveBlock=DEMO");
    Assert.Contains("btn_SEARCH", page);
    Assert.Contains("btn_PREVIEW", page);
    Assert.Contains("<input type=date name=Txt_STKRTBM_RCV_DATE_FM", page);
    Assert.Contains("<input type=date name=Txt_STKRTBM_RCV_DATE_TO", page);
    Assert.Contains("name=Txt_STKRTBM_QTY id=Txt_STKRTBM_QTY value=\"\" size=8 step=0.01>", page);
    Assert.Contains("<input type=checkbox name=Txt_STKRTBM_HOLD_BIT", page);
    Assert.Contains("<option value=\"\"></option><option value=\"PCS\">Pieces</option>", page);
    Assert.Contains("ZZBrowse('WH','Txt_STKRTBM_WH_CODE')", page);
    Assert.Contains("class=ZZCompulsory>Warehouse *", page);
    Assert.Contains("Screen: <span id=Txt_STKRTBM_XUID_CODE>UID03101A</span>", page);
    Assert.Contains("<table class=ZZCells id=QID03101A", page);

    // UNKNOWN, ELSEWHERE and NOACCESS are sessions expected to be expired, bound to another
    // address, and not granted the screen.
    Assert.Contains("The session has timed out", Screen("ZZLiveBlock=UNKNOWN"));
    Assert.Contains("This session belongs to another address.", Screen("ZZLiveBlock=ELSEWHERE"));
    page = Screen("ZZLiveBlock=NOACCESS&ZZEventStatus=SEARCH&Txt_STKRTBM_WH_CODE=WH01");
    Assert.Contains("You have no access to this screen.", page);
    Assert.DoesNotContain("Txt_STKRTBM_WH_CODE", page);
    Assert.DoesNotContain("ZZCells", page);
    // A refused search must also leave nothing in ZZDATACACHE for that session.
    QueryRows cached = new QueryRows(new StreamContext("NIX"));
    cached.CommandText = "SELECT * FROM ZZDATACACHE WHERE LIVE_BLOCK = 'NOACCESS'";
    cached.Open();
    Assert.True(cached.EOF);
  }

  [Fact]
  public void PrefillPutsTheLinkedValuesIntoTheItemAndWarehouseBoxes() {
    string page = Screen("ZZLiveBlock=DEMO&lnk_STKRTBM_ITEM_NO=A100&lnk_STKRTBM_WH_CODE=WH02");
    Assert.Contains("name=Txt_STKRTBM_ITEM_NO id=Txt_STKRTBM_ITEM_NO value=\"A100\"", page);
    Assert.Contains("name=Txt_STKRTBM_WH_CODE id=Txt_STKRTBM_WH_CODE value=\"WH02\"", page);
  }

  [Fact]
  public void SearchListsTheMatchingRowsAndCachesThem() {
    // Warehouse WH02 together with the receive-date range and the ticked hold box leaves two rows,
    // A200 and C400, which the [2] count confirms.
    string page = Screen("ZZLiveBlock=DEMO&ZZEventStatus=SEARCH&Txt_STKRTBM_WH_CODE=WH02&Txt_STKRTBM_RCV_DATE_FM=2026-03-01&Txt_STKRTBM_RCV_DATE_TO=2026-06-11&Txt_STKRTBM_HOLD_BIT=1");
    Assert.Contains("<tr><td>A200</td><td>Steel nut M8</td><td>WH02</td>", page);
    Assert.Contains("<tr><td>C400</td>", page);
    Assert.Contains("[2]", page);
    Assert.Contains("value=\"WH02\"", page);
    Assert.Contains("lnk_DefaultPrintableDocument=xls", page);
    XDataCache cache = new XDataCache();
    // The cache key read from the page, together with the screen and database names, finds the
    // rows the search stored.
    cache.LOGON_CACHE = Cache(page);
    cache.UID_CODE = "UID03101A";
    cache.DbName = "NIX";
    Assert.Equal(2, cache.Read().RecordCount);
  }

  [Fact]
  public void SearchShowsPageSizeRowsAPage() {
    QueryRows insert = new QueryRows(new StreamContext("NIX"));
    insert.CommandText = "WITH RECURSIVE N(I) AS (SELECT 1 UNION ALL SELECT I + 1 FROM N WHERE I < 25)"
                       + " INSERT INTO STKRTBM SELECT 'A100', 'Steel bolt M8', 'WH09', 'Far warehouse', '2026-07-01', I, 'PCS', 0 FROM N";
    insert.Open();
    string page = Screen("ZZLiveBlock=DEMO&ZZEventStatus=SEARCH&Txt_STKRTBM_WH_CODE=WH09");
    // Only rows before the second page's tbody are counted: 20 sit on page one, the other 5 sit in
    // the hidden QID03101A_2, and no third page is made.
    Assert.Equal(20, Regex.Matches(page.Substring(0, page.IndexOf("QID03101A_2")), "<tr><td>A100</td>").Count);
    Assert.Contains("<tbody id=QID03101A_2 style=display:none>", page);
    Assert.DoesNotContain("QID03101A_3", page);
    Assert.Contains("[25]", page);
  }

  [Fact]
  public void SearchWithoutTheCompulsoryWarehouseShowsTheMessageAndNoRows() {
    // Only the item is given, so the empty compulsory warehouse raises msg_Compulsory with its
    // label.
    string page = Screen("ZZLiveBlock=DEMO&ZZEventStatus=SEARCH&Txt_STKRTBM_ITEM_NO=A100");
    Assert.Contains("<div class=ZZMessage>Warehouse must be filled in.</div>", page);
    Assert.DoesNotContain("<tbody", page);
  }

  [Fact]
  public void CancelKeepsTheEventAsViewStatusAndSearchesNothing() {
    // CANCEL is echoed into ZZVIEW_STATUS_CODE and no query runs, so no tbody appears.
    string page = Screen("ZZLiveBlock=DEMO&ZZEventStatus=CANCEL&Txt_STKRTBM_WH_CODE=WH02");
    Assert.Contains("name=ZZVIEW_STATUS_CODE value=\"CANCEL\"", page);
    Assert.DoesNotContain("<tbody", page);
  }

  [Fact]
  public void PreviewWritesTheDocumentAndOpensIt() {
    string page = Screen("ZZLiveBlock=DEMO&ZZEventStatus=PREVIEW&Txt_STKRTBM_WH_CODE=WH01&Txt_STKRTBM_ITEM_NO=D500");
    // The viewer call's third argument is the URL-encoded path of the written document, which the
    // test then reads directly.
    string file = HttpUtility.UrlDecode(Regex.Match(page, "llViewer\\('','UID03101A','([^']+)'\\);").Groups[1].Value);
    Assert.Contains("<td>D500</td><td>Cable tie</td>", File.ReadAllText(file));
    Assert.Contains("[1]", page);
  }

  [Fact]
  public void ViewerShowsTheDocumentThroughTheHandlerOnly() {
    // With lnk_FILE_Viewer=Y the answer is a viewer page holding an iframe instead of the screen
    // form.
    string page = Screen("ZZLiveBlock=DEMO&ZZEventStatus=PREVIEW&Txt_STKRTBM_WH_CODE=WH02&lnk_FILE_Viewer=Y");
    Assert.DoesNotContain("frmGlobal method=post action", page);
    string url = HttpUtility.HtmlDecode(Regex.Match(page, "<iframe name=ZZDocViewer src=\"PrintableDocument.ashx\\?([^\"]+)\"").Groups[1].Value);
    string document = Encoding.UTF8.GetString(Call(new PrintableDocumentHandler(), "UPl/PrintableDocument.ashx", url));
    Assert.Contains("<td>F700</td><td>Paint can</td>", document);

    string outside = Path.Combine(WebDir, "cfg/PrintableDocument.xml");
    // Asking for a file that no preview wrote, here a config file under web/, must return no
    // bytes.
    Assert.Empty(Call(new PrintableDocumentHandler(), "UPl/PrintableDocument.ashx", "Txt_FileURL=" + HttpUtility.UrlEncode(outside)));
  }

  [Fact]
  public void ExportSendsTheCachedRowsAsXls() {
    // Copies the database under the name STOCK, which d=STOCK then selects for this search.
    File.Copy(Path.Combine(DataDir, "NIX.db"), Path.Combine(DataDir, "STOCK.db"), true);
    string page = Encoding.UTF8.GetString(Call(new UID03101AUI(), "UPl/UID03101A.aspx",
                                               "d=STOCK&ZZLiveBlock=DEMO&ZZEventStatus=SEARCH&Txt_STKRTBM_WH_CODE=WH01&Txt_STKRTBM_UNIT_CODE=KG"));
    // The export link is a quoted script argument, so the URL ends at the encoded apostrophe
    // &#39;, and HtmlDecode restores its entity-encoded characters.
    string url = HttpUtility.HtmlDecode(Regex.Match(page, "PrintableDocument.ashx\\?(.+?)&#39;").Groups[1].Value);
    byte[] xls = Call(new PrintableDocumentHandler(), "UPl/PrintableDocument.ashx", url);
    // D0 CF 11 E0 opens the compound file signature that the binary xls format uses.
    Assert.Equal(new byte[] { 0xD0, 0xCF, 0x11, 0xE0 }, new[] { xls[0], xls[1], xls[2], xls[3] });
    // ISO-8859-1 maps each byte to one character, so plain text stored in the file can be
    // searched.
    string text = Encoding.GetEncoding("ISO-8859-1").GetString(xls);
    // Only WH01 rows in KG are exported, so the wire row is present and the bolt row is not.
    Assert.Contains("Copper wire", text);
    Assert.DoesNotContain("Steel bolt M8", text);
  }

  [Fact]
  public void LookupListsTheValuesToPick() {
    // c picks the lookup list and f names the box that a picked value goes back to.
    string list = Encoding.UTF8.GetString(Call(new LookupHandler(), "UPl/ZZLookup.ashx", "d=NIX&u=UID03101A&c=ITEM&f=Txt_STKRTBM_ITEM_NO"));
    Assert.Contains("ZZPick(&#39;Txt_STKRTBM_ITEM_NO&#39;,&#39;A100&#39;)", list);
    Assert.Contains("<td>Steel bolt M8</td>", list);
    Assert.Equal(7, Regex.Matches(list, "<tr>").Count);
  }

  [Fact]
  public void LookupOfATypedValueAnswersItsNameOrNotFound() {
    // With v the handler answers in plain text: the item's name, or the code followed by ": not
    // found".
    Assert.Equal("Steel nut M8", Encoding.UTF8.GetString(Call(new LookupHandler(), "UPl/ZZLookup.ashx", "d=NIX&l=EN&u=UID03101A&c=ITEM_VIEW&v=A200")));
    Assert.Equal("Z999: not found", Encoding.UTF8.GetString(Call(new LookupHandler(), "UPl/ZZLookup.ashx", "d=NIX&l=EN&u=UID03101A&c=ITEM_VIEW&v=Z999")));
  }
}
