/*
 * Wraps Mono.Data.Sqlite so that each statement opens, runs on and closes its own connection.
 * QueryRows.Open binds the named Parameters, runs CommandText, copies all result rows into an
 * in-memory DataTable, and closes the connection before anything is read. The caller then walks
 * that table with EOF, MoveNext and the get methods, and Close disposes it. SQLite errors come
 * back as StreamException with the statement text appended.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

using Mono.Data.Sqlite;

namespace Dot.StreamObject {

  // The connection to one database: the SQLite file <DbName>.db in the data directory, which must exist.
  public class StreamContext {
    public string ConnectionString;
    // --------------------------------------------------------
    public StreamContext(string DbName) {
      // |DataDirectory| is replaced by the application's data folder. FailIfMissing makes Open
      // throw instead of creating an empty database for an unknown DbName.
      ConnectionString = "Data Source=|DataDirectory|" + DbName + ".db;FailIfMissing=True";
    }
  }

  // --------------------------------------------------------
  public class StreamException : Exception {
    public StreamException(string message, Exception inner) : base(message, inner) {}
  }

  // One statement on a StreamContext. Open runs CommandText with Parameters and loads its rows
  // into Table; the cursor then walks them.
  public class QueryRows {
    public string CommandText = "";
    public Dictionary<string, object> Parameters = new Dictionary<string, object>();
    public DataTable Table = new DataTable();
    private StreamContext Trans;
    private int Row = 0;
    // --------------------------------------------------------
    public QueryRows(StreamContext objTrans) {
      Trans = objTrans;
    }
    // --------------------------------------------------------
    public void Open() {
      try {
        using (SqliteConnection con = new SqliteConnection(Trans.ConnectionString)) {
          con.Open();
          SqliteCommand cmd = new SqliteCommand(CommandText, con);
          foreach (KeyValuePair<string, object> p in Parameters) {
            cmd.Parameters.AddWithValue(p.Key, p.Value);
          }
          using (IDataReader rd = cmd.ExecuteReader()) {
            // Table.Load reads every row at once, so the connection can close before any row is
            // read. A statement returning nothing leaves Table empty, and EOF is then true.
            Table.Load(rd);
          }
        }
      } catch (SqliteException ex) {
        throw new StreamException(ex.Message + " [" + CommandText + "]", ex);
      }
      Row = 0;
    }
    // --------------------------------------------------------
    public bool EOF {
      get { return Row >= Table.Rows.Count; }
    }
    // --------------------------------------------------------
    public void MoveNext() {
      Row++;
    }
    // --------------------------------------------------------
    public string getValue(string column) {
      // The invariant culture keeps 1.5 as "1.5" whatever the server's locale, and NULL becomes
      // "".
      return Convert.ToString(Table.Rows[Row][column], CultureInfo.InvariantCulture);
    }
    // --------------------------------------------------------
    public bool getBoolean(string column) {
      return getInteger(column) != 0;
    }
    // --------------------------------------------------------
    public int getInteger(string column) {
      object value = Table.Rows[Row][column];
      // NULL counts as 0, while text that does not convert to an Int32 throws.
      return value == DBNull.Value ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
    }
    // --------------------------------------------------------
    public void Close() {
      Table.Dispose();
    }
  }
}
