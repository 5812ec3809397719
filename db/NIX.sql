-- Database NIX of the site: the framework's tables, the screen metadata of UID03101A and the
-- stock table STKRTBM, with seed rows. The sign-in that opens live blocks is not part of this
-- code: the ZZLIVEBLK rows stand in for it (ELSEWHERE was opened from another address).
CREATE TABLE ZZLIVEBLK (LIVE_BLOCK TEXT PRIMARY KEY, LOGON_ID TEXT, LOGON_LANG TEXT, IP_ADDRESS TEXT);
CREATE TABLE ZZDOCPERM (UID_CODE TEXT, LOGON_ID TEXT, RIGHT_CODE TEXT);
CREATE TABLE ZZCAPTION (UID_CODE TEXT, LABEL_ID TEXT, LOGON_LANG TEXT, CAPTION TEXT);
CREATE TABLE ZZTAB (UID_CODE TEXT, LOGON_LANG TEXT, ORDINAL INTEGER, CAPTION TEXT, URL TEXT);
CREATE TABLE ZZTOOLBAR (BTNS_CODE TEXT, ORDINAL INTEGER, BUTTON_ID TEXT, LABEL_ID TEXT, BTN_ATVT_CODE TEXT,
  XEVENT_CODE TEXT, ODTP_STATUS_CODE TEXT DEFAULT '', ICON_CODE TEXT);
CREATE TABLE ZZOPTION (OPT_CODE TEXT, LOGON_LANG TEXT, ORDINAL INTEGER, OPT_VALUE TEXT, CAPTION TEXT);
CREATE TABLE ZZDATACACHE (LOGON_CACHE TEXT PRIMARY KEY, UID_CODE TEXT, LOGON_ID TEXT, LIVE_BLOCK TEXT, IP_ADDRESS TEXT, CONTEXT TEXT);
CREATE TABLE ZUPRGDTM (UID_CODE TEXT, ORDINAL INTEGER, ACTIVE_BIT INTEGER, TABLE_NAME TEXT, COLUMN_NAME TEXT,
  STAGEU_STATUS TEXT DEFAULT '', BASE_TABLE_NAME TEXT DEFAULT '', BASE_COLUMN_NAME TEXT DEFAULT '',
  COLUMN_CLASS_CODE TEXT DEFAULT '', COLUMN_TP_CODE TEXT, DATA_VIEWER TEXT DEFAULT '', RELY_DEFAULT TEXT DEFAULT '',
  RELY_VIEW TEXT DEFAULT '', OPT_CODE TEXT DEFAULT '', COLUMN_NULLABLE INTEGER DEFAULT 1, LINE_REVEAL INTEGER DEFAULT 0,
  NEW_LINE INTEGER DEFAULT 0, LABEL_ID TEXT, COLS_SPAN INTEGER DEFAULT 1, ROWS_SPAN INTEGER DEFAULT 1, COLUMN_HEIGHT INTEGER DEFAULT 1);
CREATE TABLE ZUCOLUTM (TABLE_NAME TEXT, COLUMN_NAME TEXT, COLUMN_TP_CODE TEXT, DECIMAL_POINT INTEGER);
CREATE TABLE ZTCLASSM (COLUMN_CLASS_CODE TEXT PRIMARY KEY, DECIMAL_POINT INTEGER);
CREATE TABLE STKRTBM (ITEM_NO TEXT, ITEM_NAME TEXT, WH_CODE TEXT, WH_NAME TEXT, RCV_DATE TEXT, QTY REAL, UNIT_CODE TEXT, HOLD_BIT INTEGER);

INSERT INTO ZZLIVEBLK VALUES ('DEMO', 'ADMIN', 'EN', '127.0.0.1'), ('NOACCESS', 'GUEST', 'EN', '127.0.0.1'), ('ELSEWHERE', 'ADMIN', 'EN', '192.0.2.1');
INSERT INTO ZZDOCPERM VALUES ('UID03101A', 'ADMIN', 'ACCESS');
INSERT INTO ZZCAPTION VALUES
  ('UID03101A', 'lbl_SessionTimeOut', '', 'The session has timed out: please sign in again.'),
  ('UID03101A', 'lbl_SessionTimeOut', 'EN', 'The session has timed out: please sign in again.'),
  ('UID03101A', 'lbl_InValidLogin', 'EN', 'This session belongs to another address.'),
  ('UID03101A', 'lbl_AccessRight', 'EN', 'You have no access to this screen.'),
  ('UID03101A', 'lbl_XUID_CODE', 'EN', 'Screen'),
  ('UID03101A', 'lbl_Export_Xls', 'EN', 'Export Xls'),
  ('UID03101A', 'lbl_SEARCH', 'EN', 'Search'),
  ('UID03101A', 'lbl_PREVIEW', 'EN', 'Preview'),
  ('UID03101A', 'lbl_CANCEL', 'EN', 'Cancel'),
  ('UID03101A', 'lbl_ITEM_NO', 'EN', 'Item'),
  ('UID03101A', 'lbl_WH_CODE', 'EN', 'Warehouse'),
  ('UID03101A', 'lbl_RCV_DATE', 'EN', 'Received'),
  ('UID03101A', 'lbl_QTY', 'EN', 'Quantity'),
  ('UID03101A', 'lbl_HOLD_BIT', 'EN', 'On hold'),
  ('UID03101A', 'lbl_UNIT_CODE', 'EN', 'Unit'),
  ('UID03101A', 'lbl_NotFound', 'EN', 'not found'),
  ('UID03101A', 'msg_Compulsory', 'EN', '{0} must be filled in.');
