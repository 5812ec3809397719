/*
 * Builds the HTML of a screen. dbTab and dbToolbar read tabs and buttons as VContexts rows. XForm
 * lays out a WebTextBox family whose subclasses change the input type or the whole markup.
 * WebCells turns WXFLite into a paged table kept in Html. Window gathers these parts and writes
 * one page whose single form posts back to the request path, carrying the XStatus values as hidden
 * inputs. WebCells.Process has to run before Window.Render, which only copies Html.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;

using Ixlelin.Framework.Business;
using Ixlelin.Framework.Util;

using Dot.StreamObject;

namespace Ixlelin.Framework.UI {

  // The tabs of a screen, each with CAPTION and URL.
  public class WebPanels : List<VContexts> {}

  // Buttons, each a VContexts: BUTTON_ID, Caption, BTN_ATVT_CODE ("javascript" runs XEVENT_CODE,
  // anything else posts XEVENT_CODE as the event status).
  public class WebBTNS : List<VContexts> {
    public void Render(TextWriter objTextWriter) {
      foreach (VContexts btn in this) {
        // A javascript button writes XEVENT_CODE unchanged as its script. Any other button posts
        // it by name; for example, SEARCH gives ZZPost('SEARCH');, which BaseAction.Process turns
        // into OnSearch.
        string onclick                                = btn.getValue("BTN_ATVT_CODE") == "javascript" ? btn.getValue("XEVENT_CODE")
                                                      : "ZZPost('" + btn.getValue("XEVENT_CODE") + "');";
        // Both the script and the caption are HTML-encoded. BUTTON_ID is written unquoted, so it
        // must hold no spaces.
        objTextWriter.Write("<button type=button id={0} onclick=\"{1}\">{2}</button> ", btn.getValue("BUTTON_ID"),
                            HttpUtility.HtmlAttributeEncode(onclick), HttpUtility.HtmlEncode(btn.getValue("Caption")));
      }
    }
  }

  // A table row of a layout; nothing is read from it yet.
  public class WebTR {}

  // --------------------------------------------------------
  public class dbTab {
    public string ZZLiveBlock                         = "";
    public string LOGON_LANG                          = "";
    public string UID_CODE                            = "";
    public StreamContext Trans;
    public WebPanels Panels                           = new WebPanels();
    // --------------------------------------------------------
    public void Create() {
      QueryRows aRow                                  = new QueryRows(Trans);
      aRow.CommandText                                = "SELECT CAPTION, URL FROM ZZTAB WHERE UID_CODE = @UID_CODE AND LOGON_LANG = @LOGON_LANG ORDER BY ORDINAL";
      aRow.Parameters["@UID_CODE"]                    = UID_CODE;
      aRow.Parameters["@LOGON_LANG"]                  = LOGON_LANG;
      aRow.Open();
      for (; !aRow.EOF; aRow.MoveNext()) {
        // Each tab becomes a VContexts with keys CAPTION and URL. Create appends, so a second call
        // repeats every tab.
        Panels.Add(new VContexts(aRow));
      }
      aRow.Close();
    }
  }

  // The toolbar: the buttons of BTNS_CODE from ZZTOOLBAR, those of every mode and those of
  // ODTP_STATUS_CODE, with their captions.
  public class dbToolbar {
    public string ZZLiveBlock                         = "";
    public string LOGON_LANG                          = "";
    public string BTNS_CODE                           = "";
    public string UID_CODE                            = "";
    public string ODTP_STATUS_CODE                    = "";
    public StreamContext Trans;
    public WebBTNS XWebBTNS                           = new WebBTNS();
    // --------------------------------------------------------
    public void Process() {
      QueryRows aRow                                  = new QueryRows(Trans);
      // The LEFT JOIN keeps buttons that have no caption in this language, and COALESCE shows
      // their LABEL_ID instead. Only captions under this screen's UID_CODE are joined.
      aRow.CommandText                                = "SELECT B.*, COALESCE(C.CAPTION, B.LABEL_ID) AS Caption FROM ZZTOOLBAR B"
                                                      + " LEFT JOIN ZZCAPTION C ON C.UID_CODE = @UID_CODE AND C.LABEL_ID = B.LABEL_ID AND C.LOGON_LANG = @LOGON_LANG"
                                                      + " WHERE B.BTNS_CODE = @BTNS_CODE AND B.ODTP_STATUS_CODE IN ('', @ODTP_STATUS_CODE) ORDER BY B.ORDINAL";
      aRow.Parameters["@UID_CODE"]                    = UID_CODE;
      aRow.Parameters["@LOGON_LANG"]                  = LOGON_LANG;
      aRow.Parameters["@BTNS_CODE"]                   = BTNS_CODE;
      aRow.Parameters["@ODTP_STATUS_CODE"]            = ODTP_STATUS_CODE;
      aRow.Open();
      for (; !aRow.EOF; aRow.MoveNext()) {
        XWebBTNS.Add(new VContexts(aRow));
      }
      aRow.Close();
    }
  }

  // The controls of a form. A box shows its Text, else the value posted under its Name.
  public class WebTextBox {
    public string Name                                = "";
    public string Text                                = "";
    public string Caption                             = "";
    public string STATUS_CODE                         = "";
    public string OnBlurEvents                        = "";
    public string UGET_CODE                           = "";
    public int    Length                              = 0;
    public int    Height                              = 0;
    public int    Decimal_Point                       = 0;
    public int    COLSPAN                             = 1;
    public int    ROWSPAN                             = 1;
    public int    Index                               = 0;
    public bool   Compulsory                          = false;
    public bool   NEW_LINE                            = false;
    public bool   NEW_CELL                            = false;
    public bool   LINE_REVEAL                         = false;
    public WebBrowser Browser;
    protected string InputType                        = "text";
    // --------------------------------------------------------
    public string Value {
      // Text set in code wins; otherwise the value posted under Name is shown again, so a
      // redisplayed form keeps what the user typed.
      get { return Text != "" ? Text : ZZGeneral.XRequest(Name); }
    }
    // --------------------------------------------------------
    public virtual void Render(TextWriter objTextWriter) {
      objTextWriter.Write("<input type={0} name={1} id={1} value=\"{2}\" size={3}", InputType, Name, HttpUtility.HtmlAttributeEncode(Value), Length);
      if (InputType == "number") {
        // The step follows the decimal places, for example 0.01 for Decimal_Point 2 and 1 for 0.
        // The invariant culture keeps the decimal point a dot.
        objTextWriter.Write(" step={0}", Math.Pow(10, -Decimal_Point).ToString(CultureInfo.InvariantCulture));
      }
      if (OnBlurEvents != "") {
        objTextWriter.Write(" onblur=\"{0}\"", HttpUtility.HtmlAttributeEncode(OnBlurEvents));
      }
      objTextWriter.Write(">");
      if (Browser != null) {
        Browser.Render(objTextWriter, Name);
      }
      if (OnBlurEvents != "") {
        // An empty span named after the box plus _View, for example Qty_View, follows whenever an
        // onblur handler is set.
        objTextWriter.Write(" <span id={0}_View></span>", Name);
      }
    }
  }

  // --------------------------------------------------------
  public class WebDateBox : WebTextBox {
    public WebDateBox() { InputType = "date"; }
  }

  // --------------------------------------------------------
  public class WebDigitBox : WebTextBox {
    public WebDigitBox() { InputType = "number"; }
  }

  // --------------------------------------------------------
  public class WebHideBox : WebTextBox {
    public WebHideBox() { InputType = "hidden"; }
  }

  // --------------------------------------------------------
  public class WebCheckBox : WebTextBox {
    public override void Render(TextWriter objTextWriter) {
      // The box is checked only when Value is exactly "1". An unchecked box posts nothing, so
      // Value then falls back to Text or "".
      objTextWriter.Write("<input type=checkbox name={0} id={0} value=1{1}>", Name, Value == "1" ? " checked" : "");
    }
  }

  // An option list; one that is not Compulsory offers an empty choice first.
  public class WebOption : WebTextBox {
    public VContexts Option                           = new VContexts();
    // --------------------------------------------------------
    public override void Render(TextWriter objTextWriter) {
      objTextWriter.Write("<select name={0} id={0}>", Name);
      if (!Compulsory) {
        objTextWriter.Write("<option value=\"\"></option>");
      }
      foreach (KeyValuePair<string, object> opt in Option) {
        // An option is selected when its key equals Value exactly, so "1" and "01" do not match.
        objTextWriter.Write("<option value=\"{0}\"{1}>{2}</option>", HttpUtility.HtmlAttributeEncode(opt.Key),
                            opt.Key == Value ? " selected" : "", HttpUtility.HtmlEncode(opt.Value));
      }
      objTextWriter.Write("</select>");
    }
  }

  // --------------------------------------------------------
  public class WebCaption : WebTextBox {
    public override void Render(TextWriter objTextWriter) {
      // Only Text is shown, never a posted value, since a span posts nothing back.
      objTextWriter.Write("<span id={0}>{1}</span>", Name, HttpUtility.HtmlEncode(Text));
    }
  }

  // The browse button of a text box: it lists the values of ACTIVE_FIELD through the lookup
  // handler, which finds ACTIVE_FIELD and Data_Viewer itself from UGET_CODE.
  public class WebBrowser {
    public string UGET_CODE                           = "";
    public string Data_Viewer                         = "";
    public string ACTIVE_FIELD                        = "";
    // --------------------------------------------------------
    public void Render(TextWriter objTextWriter, string boxName) {
      // Only UGET_CODE and the box name reach ZZBrowse. ACTIVE_FIELD appears only as the tooltip,
      // and Data_Viewer is not written at all.
      objTextWriter.Write("<button type=button title=\"{0}\" onclick=\"ZZBrowse('{1}','{2}');\">...</button>",
                          HttpUtility.HtmlAttributeEncode(ACTIVE_FIELD), HttpUtility.JavaScriptStringEncode(UGET_CODE), boxName);
    }
  }

  // A form: its controls in Index order, NEW_LINE starting a row, then its buttons.
  public class XForm {
    public string ZZLiveBlock                         = "";
    public string UID_CODE                            = "";
    public string LOGON_LANG                          = "";
    public StreamContext Trans;
    private List<WebTextBox> Objects                  = new List<WebTextBox>();
    private WebCaption Auth;
    private WebBTNS Buttons                           = new WebBTNS();
    // --------------------------------------------------------
    public void AddObject(WebTextBox obj) {
      Objects.Add(obj);
    }
    // --------------------------------------------------------
    public void AuthObject(WebCaption obj) {
      Auth                                            = obj;
    }
    // --------------------------------------------------------
    public void AddXFuns(VContexts btn) {
      Buttons.Add(btn);
    }
    // --------------------------------------------------------
    public void Render(TextWriter objTextWriter) {
      if (Auth != null) {
        // The Auth control sits above the table in its own div, labelled with its Caption and
        // showing its Text.
        objTextWriter.Write("<div class=ZZCode>{0}: ", HttpUtility.HtmlEncode(Auth.Caption));
        Auth.Render(objTextWriter);
        objTextWriter.WriteLine("</div>");
      }
      objTextWriter.Write("<table class=ZZForm><tr>");
      bool first                                      = true;
      // Hidden boxes stay out of the table and are written after it, so they take no cell. Visible
      // controls are sorted by Index, and OrderBy is stable, so equal indexes keep the order in
      // which they were added.
      foreach (WebTextBox obj in Objects.Where(o => !(o is WebHideBox)).OrderBy(o => o.Index)) {
        // NEW_LINE on the first control is ignored because a row is already open. On any later
        // control it closes the row and starts another.
        if (obj.NEW_LINE && !first) {
          objTextWriter.WriteLine("</tr><tr>");
        }
        first                                         = false;
        // Each control takes two cells: its caption, then the control with its COLSPAN and
        // ROWSPAN. A Compulsory control's caption gets the ZZCompulsory class and a trailing *.
        objTextWriter.Write("<td{0}>{1}{2}</td><td colspan={3} rowspan={4}>", obj.Compulsory ? " class=ZZCompulsory" : "",
                            HttpUtility.HtmlEncode(obj.Caption), obj.Compulsory ? " *" : "", obj.COLSPAN, obj.ROWSPAN);
        obj.Render(objTextWriter);
        objTextWriter.Write("</td>");
      }
      objTextWriter.WriteLine("</tr></table>");
      foreach (WebTextBox obj in Objects.Where(o => o is WebHideBox)) {
        obj.Render(objTextWriter);
      }
      Buttons.Render(objTextWriter);
    }
  }

  // The grid: Process writes the rows of WXFLite, PageSize rows a page, all pages in the page
  // and the first one shown, with the row count.
  public class WebCells {
    public string Name                                = "";
    public string LOGON_LANG                          = "";
    public string LOGON_CACHE                         = "";
    public string ZZLiveBlock                         = "";
    public string OperationMode                       = "";
    public string DbName                              = "";
    public string STATUS_CODE                         = "";
    public string VIEW_STATUS_CODE                    = "";
    public int PageSize                               = 20;
    public bool CHECKBOX                              = false;
    public bool Wxf_LLViewer                          = false;
    public bool PickUp                                = false;
    public bool AsyncWxfPage                          = false;
    public StreamContext Trans;
    public WXFLite WXFLite;
    public string Html                                = "";
    // --------------------------------------------------------
    public void Process() {
      StringBuilder sb                                = new StringBuilder();
      sb.AppendFormat("<table class=ZZCells id={0} border=1>", Name);
      if (WXFLite != null) {
        sb.Append("<thead><tr>");
        foreach (DataColumn column in WXFLite.Columns) {
          sb.AppendFormat("<th>{0}</th>", HttpUtility.HtmlEncode(column.ColumnName));
        }
        sb.Append("</tr></thead>");
        // This is ceiling division. For example, 45 rows at PageSize 20 give (45 + 19) / 20 = 3
        // pages, and 0 rows give 0 pages and no tbody. A PageSize of 0 throws
        // DivideByZeroException.
        int pages                                     = (WXFLite.RecordCount + PageSize - 1) / PageSize;
        for (int page = 1; page <= pages; page++) {
          // Every page is in the HTML as its own tbody with id Name_page, and all but the first
          // are hidden with inline style.
          sb.AppendFormat("<tbody id={0}_{1}{2}>", Name, page, page > 1 ? " style=display:none" : "");
          foreach (DataRow row in WXFLite.Rows.Cast<DataRow>().Skip((page - 1) * PageSize).Take(PageSize)) {
            sb.Append("<tr>");
            foreach (object value in row.ItemArray) {
              // Each value is formatted with the invariant culture and HTML-encoded, and NULL
              // gives an empty cell.
              sb.AppendFormat("<td>{0}</td>", HttpUtility.HtmlEncode(Convert.ToString(value, CultureInfo.InvariantCulture)));
            }
            sb.Append("</tr>");
          }
          sb.Append("</tbody>");
        }
        sb.Append("</table><div class=ZZCount>");
        // Page links appear only with two or more pages. Each link passes ZZPage the grid name,
        // its page and the page count, and the row count in brackets follows either way, for
        // example [45].
        for (int page = 1; pages > 1 && page <= pages; page++) {
          sb.AppendFormat("<a href=\"javascript:ZZPage('{0}',{1},{2})\">{1}</a> ", Name, page, pages);
        }
        sb.AppendFormat("[{0}]</div>", WXFLite.RecordCount);
      } else {
        // Without WXFLite only the empty table is written, with no count.
        sb.Append("</table>");
      }
      Html                                            = sb.ToString();
    }
  }

  // The viewer page's frame, showing FileUrl.
  public class WebDocViewer {
    public string FileUrl                             = "";
    // --------------------------------------------------------
    public void Render(HtmlTextWriter objTextWriter) {
      objTextWriter.WriteLine("<script src=ZZWindow.js></script>");
      // FileUrl is attribute-encoded as given, so it must already be a URL the browser can load.
      objTextWriter.WriteLine("<iframe name=ZZDocViewer src=\"{0}\" style=\"width:100%;border:0\"></iframe>", HttpUtility.HtmlAttributeEncode(FileUrl));
    }
  }

  // The whole page of a screen: messages, tabs, one posting form with the status hidden inputs,
  // toolbar, form and grid, then the client script.
  public class Window {
    public string ZZLiveBlock                         = "";
    public string DbName                              = "";
    public string VIEW_STATUS_CODE                    = "";
    public string UID_CODE                            = "";
    public string LOGON_LANG                          = "";
    public string APP_PATH                            = "";
    public string Template                            = "";
    public string Java_Script                         = "";
    public StreamContext Trans;
    public XStatus WindowsStatus;
    private string Action                             = "";
    private List<string> Messages                     = new List<string>();
    private WebPanels Panels                          = new WebPanels();
    private WebBTNS ToolBar                           = new WebBTNS();
    private WebCells Cells;
    private XForm Form;
    // --------------------------------------------------------
    public void AddPanels(WebPanels objWebPanels) {
      Panels                                          = objWebPanels;
    }
    // --------------------------------------------------------
    public void AddToolBar(WebBTNS objWebBTNS) {
      ToolBar                                         = objWebBTNS;
    }
    // --------------------------------------------------------
    public void AddWxfPanel(WebCells objWebCells) {
      Cells                                           = objWebCells;
    }
    // --------------------------------------------------------
    public void AddWebForm(XForm objXForm) {
      Form                                            = objXForm;
    }
    // --------------------------------------------------------
    public void MessageBox(string text) {
      Messages.Add(text);
    }
    // --------------------------------------------------------
    public void OnInit(HttpContext objHttpContext) {
      // Request.Path excludes the query string, so the form posts back to the bare path.
      Action                                          = objHttpContext.Request.Path;
    }
    // --------------------------------------------------------
    public void Render(HtmlTextWriter objTextWriter) {
      objTextWriter.WriteLine("<html><head><title>{0}</title><script src=ZZWindow.js></script></head><body>", UID_CODE);
      foreach (string text in Messages) {
        objTextWriter.WriteLine("<div class=ZZMessage>{0}</div>", HttpUtility.HtmlEncode(text));
      }
      foreach (VContexts tab in Panels) {
        // Each tab link carries the live block URL-encoded in its query string, while the stored
        // URL is written as it is.
        objTextWriter.Write("<a class=ZZTab href=\"{0}?ZZLiveBlock={1}\">{2}</a> ", tab.getValue("URL"), HttpUtility.UrlEncode(ZZLiveBlock), HttpUtility.HtmlEncode(tab.getValue("CAPTION")));
      }
      objTextWriter.WriteLine("<form name=frmGlobal id=frmGlobal method=post action=\"{0}\">", HttpUtility.HtmlAttributeEncode(Action));
      WindowsStatus.CodeBlock(objTextWriter);
      // Written after the status inputs, so every post starts with an empty event unless the page
      // fills this input.
      objTextWriter.WriteLine("<input type=hidden name=ZZEventStatus value=\"\">");
      ToolBar.Render(objTextWriter);
      if (Form != null) {
        Form.Render(objTextWriter);
      }
      if (Cells != null) {
        // Html is "" unless Cells.Process has already run.
        objTextWriter.WriteLine(Cells.Html);
      }
      objTextWriter.WriteLine("</form>");
      CodeBlock(objTextWriter);
      objTextWriter.WriteLine("</body></html>");
    }
    // --------------------------------------------------------
    public void CodeBlock(TextWriter objTextWriter) {
      if (Java_Script != "") {
        // Java_Script goes into the script element unencoded, after the closing form tag, so the
        // form exists when it runs.
        objTextWriter.WriteLine("<script>{0}</script>", Java_Script);
      }
    }
  }
}
