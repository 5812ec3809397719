/*
 * Builds and runs the stock search of one screen. Process reads the screen's active STKRTBM fields
 * from ZUPRGDTM in ORDINAL order and reads each field's posted value. Criterion turns every filled
 * value into an AND clause with a numbered parameter. Those clauses are then appended to a SELECT
 * on STKRTBM, whose rows load into a new WXFLite kept in the public field. Trans and FileName must
 * be set before Process is called, and the field query is closed before the row query opens.
 */
using System;
using System.Text;

using Ixlelin.Framework;
using Ixlelin.Framework.Business;
using Ixlelin.Framework.Util;

using Dot.StreamObject;

namespace Ixlelin.UserPanel {

  // The business block of screen UID03101A: the STKRTBM rows that match the screen's criteria.
  // Each field of the screen (ZUPRGDTM) is posted as Txt_<TABLE>_<COLUMN>, a datetime as a
  // _FM/_TO range; a filled one filters, an empty one does not, and an empty compulsory one
  // (COLUMN_NULLABLE = 0) throws LogisticException.
  public class UID03101ABB {
    public string FileName                            = "";
    public string ZZLiveBlock                         = "";
    public string ZZLOGON_ID                          = "";
    public StreamContext Trans;
    public WXFLite WXFLite;
    // --------------------------------------------------------
    public void Process() {
      QueryRows aRow                                  = new QueryRows(Trans);
      // COALESCE takes the column type from ZUCOLUTM when that table lists the column, and
      // otherwise falls back to the type stored on the screen field.
      aRow.CommandText                                = "SELECT P.COLUMN_NAME, P.COLUMN_NULLABLE, P.LABEL_ID, COALESCE(C.COLUMN_TP_CODE, P.COLUMN_TP_CODE) AS COLUMN_TP_CODE"
                                                      + " FROM ZUPRGDTM P LEFT JOIN ZUCOLUTM C ON C.TABLE_NAME = P.TABLE_NAME AND C.COLUMN_NAME = P.COLUMN_NAME"
                                                      + " WHERE P.UID_CODE = @UID_CODE AND P.ACTIVE_BIT<>0 AND P.TABLE_NAME = 'STKRTBM' ORDER BY P.ORDINAL";
      aRow.Parameters["@UID_CODE"]                    = FileName;
      aRow.Open();
      QueryRows sRow                                  = new QueryRows(Trans);
      StringBuilder where                             = new StringBuilder();
      while (!aRow.EOF) {
        string COLUMN_NAME                            = aRow.getValue("COLUMN_NAME");
        string Field                                  = "Txt_STKRTBM_" + COLUMN_NAME;
        bool   Range                                  = aRow.getValue("COLUMN_TP_CODE") == "datetime";
        string Value                                  = ZZGeneral.XRequest(Range ? Field + "_FM" : Field);
        string ValueTo                                = Range ? ZZGeneral.XRequest(Field + "_TO") : "";
        // For a datetime range, filling either end is enough to pass the compulsory check.
        if (Value == "" && ValueTo == "" && !aRow.getBoolean("COLUMN_NULLABLE")) {
          throw new LogisticException("msg_Compulsory", aRow.getValue("LABEL_ID"), Field);
        }
        // A datetime's FM value becomes a lower bound and its TO value an upper bound. Other
        // columns compare with equality, and their ValueTo is empty, so the second call adds
        // nothing for them.
        Criterion(sRow, where, COLUMN_NAME, Range ? " >= " : " = ", Value);
        Criterion(sRow, where, COLUMN_NAME, " <= ", ValueTo);
        aRow.MoveNext();
      }
      aRow.Close();
      WXFLite                                         = new WXFLite();
      sRow.Table                                      = WXFLite;
      // WHERE 1=1 lets every criterion begin with AND. With no field filled, all STKRTBM rows come
      // back.
      sRow.CommandText                                = "SELECT * FROM STKRTBM WHERE 1=1" + where + " ORDER BY WH_CODE, ITEM_NO";
      sRow.Open();
    }
    // --------------------------------------------------------
    private static void Criterion(QueryRows sRow, StringBuilder where, string column, string op, string value) {
      if (value != "") {
        // Names count up from the parameters already added, so they stay distinct across columns:
        // the first filled value gets @p0 and the next gets @p1.
        string name                                   = "@p" + sRow.Parameters.Count;
        where.Append(" AND ").Append(column).Append(op).Append(name);
        sRow.Parameters[name]                         = value;
      }
    }
  }
}