INSERT INTO ZZTAB VALUES ('UID03101A', 'EN', 1, 'Stock query', 'UID03101A.aspx');
INSERT INTO ZZTOOLBAR VALUES
  ('QUERY', 1, 'btn_SEARCH', 'lbl_SEARCH', 'event', 'SEARCH', '', 'Search.gif'),
  ('QUERY', 2, 'btn_PREVIEW', 'lbl_PREVIEW', 'event', 'PREVIEW', 'PRN', 'Preview.gif'),
  ('QUERY', 3, 'btn_CANCEL', 'lbl_CANCEL', 'event', 'CANCEL', '', 'Cancel.gif');
INSERT INTO ZZOPTION VALUES ('UNIT', 'EN', 1, 'PCS', 'Pieces'), ('UNIT', 'EN', 2, 'BOX', 'Boxes'), ('UNIT', 'EN', 3, 'KG', 'Kilograms');
INSERT INTO ZUPRGDTM (UID_CODE, ORDINAL, ACTIVE_BIT, TABLE_NAME, COLUMN_NAME, BASE_TABLE_NAME, BASE_COLUMN_NAME, COLUMN_CLASS_CODE,
  COLUMN_TP_CODE, DATA_VIEWER, RELY_DEFAULT, RELY_VIEW, OPT_CODE, COLUMN_NULLABLE, NEW_LINE, LABEL_ID) VALUES
  ('UID03101A', 1, 1, 'STKRTBM', 'ITEM_NO', 'STKRTBM', 'ITEM_NO', '', 'varchar', 'ITEM_NAME', 'ITEM', 'ITEM_VIEW', '', 1, 1, 'lbl_ITEM_NO'),
  ('UID03101A', 2, 1, 'STKRTBM', 'WH_CODE', 'STKRTBM', 'WH_CODE', '', 'varchar', 'WH_NAME', 'WH', '', '', 0, 0, 'lbl_WH_CODE'),
  ('UID03101A', 3, 1, 'STKRTBM', 'RCV_DATE', '', '', '', 'datetime', '', '', '', '', 1, 1, 'lbl_RCV_DATE'),
  ('UID03101A', 4, 1, 'STKRTBM', 'QTY', '', '', 'QTY', 'decimal', '', '', '', '', 1, 1, 'lbl_QTY'),
  ('UID03101A', 5, 1, 'STKRTBM', 'HOLD_BIT', '', '', '', 'boolean', '', '', '', '', 1, 0, 'lbl_HOLD_BIT'),
  ('UID03101A', 6, 1, 'STKRTBM', 'UNIT_CODE', '', '', '', 'varchar', '', '', '', 'UNIT', 1, 1, 'lbl_UNIT_CODE');
INSERT INTO ZUCOLUTM VALUES
  ('STKRTBM', 'ITEM_NO', 'varchar', 0), ('STKRTBM', 'ITEM_NAME', 'varchar', 0), ('STKRTBM', 'WH_CODE', 'varchar', 0),
  ('STKRTBM', 'WH_NAME', 'varchar', 0), ('STKRTBM', 'RCV_DATE', 'datetime', 0), ('STKRTBM', 'QTY', 'decimal', 0),
  ('STKRTBM', 'UNIT_CODE', 'varchar', 0), ('STKRTBM', 'HOLD_BIT', 'boolean', 0);
INSERT INTO ZTCLASSM VALUES ('QTY', 2);
INSERT INTO STKRTBM VALUES
  ('A100', 'Steel bolt M8', 'WH01', 'Main warehouse', '2026-01-05', 120, 'PCS', 0),
  ('A100', 'Steel bolt M8', 'WH02', 'East warehouse', '2026-02-10', 40, 'PCS', 0),
  ('A200', 'Steel nut M8', 'WH01', 'Main warehouse', '2026-01-20', 300, 'PCS', 0),
  ('A200', 'Steel nut M8', 'WH02', 'East warehouse', '2026-03-02', 75, 'PCS', 1),
  ('B300', 'Washer box', 'WH01', 'Main warehouse', '2026-02-14', 12, 'BOX', 0),
  ('B300', 'Washer box', 'WH02', 'East warehouse', '2026-04-01', 8, 'BOX', 0),
  ('C400', 'Copper wire', 'WH01', 'Main warehouse', '2026-03-18', 55.5, 'KG', 0),
  ('C400', 'Copper wire', 'WH02', 'East warehouse', '2026-05-09', 20.25, 'KG', 1),
  ('D500', 'Cable tie', 'WH01', 'Main warehouse', '2026-04-22', 1000, 'PCS', 0),
  ('E600', 'Hinge', 'WH01', 'Main warehouse', '2026-05-30', 64, 'PCS', 0),
  ('E600', 'Hinge', 'WH02', 'East warehouse', '2026-06-11', 16, 'PCS', 0),
  ('F700', 'Paint can', 'WH02', 'East warehouse', '2026-06-25', 30, 'BOX', 0);
