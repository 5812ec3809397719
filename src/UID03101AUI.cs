/*
 * Builds and runs a parameter-driven query screen whose request handlers share state through
 * instance fields. OnInit reads the session state, checks the logon, the request and the access
 * right, and only on success builds the toolbar, one input per active ZUPRGDTM row, and a
 * read-only result grid. OnSearch and OnPreview run UID03101ABB, write its result set to an
 * XDataCache under a new key, and add an export button that carries that key. OnPreview can also
 * load a printable-document extension, and Render then shows either a document viewer page or the
 * normal window. cAUTH_CODE set in OnInit decides whether Process runs the base pipeline at all.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Collections.Generic;
using System.Collections.Concurrent;

using Ixlelin.Framework;
using Ixlelin.Framework.Business;
using Ixlelin.Framework.UI;
using Ixlelin.Framework.Util;

using Dot.StreamObject;

namespace Ixlelin.UserPanel {

  public class UID03101AUI : BaseAction {
    /// <summary>
    /// Source tag passed to every ZZTrace call in this class.
    /// </summary>
    private const string ZFILE_NAME = "UID03101AUI";

    /// <summary>
    /// Assigned only when OnInit grants access, so it is null on the session-timeout, invalid-login
    /// and no-access branches.
    /// </summary>
    private XForm oXForm;
    private WebPanels objWebPanels;
    /// <summary>
    /// Created in OnInit before the access checks, so the denial messages can use it; LoadCaption
    /// is called only once access is granted.
    /// </summary>
    private ZZCaptions oZZCaptions;

    private XStatus objXStatus        = new XStatus();
    /// <summary>
    /// The result grid; its LOGON_CACHE is set to the key that the data cache is written under, so
    /// the grid and the export link address the same cached result.
    /// </summary>
    private WebCells objWebCells      = new WebCells();

    private ZZDocsPermission  _DocsPermission      = new ZZDocsPermission();
    private Window oWindow       = new Window();
    private WebBTNS objWebBTNS   = new WebBTNS();

    private WebDocViewer oWebDocViewer = new WebDocViewer();
    /// <summary>
    /// Set in OnInit from the request value lnk_FILE_Viewer; only the exact value "Y" turns it on.
    /// </summary>
    private bool FILE_Viewer = false;
    /// <summary>
    /// Stays empty unless OnPreview finds a printable-document extension and runs it; an empty
    /// value makes Render take the normal window path.
    /// </summary>
    private string ZZFILE_Url = "";

    /// <summary>
    /// 0 lets Process run base.Process; OnInit sets it to 1 when the logon ID is empty, the request
    /// is invalid or the ACCESS right is missing.
    /// </summary>
    private int cAUTH_CODE  = 0;

    /// <summary>
    /// Keyed by "{DbName}_COLUMN_{TABLE_NAME}_{COLUMN_NAME}", for example DbName "Main" and
    /// STKRTBM.ITEM_NO give "Main_COLUMN_STKRTBM_ITEM_NO". Nothing in this class removes entries,
    /// so a change in ZUCOLUTM is picked up only when a new application domain starts.
    /// </summary>
    private static ConcurrentDictionary<string, VContexts> oData = new ConcurrentDictionary<string, VContexts>();
    
    /// <summary>
    /// Rendered as the hidden field Txt_LOGON_CACHE and carries the data-cache key in the page;
    /// OnSearch and OnPreview write it, and Render and OnCancel read it.
    /// </summary>
    private WebHideBox objWebHideBox = new WebHideBox();
    protected WebCaption objSTKRTBM_XUID_CODE         = new WebCaption();
    /// <summary>
    /// Held as fields, not created in the field loop, so that _Initialize can prefill their Text
    /// after the loop has added them to the form.
    /// </summary>
    private WebTextBox objSTKRTBM_ITEM_NO             = new WebTextBox();
    private WebBrowser objSTKRTBM_ITEM_NOBrw          = new WebBrowser();
    private WebTextBox objSTKRTBM_WH_CODE             = new WebTextBox();
    private WebBrowser objSTKRTBM_WH_CODEBrw          = new WebBrowser();
    private UID03101ABB objUID03101ABB            = new UID03101ABB();
    // --------------------------------------------------------
    public UID03101AUI() {}
    // --------------------------------------------------------
    public override void OnPreview() {
      // The business object must run first: its WXFLite result is the source for the grid, the
      // data cache and the printable document below.
      objUID03101ABB.FileName                         = "UID03101A";
      objUID03101ABB.ZZLiveBlock                      = ZZLiveBlock;
      objUID03101ABB.ZZLOGON_ID                       = ZZLOGON_ID;
      objUID03101ABB.Trans                            = Trans;
      objUID03101ABB.Process();

      objWebCells.WXFLite                             = objUID03101ABB.WXFLite;
      objWebCells.LOGON_LANG                          = LOGON_LANG;
      objWebCells.CHECKBOX                            = false;
      // A new key is taken for this preview, passed to the data cache, and after Write copied back
      // into the grid, so the grid uses whatever key the cache holds once it has written.
      objWebCells.LOGON_CACHE                         = ZZGeneral.XUID();

      XDataCache objDataCache                         = new XDataCache();
      objDataCache.LOGON_CACHE                        = objWebCells.LOGON_CACHE;
      objDataCache.APP_PATH                           = APP_PATH;
      objDataCache.ZZLOGON_ID                         = ZZLOGON_ID;
      objDataCache.ZZLiveBlock                        = ZZLiveBlock;
      objDataCache.UID_CODE                           = "UID03101A";
      objDataCache.IPAddress                          = ZZGeneral.IPAddress();
      objDataCache.CONTEXT                            = objUID03101ABB.WXFLite;
      objDataCache.DbName                             = DbName;
      // Writes the result set together with the logon ID, client IP, UID code and database, stored
      // under the key from LOGON_CACHE.
      objDataCache.Write();

      objWebCells.LOGON_CACHE                         = objDataCache.LOGON_CACHE;

      // The .xml settings file is preferred and the .config file is the fallback; if neither
      // exists the extension step is skipped and ZZFILE_Url stays empty.
      string can_setting = APP_PATH + "cfg\\PrintableDocument.xml";
      if (File.Exists(can_setting) == false) can_setting = APP_PATH + "cfg\\PrintableDocument.config";
      if (File.Exists(can_setting)) {
        StringBuilder sb = ZZGeneral.ReadStream(can_setting);
        VContexts ctxs = new VContexts(sb.ToString());
        string DefaultPrintableDocument       = ctxs.getValue ("DefaultPrintableDocument");
        // Two lookups: DefaultPrintableDocument names a key, and that key's value is both the DLL
        // file name and the type name. For example, "pdf" mapping to "PdfDocument" loads
        // System\Extensions\PdfDocument.dll and creates PdfDocument. A missing or empty setting
        // falls back to the fixed key "ll".
        if (string.IsNullOrEmpty(DefaultPrintableDocument))  { DefaultPrintableDocument = "ll"; }
        string DefaultPrintableDocumentClass  = ctxs.getValue(DefaultPrintableDocument);
        string cDllPath = APP_PATH + @"System\Extensions\"+ DefaultPrintableDocumentClass +".dll";
        if (File.Exists(cDllPath)) {
            Assembly  a            = Util.ReadAssembly(cDllPath);
            // Assembly.CreateInstance looks the type up by its full name, so the configured class
            // name must include its namespace.
            PrintableDocument objPrintableDocument = (PrintableDocument)a.CreateInstance(DefaultPrintableDocumentClass);
            // Only the default layout path is used here; unlike OnSearch and OnInit, no language
            // subfolder is tried.
            string Template        = APP_PATH + "Layouts\\Default\\UID03101A.lst";
            if (File.Exists(Template)) {
              // Marks the grid for the layout viewer only when the template file exists; the
              // extension below runs either way.
              objWebCells.Wxf_LLViewer   = true;
            }
            objPrintableDocument.LOGON_LANG  = LOGON_LANG;
            objPrintableDocument.UID_CODE    = "UID03101A";
            objPrintableDocument.APP_PATH    = APP_PATH;
            objPrintableDocument.Trans       = Trans;
            objPrintableDocument.Template    = Template;

            objPrintableDocument.WXFLite     = objUID03101ABB.WXFLite;

            // FileUrl is read only after Execute, which is the only place ZZFILE_Url receives a
            // value.
            objPrintableDocument.Execute();
            ZZFILE_Url                  = objPrintableDocument.FileUrl;
            ZZTrace.Error(ZFILE_NAME, ZZFILE_Url);
        }
      }

        // Adds the Excel export button only when a cache key exists. Its click opens
        // PrintableDocument.ashx with that key, the UID code, language and database, and forces
        // the xls document type.
        if (objDataCache.LOGON_CACHE != "") {
          VContexts ctxs = new VContexts();
          ctxs["BUTTON_ID"]       = "btn_"+ UID_CODE;
          ctxs["Caption"]         = oZZCaptions.Caption(UID_CODE, "lbl_Export_Xls");
          ctxs["BTN_ATVT_CODE"]   ="javascript";
          ctxs["STAGEU_STATUS"]   = "";
          ctxs["STATUS_CODE"]     = "";
          ctxs["XEVENT_CODE"]                   =  "window.open('../UPl/PrintableDocument.ashx?Txt_LOGON_CACHE=" + objDataCache.LOGON_CACHE +
                                                   "&Txt_UID_CODE=" + UID_CODE + "&l=" + LOGON_LANG +
                                                   "&d=" + DbName + "&lnk_DefaultPrintableDocument=xls');";
          ctxs["MESSAGE_ID"]      = "";
          ctxs["STAGE_CODE"]      = "";
          ctxs["BTN_HK_CODE"]     = "";
          ctxs["TITLE_ID"]        = "";
          ctxs["ICON_CODE"]       = "Xls.gif";
          oXForm.AddXFuns(ctxs);
        }

        // The hidden box receives the key so the page carries it, and the client script gets the
        // URL-encoded file URL, which is an empty string when no extension ran.
        objWebHideBox.Text              = objWebCells.LOGON_CACHE;
        oWindow.Java_Script             = string.Format("llViewer('','UID03101A','{0}');", ZZGeneral.XUrlEncode(ZZFILE_Url));
    }
    // --------------------------------------------------------
    public override void OnSearch() {
      // Same setup as OnPreview, except that the key goes straight to the data cache and the grid
      // receives it only at the end, and no printable-document extension is run.
      objUID03101ABB.FileName                         = "UID03101A";
      objUID03101ABB.ZZLiveBlock                      = ZZLiveBlock;
      objUID03101ABB.ZZLOGON_ID                       = ZZLOGON_ID;
      objUID03101ABB.Trans                            = Trans;
      objUID03101ABB.Process();

      objWebCells.WXFLite                             = objUID03101ABB.WXFLite;
      objWebCells.LOGON_LANG                          = LOGON_LANG;
      objWebCells.CHECKBOX                            = false;

      XDataCache objDataCache                         = new XDataCache();
      objDataCache.LOGON_CACHE                        = ZZGeneral.XUID();
      objDataCache.APP_PATH                           = APP_PATH;
      objDataCache.ZZLOGON_ID                         = ZZLOGON_ID;
      objDataCache.ZZLiveBlock                        = ZZLiveBlock;
      objDataCache.DbName                             = DbName;
      objDataCache.UID_CODE                           = "UID03101A";
      objDataCache.IPAddress                          = Ixlelin.Framework.Util.ZZGeneral.IPAddress();
      objDataCache.CONTEXT                            = objUID03101ABB.WXFLite;

      // Traces the number of rows the business object returned.
      ZZTrace.Debug(ZFILE_NAME, objUID03101ABB.WXFLite.RecordCount);

      objDataCache.Write();

      // A language-specific layout is preferred. With LOGON_LANG "en",
      // Layouts\Default\en\UID03101A.lst is used if it exists, otherwise
      // Layouts\Default\UID03101A.lst; the viewer flag is set only if the chosen file exists.
      string Template                                 ;
      Template                                        = APP_PATH + "Layouts\\Default\\UID03101A.lst";
      if (LOGON_LANG != "") {
        if (File.Exists(APP_PATH + "Layouts\\Default\\" + LOGON_LANG + "\\UID03101A.lst")) {
          Template                                      = APP_PATH + "Layouts\\Default\\" + LOGON_LANG + "\\UID03101A.lst";
        }
      }
      if (File.Exists(Template)) {
        objWebCells.Wxf_LLViewer   = true;
      }

        if (objDataCache.LOGON_CACHE != "") {
          VContexts ctxs = new VContexts();
          ctxs["BUTTON_ID"]       = "btn_"+ UID_CODE;
          ctxs["Caption"]         = oZZCaptions.Caption(UID_CODE, "lbl_Export_Xls");
          ctxs["BTN_ATVT_CODE"]   ="javascript";
          ctxs["STAGEU_STATUS"]   = "";
          ctxs["STATUS_CODE"]     = "";
          ctxs["XEVENT_CODE"]                   =  "window.open('../UPl/PrintableDocument.ashx?Txt_LOGON_CACHE=" + objDataCache.LOGON_CACHE +
                                                   "&Txt_UID_CODE=" + UID_CODE + "&l=" + LOGON_LANG +
                                                   "&d=" + DbName + "&lnk_DefaultPrintableDocument=xls');";
          ctxs["MESSAGE_ID"]      = "";
          ctxs["STAGE_CODE"]      = "";
          ctxs["BTN_HK_CODE"]     = "";
          ctxs["TITLE_ID"]        = "";
          ctxs["ICON_CODE"]       = "Xls.gif";
          oXForm.AddXFuns(ctxs);
        }

        // Both the grid and the hidden field get the key that was just written, so later requests
        // read the same cached result.
        objWebCells.LOGON_CACHE         = objDataCache.LOGON_CACHE;
        objWebHideBox.Text              = objDataCache.LOGON_CACHE;
    }
    // --------------------------------------------------------
    public override void OnCancel() {
      string LOGON_CACHE                                = objWebHideBox.Text;
      // The current event status becomes the view status, which Render passes on to oWindow,
      // objXStatus and objWebCells.
      ZZVIEW_STATUS_CODE                                = ZZEventStatus;
    }
    // --------------------------------------------------------
    public override void Process() {
      // When OnInit refused the request, base.Process is skipped entirely; the message box queued
      // in OnInit is still shown because Render runs regardless.
      if (cAUTH_CODE != 1) {
        try {
          // No exception is rethrown, so Render always follows. The LogisticException handler must
          // come before the general System.Exception handler, because C# rejects a catch clause
          // that an earlier clause already covers.
          base.Process();
        } catch(LogisticException ex) {
          MessageInfo objMessageInfo = new MessageInfo();
          objMessageInfo.DbName = DbName;
          objMessageInfo.Trans = Trans;
          objMessageInfo.ZZLiveBlock = ZZLiveBlock;
          // A LogisticException is the only kind shown to the user: its name, logistic code and
          // reference are turned into a message text for this UID. The other kinds are only
          // traced.
          oWindow.MessageBox(objMessageInfo.XMessageInfo ("UID03101A", ex.Name, ex.Logistic, ex.Refx));
          ZZTrace.Error(ZFILE_NAME,
                        "<HR>MessageInfo=[" + ex.Message + "]" +
                        "<HR>Source=[" + ex.Source + "]" +
                        "<HR>StackTrace=[" + ex.StackTrace + "]" +
                        "<HR>TargetSite=[" + ex.TargetSite + "]");
        } catch(StreamException ex) {
          ZZTrace.Error(ZFILE_NAME,
                        "<HR>MessageInfo=[" + ex.Message + "]" +
                        "<HR>Source=[" + ex.Source + "]" +
                        "<HR>StackTrace=[" + ex.StackTrace + "]" +
                        "<HR>TargetSite=[" + ex.TargetSite + "]");
        } catch(System.Exception ex) {
          ZZTrace.Error(ZFILE_NAME,
                        "<HR>MessageInfo=[" + ex.Message + "]" +
                        "<HR>Source=[" + ex.Source + "]" +
                        "<HR>StackTrace=[" + ex.StackTrace + "]" +
                        "<HR>TargetSite=[" + ex.TargetSite + "]");
        } finally {
          ZZTrace.Debug(ZFILE_NAME, "Finally");
        }
      }
    }
    // --------------------------------------------------------
    public override void OnInit(HttpContext objHttpContext) {
      // UID_CODE must be set first, because the status keys, captions, panels, toolbar and field
      // query below all use it.
      UID_CODE                                          = "UID03101A";
      objXStatus.OnInit(objHttpContext);
      objXStatus["ZZXUID_CODE"]                         = UID_CODE;
      // The query code set here is the same name given to the result grid further down.
      objXStatus["ZZUSQL_CODE"]                         = "QID03101A";

      // Copies the session and event values out of the request status into the base-class
      // properties used by the handlers.
      ZZLiveBlock                                       = objXStatus["ZZLiveBlock"];
      ZZEventStatus                                     = objXStatus["ZZEventStatus"];
      ZZEventArgs                                       = objXStatus["ZZEventArgs"];
      ZZVIEW_STATUS_CODE                                = objXStatus["ZZVIEW_STATUS_CODE"];
      LOGON_LANG                                        = objXStatus["LOGON_LANG"];
      DbName                                            = Ixlelin.Framework.Util.ZZGeneral.DbName();

      // One StreamContext per request for the resolved database, shared by every database-backed
      // object built below.
      Trans                                             = new StreamContext(DbName);
      XLiveManagement ll                                = XLiveManagement.getInstance();
      ll.DbName                                         = DbName;

      // When the request carries no language, the session's stored language is used and written
      // back into the status, so it is carried into the rendered page.
      if (LOGON_LANG == "") {
        LOGON_LANG                                      = ll[ZZLiveBlock].getValue("LOGON_LANG");
        objXStatus["LOGON_LANG"]                        = LOGON_LANG;
      }
      // An empty logon ID here is what triggers the session-timeout branch below.
      ZZLOGON_ID                                        = ll[ZZLiveBlock].getValue("LOGON_ID");

      _DocsPermission.ZZLiveBlock                       = ZZLiveBlock;
      _DocsPermission.Trans                             = Trans;

      oZZCaptions                                       = new ZZCaptions();
      oZZCaptions.ZZLiveBlock                           = ZZLiveBlock;
      oZZCaptions.DbName                                = DbName;
      oZZCaptions.LOGON_LANG                            = LOGON_LANG;

      oWindow.ZZLiveBlock                               = ZZLiveBlock;

      // The panels are built and added before the access checks, so they are present even when
      // access is refused.
      dbTab objDbTab                                    = new dbTab();
      objDbTab.ZZLiveBlock                              = ZZLiveBlock;
      objDbTab.Trans                                    = Trans;
      objDbTab.LOGON_LANG                               = LOGON_LANG;
      objDbTab.UID_CODE                                 = UID_CODE;
      objDbTab.Create();
      objWebPanels                                      = objDbTab.Panels;

      oWindow.DbName                                    = DbName;
      oWindow.AddPanels(objWebPanels);

      // The checks run in a fixed order: empty logon ID, then invalid request, then the ACCESS
      // right. The first failure sets cAUTH_CODE to 1, queues its message and skips the form
      // build.
      if (ZZLOGON_ID.Equals("")) {
        cAUTH_CODE                                      = 1;
        oWindow.MessageBox(oZZCaptions.Caption(UID_CODE, "lbl_SessionTimeOut"));
      }
      else if (!ll.CheckValidRequest(ZZLiveBlock)) {
        cAUTH_CODE                                      = 1;
        oWindow.MessageBox(oZZCaptions.Caption(UID_CODE, "lbl_InValidLogin"));
      }
      else if (_DocsPermission.AccessRight(UID_CODE, ZZLOGON_ID, "ACCESS")) {
        oZZCaptions.LoadCaption();

        dbToolbar tscMaster                             = new dbToolbar();
        tscMaster.ZZLiveBlock                           = ZZLiveBlock;
        tscMaster.LOGON_LANG                            = LOGON_LANG;
        // The toolbar button set is QUERY; ODTP_STATUS_CODE becomes PRN only when a layout file
        // exists and the client is not mobile, otherwise QRY.
        tscMaster.BTNS_CODE                             = "QUERY";
        tscMaster.UID_CODE                              = UID_CODE;
        tscMaster.Trans                                 = Trans;

        string Template                                 = APP_PATH + "Layouts\\Default\\UID03101A.lst";
        if (LOGON_LANG != "") {
          if (File.Exists(APP_PATH + "Layouts\\Default\\" + LOGON_LANG + "\\UID03101A.lst")) {
            Template                                      = APP_PATH + "Layouts\\Default\\" + LOGON_LANG + "\\UID03101A.lst";
          }
        }
        if (File.Exists(Template) && ZZGeneral.IsMobile()==false) {
            tscMaster.ODTP_STATUS_CODE                      = "PRN";
        } else {
            tscMaster.ODTP_STATUS_CODE                      = "QRY";
        }

        tscMaster.Process();
        objWebBTNS                                      = tscMaster.XWebBTNS;
        oWindow.AddToolBar(objWebBTNS);

        oXForm                                          = new XForm();
        oXForm.ZZLiveBlock                              = objXStatus["ZZLiveBlock"];
        oXForm.Trans                                    = Trans;
        oXForm.UID_CODE                                 = UID_CODE;
        oXForm.LOGON_LANG                               = LOGON_LANG;

        ZZUSRDefine ccf                                 = new ZZUSRDefine();
        ccf.ZZLiveBlock                                 = ZZLiveBlock;

        WebTR     otr                                   = new WebTR();
        XOption  oPT                                    = new XOption();
        oPT.ZZLiveBlock                                 = objXStatus["ZZLiveBlock"];
        oPT.UID_CODE                                    = UID_CODE;
        oPT.Trans                                       = Trans;
        oPT.LOGON_LANG                                  = LOGON_LANG;
        oPT.All_Opt                                     = true;
        XOption  oFieldOption                           = new XOption();
        oFieldOption.ZZLiveBlock                        = ZZLiveBlock;
        oFieldOption.UID_CODE                           = UID_CODE;
        oFieldOption.Trans                              = Trans;
        oFieldOption.LOGON_LANG                         = LOGON_LANG;


        // Read on every request, so viewer mode has to be requested each time.
        if (ZZGeneral.XRequest("lnk_FILE_Viewer") == "Y") {
            FILE_Viewer = true;
        } else {
            FILE_Viewer = false;
        }

        QueryRows aRow                                  = new QueryRows(Trans);
        // Reads the active field definitions for this UID in ORDINAL order; each row becomes one
        // input, or two for a date range. UID_CODE passes through SqlQuote before it is placed in
        // the literal.
        aRow.CommandText                                = "SELECT * "
                                                        + " FROM ZUPRGDTM "
                                                        + " WHERE UID_CODE = '" + SqlQuote(UID_CODE) + "'"
                                                        + " AND ACTIVE_BIT<>0"
                                                        + " ORDER BY ORDINAL";
        aRow.Open();
        // Tab index starts at 10000 and increases by one per control. For example, a datetime row
        // outside VARIABLE followed by a decimal row gets 10000 and 10001 for the date range and
        // 10002 for the number.
        int Index = 10000;
        while (!aRow.EOF) {
          string TABLE_NAME                             = aRow.getValue("TABLE_NAME");
          string COLUMN_NAME                            = aRow.getValue("COLUMN_NAME");
          string STAGEU_STATUS                          = aRow.getValue("STAGEU_STATUS");
          string BASE_COLUMN_NAME                       = aRow.getValue("BASE_COLUMN_NAME");
          string BASE_TABLE_NAME                        = aRow.getValue("BASE_TABLE_NAME");
          string COLUMN_CLASS_CODE                      = aRow.getValue("COLUMN_CLASS_CODE");
          string COLUMN_TP_CODE                         = aRow.getValue("COLUMN_TP_CODE");
          string DATA_VIEWER                            = aRow.getValue("DATA_VIEWER");
          string RELY_DEFAULT                           = aRow.getValue("RELY_DEFAULT");
          string RELY_VIEW                              = aRow.getValue("RELY_VIEW");
          string OPT_CODE                               = aRow.getValue("OPT_CODE");
          // A column that may not be null becomes a compulsory input.
          bool   COMPULSORY                             = !aRow.getBoolean("COLUMN_NULLABLE");
          bool   LINE_REVEAL                            = aRow.getBoolean("LINE_REVEAL");
          bool   NEW_LINE                               = aRow.getBoolean("NEW_LINE");
          string LABEL_ID                               = aRow.getValue("LABEL_ID");
          int    COLS_SPAN                              = aRow.getInteger("COLS_SPAN");
          int    ROWS_SPAN                              = aRow.getInteger("ROWS_SPAN");
          int    COLUMN_HEIGHT                          = aRow.getInteger("COLUMN_HEIGHT");
          int    DECIMAL_POINT                          = 0;

          // STKRTBM plus ITEM_NO gives "STKRTBM_ITEM_NO", and controls are named "Txt_" plus that
          // value.
          string TableColumn                            = string.Format("{0}_{1}", TABLE_NAME, COLUMN_NAME);
          string DataColumnKey                          = string.Format("{0}_COLUMN_{1}", DbName, TableColumn);
          // oData is static, so it is shared by every request and user for the life of the
          // application domain. It is a ConcurrentDictionary, so concurrent first loads of the
          // same key may both read ZUCOLUTM, and the last write wins.
          if (oData.ContainsKey(DataColumnKey)) {
            VContexts oColumnType                       = oData[DataColumnKey];
            COLUMN_TP_CODE                              = oColumnType.getValue("COLUMN_TP_CODE");
            DECIMAL_POINT                               = oColumnType.getInteger("DECIMAL_POINT");
          } else {
            QueryRows aColumn                           = new QueryRows(Trans);
            VContexts oColumnType                       = new VContexts();
            aColumn.CommandText                         = "SELECT COLUMN_TP_CODE,DECIMAL_POINT "
                                                        + "FROM ZUCOLUTM "
                                                        + "WHERE TABLE_NAME = '" + SqlQuote(TABLE_NAME) + "'"
                                                        + " AND COLUMN_NAME='" + SqlQuote(COLUMN_NAME) + "'";
            aColumn.Open();
            // If ZUCOLUTM has no row, the type from ZUPRGDTM and zero decimals are used, and that
            // fallback is cached as well.
            if (!aColumn.EOF) {
              oColumnType["COLUMN_TP_CODE"]             = aColumn.getValue("COLUMN_TP_CODE");
              oColumnType["DECIMAL_POINT"]              = aColumn.getInteger("DECIMAL_POINT");
            } else {
              oColumnType["COLUMN_TP_CODE"]             = COLUMN_TP_CODE;
              oColumnType["DECIMAL_POINT"]              = 0;
            }
            aColumn.Close();
            oData[DataColumnKey]                        = oColumnType;

            COLUMN_TP_CODE                              = oColumnType.getValue("COLUMN_TP_CODE");
            DECIMAL_POINT                               = oColumnType.getInteger("DECIMAL_POINT");
          }
          // For a decimal column with a class code, the ZTCLASSM decimal count overrides the
          // cached one. This query runs on every request and is not cached; if no class row is
          // found, the ZUCOLUTM value is kept.
          if (COLUMN_TP_CODE == "decimal" && COLUMN_CLASS_CODE != "") {
            QueryRows aClass                            = new QueryRows(Trans);
            aClass.CommandText                          = "SELECT DECIMAL_POINT "
                                                        + "FROM ZTCLASSM "
                                                        + "WHERE COLUMN_CLASS_CODE = '" + SqlQuote(COLUMN_CLASS_CODE) + "'";
            aClass.Open();
            if (!aClass.EOF) {
              DECIMAL_POINT                             = aClass.getInteger("DECIMAL_POINT");
            }
            aClass.Close();
        }

          // The control is chosen by type first (datetime, decimal, boolean) and only then by
          // OPT_CODE, so a decimal or boolean column with an option code still gets a digit box or
          // check box.
          if (COLUMN_TP_CODE == "datetime") {
            WebDateBox dbo01                                    = new WebDateBox();
            // A date becomes a range: _FM always, and _TO only when the table is not VARIABLE. The
            // _TO box has NEW_LINE false, so it sits beside the _FM box.
            dbo01.Name                                          = "Txt_" + TableColumn + "_FM";
            dbo01.Length                                        = 40;
            dbo01.Height                                        = COLUMN_HEIGHT;
            dbo01.Decimal_Point                                 = DECIMAL_POINT;
            dbo01.STATUS_CODE                                   = STAGEU_STATUS;
            dbo01.Compulsory                                    = COMPULSORY;
            dbo01.Caption                                       = oZZCaptions.Caption(UID_CODE, LABEL_ID);
            dbo01.COLSPAN                                       = COLS_SPAN;
            dbo01.ROWSPAN                                       = ROWS_SPAN;
            dbo01.NEW_LINE                                      = NEW_LINE;
            dbo01.NEW_CELL                                      = true;
            dbo01.LINE_REVEAL                                   = LINE_REVEAL;
            dbo01.Index                                         = Index++;
            oXForm.AddObject(dbo01);

            if (TABLE_NAME != "VARIABLE") {
              dbo01                                             = new WebDateBox();
              dbo01.Name                                        = "Txt_" + TableColumn + "_TO";
              dbo01.Length                                      = 40;
              dbo01.Height                                      = COLUMN_HEIGHT;
              dbo01.Decimal_Point                               = DECIMAL_POINT;
              dbo01.STATUS_CODE                                 = STAGEU_STATUS;
              dbo01.Compulsory                                  = COMPULSORY;
              dbo01.Caption                                     = oZZCaptions.Caption(UID_CODE, LABEL_ID);
              dbo01.COLSPAN                                     = COLS_SPAN;
              dbo01.ROWSPAN                                     = ROWS_SPAN;
              dbo01.NEW_LINE                                    = false;
              dbo01.NEW_CELL                                    = true;
              dbo01.LINE_REVEAL                                 = LINE_REVEAL;
              dbo01.Index                                       = Index++;
              oXForm.AddObject(dbo01);
            }
          }
          else if (COLUMN_TP_CODE == "decimal") {
            WebDigitBox dbo02                                   = new WebDigitBox();
            dbo02.Name                                          = "Txt_" + TableColumn;
            // Digit boxes and check boxes use length 8; date, option and text inputs use 40.
            dbo02.Length                                        = 8;
            dbo02.Height                                        = COLUMN_HEIGHT;
            dbo02.Decimal_Point                                 = DECIMAL_POINT;
            dbo02.STATUS_CODE                                   = STAGEU_STATUS;
            dbo02.Compulsory                                    = COMPULSORY;
            dbo02.Caption                                       = oZZCaptions.Caption(UID_CODE, LABEL_ID);
            dbo02.COLSPAN                                       = COLS_SPAN;
            dbo02.ROWSPAN                                       = ROWS_SPAN;
            dbo02.NEW_LINE                                      = NEW_LINE;
            dbo02.NEW_CELL                                      = true;
            dbo02.LINE_REVEAL                                   = LINE_REVEAL;
            dbo02.Index                                         = Index++;
            oXForm.AddObject(dbo02);
          }
          else if (COLUMN_TP_CODE == "boolean") {
            WebCheckBox dbo03                                   = new WebCheckBox();
            dbo03.Name                                          = "Txt_" + TableColumn;
            dbo03.Length                                        = 8;
            dbo03.Height                                        = COLUMN_HEIGHT;
            dbo03.STATUS_CODE                                   = STAGEU_STATUS;
            dbo03.Compulsory                                    = COMPULSORY;
            dbo03.Caption                                       = oZZCaptions.Caption(UID_CODE, LABEL_ID);
            dbo03.COLSPAN                                       = COLS_SPAN;
            dbo03.ROWSPAN                                       = ROWS_SPAN;
            dbo03.NEW_LINE                                      = NEW_LINE;
            dbo03.NEW_CELL                                      = true;
            dbo03.LINE_REVEAL                                   = LINE_REVEAL;
            dbo03.Index                                         = Index++;
            oXForm.AddObject(dbo03);
          }
          else if (OPT_CODE != "") {
            WebOption dbo04                                     = new WebOption();
            dbo04.Name                                          = "Txt_" + TableColumn;
            dbo04.Length                                        = 40;
            dbo04.Height                                        = COLUMN_HEIGHT;
            dbo04.Decimal_Point                                 = DECIMAL_POINT;
            dbo04.STATUS_CODE                                   = STAGEU_STATUS;
            dbo04.Compulsory                                    = COMPULSORY;
            dbo04.Caption                                       = oZZCaptions.Caption(UID_CODE, LABEL_ID);
            // Option and text inputs always span 4 columns, and the row's COLS_SPAN is ignored for
            // them.
            dbo04.COLSPAN                                       = 4;
            dbo04.ROWSPAN                                       = ROWS_SPAN;
            dbo04.NEW_LINE                                      = NEW_LINE;
            dbo04.NEW_CELL                                      = true;
            dbo04.LINE_REVEAL                                   = LINE_REVEAL;
            dbo04.Index                                         = Index++;
            // The one oFieldOption instance is reused for every option field. Its Option is read right
            // after Process, before the next row sets a new OPT_CODE.
            oFieldOption.OPT_CODE                               = OPT_CODE;
            oFieldOption.Process();
            dbo04.Option                                        = oFieldOption.Option;
            oXForm.AddObject(dbo04);
          }
          else {
            // The two item and warehouse columns reuse the field instances, so _Initialize can
            // fill them from the request; every other column gets a new text box.
            WebTextBox dbo05                                    = TableColumn == "STKRTBM_ITEM_NO" ? objSTKRTBM_ITEM_NO
                                                                : TableColumn == "STKRTBM_WH_CODE" ? objSTKRTBM_WH_CODE : new WebTextBox();
            dbo05.Name                                          = "Txt_" + TableColumn;
            dbo05.Length                                        = 40;
            dbo05.Height                                        = COLUMN_HEIGHT;
            dbo05.Decimal_Point                                 = DECIMAL_POINT;
            dbo05.STATUS_CODE                                   = STAGEU_STATUS;
            dbo05.Compulsory                                    = COMPULSORY;
            dbo05.Caption                                       = oZZCaptions.Caption(UID_CODE, LABEL_ID);
            dbo05.COLSPAN                                       = 4;
            dbo05.ROWSPAN                                       = ROWS_SPAN;
            dbo05.NEW_LINE                                      = NEW_LINE;
            dbo05.NEW_CELL                                      = true;
            dbo05.LINE_REVEAL                                   = LINE_REVEAL;
            dbo05.Index                                         = Index++;

            // A RELY_DEFAULT value attaches a lookup browser that targets
            // BASE_TABLE_NAME.BASE_COLUMN_NAME.
            if (RELY_DEFAULT != "") {
              WebBrowser Brw                                    = new WebBrowser();
              Brw.UGET_CODE                                     = RELY_DEFAULT;
              Brw.Data_Viewer                                   = DATA_VIEWER;
              Brw.ACTIVE_FIELD                                  = BASE_TABLE_NAME + "." + BASE_COLUMN_NAME;
              dbo05.Browser                                     = Brw;
            }

            // RELY_VIEW takes precedence over RELY_DEFAULT for the blur refresh. RELY_VIEW "V1" on
            // STKRTBM_ITEM_NO gives RefreshData('V1','VIEW','Txt_STKRTBM_ITEM_NO'); RELY_DEFAULT
            // alone uses 'XREF' and also sets UGET_CODE.
            if (RELY_VIEW != "") {
              dbo05.OnBlurEvents                                = "RefreshData('" + RELY_VIEW + "','VIEW','Txt_" + TableColumn + "');";
            }
            else if (RELY_DEFAULT != "") {
              dbo05.OnBlurEvents                                = "RefreshData('" + RELY_DEFAULT + "','XREF','Txt_" + TableColumn + "');";
              dbo05.UGET_CODE                                   = RELY_DEFAULT;
            }

            oXForm.AddObject(dbo05);
          }

          aRow.MoveNext();
        }
        // All field rows are read before the fixed controls and the grid are added.
        aRow.Close();

        objSTKRTBM_XUID_CODE.Name                           = "Txt_STKRTBM_XUID_CODE";
        objSTKRTBM_XUID_CODE.Caption                        = oZZCaptions.Caption (UID_CODE, "lbl_XUID_CODE");
        objSTKRTBM_XUID_CODE.Text                           = "UID03101A";
        // The UID caption is registered through AuthObject, unlike the inputs, which use
        // AddObject.
        oXForm.AuthObject(objSTKRTBM_XUID_CODE);
        // --------------------------------------------------
        objWebHideBox.Name                                  = "Txt_LOGON_CACHE";
        oXForm.AddObject(objWebHideBox);

        // The grid is read-only, shows 20 rows per page and uses the query code set in the status
        // at the start of OnInit.
        objWebCells.Name                                    = "QID03101A";
        objWebCells.PickUp                                  = false;
        objWebCells.Trans                                   = Trans;
        objWebCells.ZZLiveBlock                             = ZZLiveBlock;
        objWebCells.AsyncWxfPage                            = false;
        objWebCells.OperationMode                           = "ReadOnly";
        objWebCells.PageSize                                = 20;
        objWebCells.DbName                                  = DbName;
        objWebCells.LOGON_LANG                              = LOGON_LANG;
        oWindow.AddWxfPanel(objWebCells);

        oWindow.AddWebForm(oXForm);
      } else {
        // The ACCESS right is missing: the form is not built and cAUTH_CODE blocks Process.
        cAUTH_CODE                                      = 1;
        oWindow.MessageBox(oZZCaptions.Caption(UID_CODE, "lbl_AccessRight"));
      }
      // The window init and _Initialize run on every branch, including the refused ones.
      oWindow.OnInit(objHttpContext);
      _Initialize(objHttpContext);
    }
    // --------------------------------------------------------
    private static string SqlQuote(string value) {
      // Doubles each single quote so a value stays inside its quoted SQL literal, for example
      // O'Neil becomes O''Neil; null becomes an empty string.
      return value == null ? "" : value.Replace("'", "''");
    }
    // --------------------------------------------------------
    private void _Initialize(HttpContext objHttpContext) {
  // Each lnk_ request value prefills its text box; an empty or missing value leaves the box
  // unchanged.
  if (ZZGeneral.XRequest("lnk_STKRTBM_ITEM_NO") != "") {
      ZZTrace.Debug(ZFILE_NAME, "lnk_STKRTBM_ITEM_NO=[" + ZZGeneral.XRequest("lnk_STKRTBM_ITEM_NO") + "]");
      objSTKRTBM_ITEM_NO.Text                         = ZZGeneral.XRequest("lnk_STKRTBM_ITEM_NO");
  }

  if (ZZGeneral.XRequest("lnk_STKRTBM_WH_CODE") != "") {
      ZZTrace.Debug(ZFILE_NAME, "lnk_STKRTBM_WH_CODE=[" + ZZGeneral.XRequest("lnk_STKRTBM_WH_CODE") + "]");
      objSTKRTBM_WH_CODE.Text                         = ZZGeneral.XRequest("lnk_STKRTBM_WH_CODE");
  }
    }
    // --------------------------------------------------------
    public override void Render(HtmlTextWriter objTextWriter) {
      // File.Exists checks a file-system path, so viewer mode needs ZZFILE_Url to name an existing
      // file as well as a non-empty value.
      bool isFileExists = false;
      ZZTrace.Debug(ZFILE_NAME, ZZFILE_Url);

      if (ZZFILE_Url != "") {
        ZZTrace.Debug(ZFILE_NAME, ZZFILE_Url);
        if (File.Exists(ZZFILE_Url)) {
            isFileExists = true;
        }
      }
        // Viewer mode writes a minimal page of its own instead of the window: an empty form, an
        // onload call to ZZXWindow, and the document viewer pointed at PrintableDocument.ashx with
        // the hidden-field key, the URL-encoded file and the language.
        if (FILE_Viewer == true && isFileExists == true) {
          objTextWriter.WriteLine("<html>");
          objTextWriter.WriteLine("<head>");
          objTextWriter.WriteLine("</head>");
          objTextWriter.WriteLine("<body bgcolor=#F3F6FC topmargin=0 leftmargin=2 marginwidth=0 marginheight=0 border=0 onload='javascript:ZZXWindow();'>");
          objTextWriter.WriteLine("<form name=frmGlobal method=post id=frmGlobal>");
          objTextWriter.WriteLine("</form>");
          oWebDocViewer.FileUrl                           = "PrintableDocument.ashx?Txt_LOGON_CACHE=" + objWebHideBox.Text
                                                          + "&Txt_UID_CODE=UID03101A&Txt_FileURL=" + Ixlelin.Framework.Util.ZZGeneral.XUrlEncode(ZZFILE_Url)
                                                          + "&Txt_LOGON_LANG=" + LOGON_LANG;
          oWebDocViewer.Render(objTextWriter);
          objTextWriter.WriteLine("</body>");
          objTextWriter.WriteLine("</html>");
        } else {

      // Normal mode: the grid gets the view status and is processed before the window renders, and
      // the status object is handed to the window so the view status is kept in the page.
      objWebCells.ZZLiveBlock                         = ZZLiveBlock;
      oWindow.Trans                                   = Trans;
      oWindow.VIEW_STATUS_CODE                        = ZZVIEW_STATUS_CODE;
      objXStatus["ZZVIEW_STATUS_CODE"]                = ZZVIEW_STATUS_CODE;
      objWebCells.STATUS_CODE                         = "VIEW";
      objWebCells.VIEW_STATUS_CODE                    = ZZVIEW_STATUS_CODE;
      objWebCells.LOGON_LANG                          = LOGON_LANG;
      objWebCells.Process();
      objWebCells.AsyncWxfPage                        = false;
      oWindow.WindowsStatus                           = objXStatus;
      oWindow.UID_CODE                                = "UID03101A";
      oWindow.LOGON_LANG                              = LOGON_LANG;
      oWindow.APP_PATH                                = APP_PATH;
      oWindow.Template                                = "";
      oWindow.Render(objTextWriter);

      StringBuilder objStringBuilder                  = new StringBuilder();
      StringWriter  objStringWriter                   = new StringWriter(objStringBuilder);
      // The status code block is written before the window's code block, both into the in-memory
      // StringWriter.
      objXStatus.CodeBlock(objStringWriter);
      oWindow.CodeBlock(objStringWriter);

        }
    }
  }
}    // end Ixlelin.UserPanel
