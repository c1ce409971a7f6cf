/*
 * Runs one synchronisation pass between a local SQL Server database and an FTP server. StartSync
 * first exports paid invoice lines not yet uploaded, then work-time records not yet uploaded. Each
 * export is written as a UTF-16 CSV, zipped and sent by FTP, and the rows are flagged as uploaded
 * only after that. If enabled, it then downloads zipped item and extra-option CSVs, unpacks them
 * and writes each row into the database. All SQL goes through the one SqlConnection built in
 * StartSync, and each step logs through ShowMsg and returns false on failure, which stops the
 * steps after it.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.IO;
using System.Windows.Forms;

using System.Net.Sockets;

using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Zip;


namespace PRINOREL
{
    /// <summary>
    /// StartSync must run first on an instance, since it builds myConnection, which every other
    /// member uses; the previous-row keys kept as fields carry over from one CSV line to the next.
    /// </summary>
    public class SyncThread
    {
        /// <summary>
        /// Log text built up by ShowMsg; it is only appended to and never cleared here, so it holds
        /// every message from every pass run on this instance.
        /// </summary>
        public string m_sMsg = "";

        /// <summary>
        /// Created in StartSync from the Program settings. Commands open it just before executing
        /// and close it after, and data adapters open and close it themselves when it is closed. It
        /// must therefore be closed between steps, since Open on an already open SqlConnection
        /// throws.
        /// </summary>
        SqlConnection myConnection = null;
        /// <summary>
        /// Used only by SqlTableExists, which fills its "sqltableexists" table; DoUploadInvoice and
        /// DoUpdateVIP declare their own local ds that hides this one.
        /// </summary>
        DataSet ds = new DataSet();

        /// <summary>
        /// Uploads happen before downloads. A false from the invoice step skips everything after
        /// it, and a false from the work-hour step skips the item download. The item and extra
        /// updates run only when Program.m_bItem is set, and their results are not checked, so the
        /// extra update runs even when the item update returned false.
        /// </summary>
        public void StartSync()
        {
            // The catalogue name is concatenated directly with the data-source and security
            // fragments, so those Program strings must carry their own leading separators.
            myConnection = new SqlConnection("Initial Catalog=" + Program.m_sCompanyName + Program.m_sDataSource + Program.m_sSecurityString);
            ShowMsg("sync started, branch ID:" + Program.m_sBranchID);

            if (!DoUploadInvoice(Program.m_sBranchID)) return;
            if (!DoUploadworkhour()) return;
            if (Program.m_bItem)
            {
                DoUpdateItem(Program.m_sBranchID);
                DoUpdateExtra(Program.m_sBranchID);
            }
            ShowMsg("sync finished");
        }

        /// <summary>
        /// Fetches item_&lt;branch&gt;.zip from the branch database's FTP directory and unpacks its
        /// first entry next to the executable. It then loads item_&lt;branch&gt;.csv with the SKU
        /// parser or the plain parser, depending on Program.m_bSku. The remote zip is removed only
        /// after the whole CSV was processed without a false, so a failed load leaves it on the
        /// server for the next pass.
        /// </summary>
        bool DoUpdateItem(string branch_id)
        {            
            string sPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // The CSV and the zip share one stem, so the zip's entry is expected to be named
            // exactly item_<branch>.csv.
            string csvFn = "item_" + Program.m_sBranchID + ".csv";
            string zipFn = "item_" + Program.m_sBranchID + ".zip";

            if (!FtpGetFile(zipFn)) return false;
            // UnZipOneFile opens the bare zip name relative to the current directory, while the
            // CSV it writes goes into the executable's folder; the two are the same place only
            // when the process starts in that folder.
            if (!UnZipOneFile(zipFn, sPath + @"\")) return false;            
            // A zip whose entry has another name ends up here; this counts as success, yet the
            // remote zip is kept because the removal below is skipped.
            if (!File.Exists(sPath + @"\" + csvFn))
            {
                ShowMsg(csvFn + " not found after unzip");
                return true;
            }
            if (Program.m_bSku)
            {
                if (!ProcessItemFileSku(sPath + @"\" + csvFn)) return false;
            }
            else
            {
                if (!ProcessItemFile(sPath + @"\" + csvFn)) return false;
            }


            // The removal result is ignored; a failed delete only means the same zip is downloaded
            // and processed again on the next pass.
            FtpRemoveFile(zipFn);

            return true;
        }

        /// <summary>
        /// Reads a UTF-16 CSV whose header must match the SKU layout, discards the second line, and
        /// hands every later line to ProcessLineItemSku, stopping at the first line that fails. The
        /// count is raised before each line runs, so after a failure it includes the failed line.
        /// For example, a failure on the third data line logs "3 items updated".
        /// </summary>
        bool ProcessItemFileSku(string fn)
        {
            FileStream fs = new FileStream(fn, FileMode.Open, FileAccess.Read);
            // Encoding.Unicode is UTF-16 little-endian, the same encoding WriteCsvFile uses for
            // the files it writes.
            StreamReader sr = new StreamReader(fs, Encoding.Unicode);
            sr.BaseStream.Seek(0, SeekOrigin.Begin);

            // validate first line
            string sLine = sr.ReadLine(); // first line
            // The comparison is exact and case-sensitive. Added spaces, another column order or a
            // trailing comma reject the whole file before any database change.
            if (sLine != "cat,s_cat,name,sku_id,sku_item_id,others,barcode,price,pinyin")
            {
                ShowMsg("Invalid first line format of item.csv");
                sr.Close();
                return false;
            }
            // The second line is read and discarded unchecked; in the layout WriteCsvFile
            // produces, it holds the column type names. A file holding only the header is
            // rejected.
            sLine = sr.ReadLine(); // second line
            if (sLine == null)
            {
                ShowMsg("not enough lines in item.csv");
                sr.Close();
                return false;
            }

            int items = 0;
            bool bRet = true;
            sLine = sr.ReadLine();
            while (sLine != null)
            {
                items++;
                // Each line is its own transaction, so when a line fails the lines before it stay
                // committed and the database keeps a prefix of the file.
                if (!ProcessLineItemSku(sLine))
                {
                    bRet = false;
                    break;
                }
                sLine = sr.ReadLine();
            }
            ShowMsg(items.ToString() + " items updated");

            sr.Close();
            fs.Close();
            return bRet;
        }

        /// <summary>
        /// Set by ProcessItemFile from whether a code_branch table exists. ProcessLineItem reads it
        /// to decide how many columns each line carries and which price column it stores.
        /// </summary>
        bool m_bBranchPrice = false;

        /// <summary>
        /// Splits one line into the nine SKU columns in header order, then upserts the sku row and
        /// the sku_item row by their explicit ids in one batch. Columns missing at the end of a
        /// short line come back from CSVNextColumn as empty strings.
        /// </summary>
        bool ProcessLineItemSku(string sLine)
        {
            char[] cb = sLine.ToCharArray();
            int pos = 0;

            string cat= CSVNextColumn (cb, ref pos);
            string s_cat= CSVNextColumn (cb, ref pos);
            string name= CSVNextColumn (cb, ref pos);
            string sku_id= CSVNextColumn (cb, ref pos);
            string sku_item_id= CSVNextColumn(cb, ref pos);
            string others = CSVNextColumn(cb, ref pos);
            string barcode = CSVNextColumn(cb, ref pos);
            string price = CSVNextColumn(cb, ref pos);
            string pinyin = CSVNextColumn(cb, ref pos);

            // The price is parsed with the current culture before the try below. An empty or
            // non-numeric price therefore throws FormatException out of this method instead of
            // giving false.
            double dPrice = double.Parse(price);

            // The whole batch runs in one transaction, so a sku and its sku_item are written
            // together. The ids come from the CSV, so IDENTITY_INSERT is switched on around each
            // insert and off right after, because SQL Server allows it on for only one table per
            // session.
            string sc = " BEGIN TRANSACTION ";
            // sku
            sc += " IF NOT EXISTS(SELECT id FROM sku WHERE id = @sku_id) ";
            sc += " BEGIN ";
            sc += " SET IDENTITY_INSERT sku ON ";
            sc += " INSERT INTO sku (id, cat, s_cat, name) VALUES(@sku_id ";
            sc += ", @cat ";
            sc += ", @s_cat ";
            sc += ", @name) ";
            sc += " SET IDENTITY_INSERT sku OFF ";
            sc += " END ";
            sc += " ELSE ";
            sc += " BEGIN ";
            sc += " UPDATE sku SET cat = @cat ";
            sc += ", s_cat = @s_cat ";
            sc += ", name = @name ";
            sc += " WHERE id = @sku_id ";
            sc += " END ";

            // sku item 
            sc += " IF NOT EXISTS (SELECT id FROM sku_item WHERE id = @sku_item_id) ";
            sc += " BEGIN ";
            sc += " SET IDENTITY_INSERT sku_item ON ";
            sc += " INSERT INTO sku_item(id, sku_id, barcode, others, pinyin, price) VALUES(@sku_item_id, @sku_id ";
            sc += ", @barcode ";
            sc += ", @others ";
            sc += ", @pinyin ";
            sc += ", @price) ";
            sc += " SET IDENTITY_INSERT sku_item OFF ";
            sc += " END ";
            sc += " ELSE ";
            sc += " BEGIN ";
            sc += " UPDATE sku_item SET sku_id = @sku_id ";
            sc += ", barcode = @barcode ";
            sc += ", others = @others ";
            sc += ", pinyin = @pinyin ";
            sc += ", price = @price ";
            sc += " WHERE id = @sku_item_id ";

            sc += " END ";
            sc += " COMMIT ";

            try
            {
                // Values travel as parameters, so text holding quotes needs no escaping. The price
                // goes as the parsed double; the ids go as strings that SQL Server converts.
                SqlCommand myCommand = new SqlCommand(sc);
                myCommand.Parameters.AddWithValue("@sku_id", sku_id);
                myCommand.Parameters.AddWithValue("@sku_item_id", sku_item_id);
                myCommand.Parameters.AddWithValue("@cat", cat);
                myCommand.Parameters.AddWithValue("@s_cat", s_cat);
                myCommand.Parameters.AddWithValue("@name", name);
                myCommand.Parameters.AddWithValue("@barcode", barcode);
                myCommand.Parameters.AddWithValue("@others", others);
                myCommand.Parameters.AddWithValue("@pinyin", pinyin);
                myCommand.Parameters.AddWithValue("@price", dPrice);
                myCommand.Connection = myConnection;
                myCommand.Connection.Open();
                myCommand.ExecuteNonQuery();
                myCommand.Connection.Close();
            }
            catch (Exception e)
            {
                // The exception may come after Open succeeded, so the connection is closed here;
                // left open, the next line's Open would throw.
                myConnection.Close();
                ShowMsg("SQL Error: " + e.ToString() + "\r\nsc=" + sc);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Picks the expected header by checking for the code_branch table, so the database schema
        /// decides which layout is accepted. The long layout adds branch, inactive, two price, qty
        /// break and special columns. It then drops the second line, feeds each later line to
        /// ProcessLineItem and stops at the first failure. Unlike the SKU loader, it counts a line
        /// only after it succeeds.
        /// </summary>
        bool ProcessItemFile(string fn)
        {
            FileStream fs = new FileStream(fn, FileMode.Open, FileAccess.Read);
            StreamReader sr = new StreamReader(fs, Encoding.Unicode);
            sr.BaseStream.Seek(0, SeekOrigin.Begin);

            // validate first line
            string first_line = "id,code,name,name_cn,cat,s_cat,ss_cat,price1,brand,barcode,item_qty";
           
            // Reset on every call so a layout chosen earlier does not carry over. SqlTableExists
            // returns false on a query error, which selects the short layout.
            m_bBranchPrice = false;

            string sLine = sr.ReadLine(); // first line

            if (SqlTableExists("code_branch"))
            {
                m_bBranchPrice = true;
                first_line = "id,code,name,name_cn,cat,s_cat,ss_cat,price1,brand,barcode,item_qty,cb_branch_id,inactive,cb_price1,cb_price2,qpos_qty_break,special,special_price,special_price_end_date";
            }

            if (sLine != first_line)
            {
                ShowMsg("Invalid first line format of item.csv");
                sr.Close();
                return false;
            }

            sLine = sr.ReadLine(); // second line
            if (sLine == null)
            {
                ShowMsg("not enough lines in item.csv");
                sr.Close();
                return false;
            }

            int items = 0;
            bool bRet = true;
            sLine = sr.ReadLine();
            while (sLine != null)
            {
                if (!ProcessLineItem(sLine))
                {
                    bRet = false;
                    break;
                }
                items++;
                sLine = sr.ReadLine();
            }
            ShowMsg(items.ToString() + " items updated");

            sr.Close();
            fs.Close();

            return bRet;
        }

        /// <summary>
        /// Code of the previous line handled by ProcessLineItem; consecutive lines with the same
        /// code are treated as further barcodes of one item.
        /// </summary>
        string m_code_old = "";
        /// <summary>
        /// Builds one SQL batch per line. The item upsert is included only when the code differs
        /// from the previous line's, and a barcode insert is added whenever the barcode column is
        /// non-empty. For example, lines (A, 111), (A, 222), (B, no barcode) send upsert plus
        /// barcode, then the barcode alone, then the upsert alone. A line with the previous code
        /// and no barcode sends and logs nothing.
        /// </summary>
        bool ProcessLineItem(string sLine)
        {
            char[] cb = sLine.ToCharArray();
            int pos = 0;

            string id, code, name, name_cn, cat, s_cat, ss_cat, price1, brand, sBarcode, sItemQty;
            string sBranch = "", sInactive = "0", sPrice1 = "0", sPrice2 = "0";
            string sSpecial = "0", sSpecialPrice = "0";
            string sSpecialEndDate = "";

            id = CSVNextColumn(cb, ref pos);
            code = CSVNextColumn(cb, ref pos);
            name = CSVNextColumn(cb, ref pos);
            name_cn = CSVNextColumn(cb, ref pos);
            cat = CSVNextColumn(cb, ref pos);
            s_cat = CSVNextColumn(cb, ref pos);
            ss_cat = CSVNextColumn(cb, ref pos);
            price1 = CSVNextColumn(cb, ref pos);
            brand = CSVNextColumn(cb, ref pos);
            sBarcode = CSVNextColumn(cb, ref pos);
            sItemQty = CSVNextColumn(cb, ref pos);

            // These columns exist only in the code_branch layout; without it, the branch fields
            // keep their defaults of empty text and "0".
            if (m_bBranchPrice)
            {
                sBranch = CSVNextColumn(cb, ref pos);
                sInactive = CSVNextColumn(cb, ref pos);
                sPrice1 = CSVNextColumn(cb, ref pos);
                sPrice2 = CSVNextColumn(cb, ref pos);
                // This read consumes the qpos_qty_break column so the columns after it stay
                // aligned.
                CSVNextColumn(cb, ref pos);
                sSpecial = CSVNextColumn(cb, ref pos);
                sSpecialPrice = CSVNextColumn(cb, ref pos);
                sSpecialEndDate = CSVNextColumn(cb, ref pos);

                // Inactive and special are normalised to "1" or "0". Like the branch id, second
                // price and special price, they only reach the log message below; of the branch
                // columns, only cb_price1 is written to the database.
                if (Program.MyBooleanParse(sInactive)) sInactive = "1"; else sInactive = "0";
                if (Program.MyBooleanParse(sSpecial)) sSpecial = "1"; else sSpecial = "0";
            }

            string sc = "";

            // when new code, it's item-primary info
            if (m_code_old != code)
            {
                // The code is recorded before the SQL runs. A failing batch returns false and
                // ProcessItemFile stops, so no later line of that file depends on it.
                m_code_old = code;

                sc = " SET DATEFORMAT ymd ";
                // Existence is tested by code. A new code inserts into code_relations, product and
                // code_branch, while a known code updates them; supplier is left blank and
                // supplier_code takes the CSV's id.
                sc += " IF NOT EXISTS(SELECT code FROM code_relations WHERE code = @code) ";
                sc += " BEGIN ";

                sc += "INSERT INTO code_relations (code, id, supplier, supplier_code ";

                sc += ", name, name_cn, cat, s_cat, ss_cat, hot, skip, price1,brand ";

                sc += ") VALUES (";
                sc += "@code, @id, '', @id ";
                sc += ", @name ";
                sc += ", @name_cn ";
                sc += ", @cat ";
                sc += ", @s_cat ";
                sc += ", @ss_cat ";
                // A newly inserted item starts with hot and skip at 0.
                sc += ", 0, 0, @price";
                sc += ", @brand";
                sc += ")";

                // add product info
                sc += " INSERT INTO product (code, supplier, supplier_code, name, name_cn, cat, s_cat, ss_cat,brand, price) VALUES(";
                sc += "@code, '', @id ";
                sc += ", @name ";
                sc += ", @name_cn ";
                sc += ", @cat ";
                sc += ", @s_cat ";
                sc += ", @ss_cat ";
                sc += ", @brand ";
                // The product price is the same @price divided by 1.15. The CAST makes the
                // division decimal instead of leaving it to how the text parameter converts, so
                // "11.50" stores 10.
                sc += ", CAST(@price AS decimal(38, 10))/1.15) ";

                sc += "INSERT INTO code_branch (code, branch_id, price1) VALUES(";
                sc += "@code";
                // The branch price row is always written for branch_id 1, whatever the line's
                // branch column holds.
                sc += ",1";
                sc += ",@price)";

                // update catalog
                sc += " IF NOT EXISTS(SELECT cat FROM catalog WHERE cat = @cat) ";
                sc += "INSERT INTO catalog (cat) VALUES(";
                sc += "@cat";
                sc += ")";

                // update catalog
                sc += " IF NOT EXISTS(SELECT cat,s_cat FROM catalog WHERE cat='brands' and s_cat = @brand) ";
                sc += "INSERT INTO catalog (cat,s_cat) VALUES(";
                sc += "'brands'";
                sc += ",@brand";
                sc += ")";

                sc += " END ";
                sc += " ELSE ";
                sc += " BEGIN ";

                // code_relations is matched on the CSV's id here, while product and code_branch
                // below are matched on code.
                sc += " UPDATE code_relations SET ";
                sc += " code = @code ";

                sc += ", name = @name ";
                sc += ", name_cn = @name_cn ";
                sc += ", cat = @cat ";
                sc += ", s_cat = @s_cat ";
                sc += ", ss_cat = @ss_cat ";
                sc += ", brand = @brand ";
                sc += ", price1 = @price";
                sc += " WHERE id = @id ";

                // product update
                sc += " UPDATE product SET name = @name ";
                sc += ", name_cn = @name_cn ";
                sc += ", cat = @cat ";
                sc += ", s_cat = @s_cat ";
                sc += ", ss_cat = @ss_cat ";
                sc += ", brand = @brand ";
                sc += " WHERE code = @code";

                // price update
                sc += " UPDATE code_branch SET code = @code ";
                sc += ",branch_id = 1";
                sc += ", price1 = @price";
                sc += " WHERE code = @code";

                // update catalog
                sc += " IF NOT EXISTS(SELECT cat FROM catalog WHERE cat = @cat) ";
                sc += "INSERT INTO catalog (cat) VALUES(";
                sc += "@cat";
                sc += ")";

                // update catalog
                sc += " IF NOT EXISTS(SELECT cat,s_cat FROM catalog WHERE cat='brands' and s_cat = @brand) ";
                sc += "INSERT INTO catalog (cat,s_cat) VALUES(";
                sc += "'brands'";
                sc += ",@brand";
                sc += ")";

                sc += " END ";
            }

            // Barcodes are only ever added. The code-and-barcode pair is the duplicate check, so a
            // barcode repeated on the same code is inserted once, with the item_qty of its first
            // line.
            if (sBarcode != "")
            {
                sc += " IF NOT EXISTS (SELECT id FROM barcode WHERE item_code = @code AND barcode = @barcode) ";
                sc += " INSERT INTO barcode (item_code, item_qty, barcode) ";
                sc += " VALUES (@code, @item_qty, @barcode) ";
            }

            if (sc != "")
            {
                try
                {
                    SqlCommand myCommand = new SqlCommand(sc);
                    myCommand.Parameters.AddWithValue("@code", code);
                    myCommand.Parameters.AddWithValue("@id", id);
                    myCommand.Parameters.AddWithValue("@name", name);
                    myCommand.Parameters.AddWithValue("@name_cn", name_cn);
                    myCommand.Parameters.AddWithValue("@cat", cat);
                    myCommand.Parameters.AddWithValue("@s_cat", s_cat);
                    myCommand.Parameters.AddWithValue("@ss_cat", ss_cat);
                    myCommand.Parameters.AddWithValue("@brand", brand);
                    // The branch layout stores cb_price1 rather than price1; both travel as text
                    // and are converted by SQL Server wherever a column needs a number.
                    myCommand.Parameters.AddWithValue("@price", m_bBranchPrice ? sPrice1 : price1);
                    myCommand.Parameters.AddWithValue("@barcode", sBarcode);
                    myCommand.Parameters.AddWithValue("@item_qty", sItemQty);
                    myCommand.Connection = myConnection;
                    myCommand.Connection.Open();
                    myCommand.ExecuteNonQuery();
                    myCommand.Connection.Close();
                }
                catch (Exception e)
                {
                    myConnection.Close();
                    ShowMsg("SQL Error: " + e.ToString() + "\r\nsc=" + sc);
                    return false;
                }

                // The log shows price1 from the CSV even when cb_price1 was the value stored.
                ShowMsg("Item Updated: " + code + ", " + id + ", " + name + ", " + name_cn + ", " + price1 + ", " + sBarcode + ", " + sItemQty
                    + ", cb_branch=" + sBranch + ", price1=" + sPrice1 + ", price2=" + sPrice2 + ", special=" + sSpecial
                    + ", special_price=" + sSpecialPrice + ", end_date=" + sSpecialEndDate);
            }
            return true;
        }

        /// <summary>
        /// Exports every unflagged work_time row, joined with its card's name, through the same
        /// CSV, zip and FTP path as invoices. Rows are flagged as uploaded only after the upload
        /// succeeded. A failure at any earlier step leaves them unflagged, so the next pass sends
        /// them again in a new file.
        /// </summary>
        bool DoUploadworkhour()
        {
            int row_count = 0;

            DataSet dssub = new DataSet();

            #region ssc
            // CONVERT style 20 gives the yyyy-mm-dd hh:mi:ss text form, so record_time reaches the
            // CSV in one fixed layout whatever the client culture. The inner join leaves out rows
            // whose card_id has no card.
            string ssc = " Select w.id, w.card_id, CONVERT(varchar(99), w.record_time, 20) AS record_time ,w.is_checkin,w.hours,c.name from work_time w ";
            ssc +=  " join card c on c.id = w.card_id ";
            ssc += " where 1=1 AND is_uploaded = 0 ";

            #endregion
            #region reader
            try
            {
                SqlDataAdapter adapt = new SqlDataAdapter(ssc, myConnection);
                row_count = adapt.Fill(dssub, "workhour");
                // No rows counts as success, so StartSync goes on to the item steps.
                if (row_count <= 0)
                {
                    ShowMsg("no workhour record found to upload.");
                    return true;
                }
            }
            catch (Exception e)
            {

                ShowMsg("SQL Error: " + e.ToString() + "\r\nsc=" + ssc);
                return false;
            }
            #endregion

            #region prepare csv file
            string sPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\";

            // ToOADate gives the current moment as a fractional day count; its text makes each
            // run's file name differ, and its decimal separator follows the current culture.
            string sDate = DateTime.Now.ToOADate().ToString();
            //csv file,
            string csv_file_name = "workhour_" + Program.m_sBranchID + "_" + sDate + ".csv";
            string zip_file_name = csv_file_name.Replace(".csv", ".zip");
            #endregion

            #region make csv file
            if (!WriteCsvFile(dssub.Tables["workhour"], sPath + csv_file_name))
            {
                return false;
            }
            #endregion


            #region zip file and upload
            // compress it
            if (!ZipOneFile(sPath + csv_file_name, sPath + zip_file_name, 9, 51200))
                return false;

            // upload it to ftp server
            if (!FtpSendFile(sPath + zip_file_name))
                return false;

            // delete local file
            File.Delete(sPath + zip_file_name);

            #endregion
            #region update database

            // only the records read above: one added since then was not in the file
            ssc = " UPDATE work_time SET is_uploaded = 1 WHERE is_uploaded = 0 AND id <= @last_id ";

            // This update runs only after the zip reached the server. Only the zip is deleted
            // above; the CSV stays on disk.
            try
            {
                SqlCommand myCommand = new SqlCommand(ssc);
                // Compute("MAX(id)") takes the highest id among the exported rows. For example, if
                // rows 7, 8 and 9 were read and row 10 was inserted meanwhile, only 7 to 9 are
                // flagged.
                myCommand.Parameters.AddWithValue("@last_id", dssub.Tables["workhour"].Compute("MAX(id)", ""));
                myCommand.Connection = myConnection;
                myCommand.Connection.Open();
                myCommand.ExecuteNonQuery();
                myCommand.Connection.Close();
            }
            catch (Exception e)
            {
                ShowMsg("SQL Error: " + e.ToString() + "\r\nsc=" + ssc);
                return false;
            }
            #endregion

            #region message box
            // Counts changes of id between consecutive rows, so copies of one row sitting together
            // are counted once.
            int iRecords = 0;
            string sTempID = "";
            for (int i = 0; i < row_count; i++)
            {
                string sID = dssub.Tables["workhour"].Rows[i]["id"].ToString();
                if (sID != sTempID) iRecords++;
                sTempID = sID;
            }
            ShowMsg(iRecords + " records uploaded.");
            #endregion
            return true;
        }
        /// <summary>
        /// Exports every sales line of paid, not-yet-uploaded invoices, with invoice totals and
        /// per-method payment sums, as one CSV. It zips and uploads that CSV, then flags each
        /// exported invoice as uploaded. The flags are set only after a successful upload, so any
        /// earlier failure leaves the invoices to be sent again on the next pass.
        /// </summary>
        bool DoUploadInvoice(string branch_id)
        {
            int row_count = 0;
            string last_invoice_no = "";

            DataSet ds = new DataSet();

            if (ds.Tables["inv"] != null) ds.Tables["inv"].Clear();

            #region ssc
            // commit_price is the line total per unit divided by 1.15; a line total of 23 for
            // quantity 2 gives 10.
            string ssc = " select s.code, s.name , s.cat, s.s_cat, s.ss_cat , s.quantity as qty,  s.supplier,s.supplier_code,s.supplier_price, s.invoice_number, (s.sales_total/s.quantity/1.15) as commit_price ";
            ssc +=  ",  CONVERT(varchar(99), i.commit_date, 20) AS commit_date , i.price, i.tax, i.total, i.payment_type, i.paid ,i.sales as sales_name, s.station_id ";
            // Each subquery sums amount_applied for one payment_method value on the line's invoice
            // and is named by its alias. It is NULL when the invoice has no payment of that
            // method, and DBNull reaches WriteCsvFile as an empty quoted field.
            ssc += ", (SELECT SUM(ti.amount_applied) AS amount FROM tran_invoice ti JOIN tran_detail d ON d.id = ti.tran_id WHERE ti.invoice_number = s.invoice_number AND d.payment_method = 1 GROUP BY ti.invoice_number, d.payment_method) AS cash ";
            ssc += ", (SELECT SUM(ti.amount_applied) AS amount FROM tran_invoice ti JOIN tran_detail d ON d.id = ti.tran_id WHERE ti.invoice_number = s.invoice_number AND d.payment_method = 2 GROUP BY ti.invoice_number, d.payment_method) AS cheque ";
            ssc += ", (SELECT SUM(ti.amount_applied) AS amount FROM tran_invoice ti JOIN tran_detail d ON d.id = ti.tran_id WHERE ti.invoice_number = s.invoice_number AND d.payment_method = 3 GROUP BY ti.invoice_number, d.payment_method) AS credit  ";
            ssc += ", (SELECT SUM(ti.amount_applied) AS amount FROM tran_invoice ti JOIN tran_detail d ON d.id = ti.tran_id WHERE ti.invoice_number = s.invoice_number AND d.payment_method = 6 GROUP BY ti.invoice_number, d.payment_method) AS eftpos ";
            ssc += ", (SELECT SUM(ti.amount_applied) AS amount FROM tran_invoice ti JOIN tran_detail d ON d.id = ti.tran_id WHERE ti.invoice_number = s.invoice_number AND d.payment_method = 11 GROUP BY ti.invoice_number, d.payment_method) AS cashout ";
            ssc += ", (SELECT SUM(ti.amount_applied) AS amount FROM tran_invoice ti JOIN tran_detail d ON d.id = ti.tran_id WHERE ti.invoice_number = s.invoice_number AND d.payment_method = 12 GROUP BY ti.invoice_number, d.payment_method) AS charge ";
            ssc +=  " from sales s ";
            // Because the WHERE tests invoice columns, sales lines with no matching invoice are
            // dropped despite the outer join.
            ssc +=  " left outer join invoice i on i.invoice_number = s.invoice_number ";
            ssc += " WHERE 1 = 1  AND i.uploaded = 0 ";
            ssc += " and i.paid = 1 ";
            // Ordering by invoice and then by line keeps each invoice's lines together, which the
            // count at the end relies on.
            ssc += " ORDER BY i.id, s.id ";

            #endregion

            #region reader
            try
            {
                SqlDataAdapter adapt = new SqlDataAdapter(ssc, myConnection);
                row_count = adapt.Fill(ds, "inv");
                if (row_count <= 0)
                {
                    ShowMsg("no invoice found to upload.");
                    return true;
                }
            }
            catch (Exception e)
            {
                ShowMsg("SQL Error: " + e.ToString() + "\r\nsc=" + ssc);
                return false;
            }
            #endregion

            // The last row's invoice number is only the parameter's starting value; the loop below
            // sets it anew for every row before each execution.
            DataRow dr = ds.Tables["inv"].Rows[row_count - 1];
            last_invoice_no = dr["invoice_number"].ToString();

            #region prepare csv file
            string sPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\";

            string sDate = DateTime.Now.ToOADate().ToString();
            
            //csv file,
            string csv_file_name = "invoice_" + Program.m_sBranchID + "_" + sDate + ".csv";
            string zip_file_name = csv_file_name.Replace(".csv", ".zip");
            #endregion

            #region make csv file
            if (!WriteCsvFile(ds.Tables["inv"], sPath + csv_file_name))
            {
                return false;
            }
            
            #endregion


            #region zip file and upload
            // compress it
            if (!ZipOneFile(sPath + csv_file_name, sPath + zip_file_name, 9, 51200))
                return false;

            // upload it to ftp server
            if (!FtpSendFile(sPath + zip_file_name))
                return false;

            // delete local file
            File.Delete(sPath + zip_file_name);

            #endregion
            #region update database

            // The uploaded = 0 and paid = 1 conditions let the statement change an invoice once;
            // repeated runs for its other lines match nothing. An invoice whose paid flag was
            // cleared after the SELECT stays unflagged.
            ssc = " UPDATE invoice SET uploaded = 1 WHERE uploaded = 0 and invoice_number = @invoice_number ";
            ssc += " AND paid = 1 ";

            try
            {
                SqlCommand myCommand = new SqlCommand(ssc);
                myCommand.Parameters.AddWithValue("@invoice_number", last_invoice_no);
                myCommand.Connection = myConnection;
                myCommand.Connection.Open();
                // each invoice in the file, and none that was paid after it was read
                foreach (DataRow row in ds.Tables["inv"].Rows)
                {
                    // The command runs once per sales line; an invoice with three lines runs it
                    // three times, and only the first run changes a row.
                    myCommand.Parameters["@invoice_number"].Value = row["invoice_number"].ToString();
                    myCommand.ExecuteNonQuery();
                }
                myCommand.Connection.Close();
            }
            catch (Exception e)
            {
                ShowMsg("SQL Error: " + e.ToString() + "\r\nsc=" + ssc);
                return false;
            }
            #endregion

            #region message box
            // Counts changes of invoice number between consecutive rows; the ORDER BY makes this
            // the number of distinct invoices. For example, A, A, B gives 2.
            int iInvc = 0;
            string sTempInvc = "";
            for (int i = 0; i < row_count; i++)
            {
                string sInvc = ds.Tables["inv"].Rows[i]["invoice_number"].ToString();
                if (sInvc != sTempInvc) iInvc++;
                sTempInvc = sInvc;
            }
            ShowMsg(iInvc + " invoices uploaded.");
            #endregion
            return true;
        }

        string DoUpdateVIP(string branch_id, string last_uid, bool bAuth)
        {
            DataSet ds = null;

            if (ds == null) return "";
            if (ds.Tables["cards"] == null) return "";
            if (ds.Tables["cards"].Rows.Count <= 0) return "";

            string sc = "";
            
            string new_uid = "";

            DataRow dr = ds.Tables["cards"].Rows[0];
            new_uid = dr["uid"].ToString();
            string points = dr["points"].ToString();
            string barcode = dr["barcode"].ToString();
            string name = dr["name"].ToString();
            string email = dr["email"].ToString();
            string phone = dr["phone"].ToString();

            sc = " SET DATEFORMAT dmy ";
            sc += " IF NOT EXISTS(SELECT id FROM card WHERE barcode = @barcode) ";
            sc += " BEGIN ";

            sc += "INSERT INTO card (barcode, name, email, phone, points) VALUES (";
            sc += " @barcode ";
            sc += ", @name ";
            sc += ", @email ";
            sc += ", @phone ";
            sc += ", @points) ";

            sc += " END ";
            sc += " ELSE ";
            sc += " BEGIN ";

            sc += " UPDATE card SET points = @points ";
            sc += " WHERE barcode = @barcode ";

            sc += " END ";

            try
            {
                SqlCommand myCommand = new SqlCommand(sc);
                myCommand.Parameters.AddWithValue("@barcode", barcode);
                myCommand.Parameters.AddWithValue("@name", name);
                myCommand.Parameters.AddWithValue("@email", email);
                myCommand.Parameters.AddWithValue("@phone", phone);
                myCommand.Parameters.AddWithValue("@points", points);
                myCommand.Connection = myConnection;
                myCommand.Connection.Open();
                myCommand.ExecuteNonQuery();
                myCommand.Connection.Close();
            }
            catch (Exception e)
            {
                ShowMsg("SQL Error: " + e.ToString() + "\r\nsc=" + sc);
                return "";
            }

            ShowMsg("VIP# " + barcode + ", Points : " + points);
            return new_uid;
        }


        /// <summary>
        /// Connects to the configured FTP server, moves into the branch database's directory and
        /// uploads the local file under its bare name, then waits until the transfer reports
        /// complete. Each failing stage logs, disconnects and returns false.
        /// </summary>
        bool FtpSendFile(string sFileName)
        {
            // put it to ftp server
            string sUrl = Program.m_sFtpURL.ToLower();
            // Only the URL is lowercased; the user, password and remote path keep their case.
            if (sUrl == "")
            {
                ShowMsg("Invalid FTP URL");
                return false;
            }

            sUrl = sUrl.Replace("ftp://", "");
            int offset = sUrl.IndexOf(":");
            int iPort = 21;
            if (offset > 0)
            {
                iPort = Int32.Parse(sUrl.Substring(offset + 1));
                sUrl = sUrl.Substring(0, offset);
            }


            string ftp_user = Program.m_sFtpUser;
            string ftp_password = Program.m_sFtpPassword;

            string remote_dir = Program.m_sFtpRemotePath;
            // Any "/<MainDBName>" segment is removed and exactly one is appended. With MainDBName
            // "shop", both "/data" and "/data/shop" become "/data/shop".
            remote_dir = remote_dir.Replace("/" + Program.m_sMainDBName, "");
            remote_dir = remote_dir + "/" + Program.m_sMainDBName;


            string file1 = sFileName;

            ShowMsg("upload file " + file1 + " to server:" + sUrl + ":" + iPort.ToString() + remote_dir + "..", false);

            OpenFTP ft = new OpenFTP();
            try
            {
                ft.Connect(sUrl, iPort, ftp_user, ftp_password);
            }
            catch (Exception e1)
            {
                ShowMsg("\r\nConnect to " + sUrl + ":" + iPort.ToString() + " falied:" + e1.ToString());
                ft.Disconnect();
                return false;
            }
            try
            {
                ft.ChangeDirectory(remote_dir);
            }
            catch (Exception e3)
            {
                ShowMsg("change directory failed, e=" + e3.ToString());
                ft.Disconnect();
                return false;
            }

            try
            {
                ft.Files.Upload(Path.GetFileName(file1), file1);
            }
            catch (Exception e2)
            {
                ShowMsg("\r\nUpload file " + file1 + " falied:" + e2.ToString());
                ft.Disconnect();
                return false;
            }

            // Polls UploadComplete until it turns true. The counter only paces the progress
            // output: it cycles down from 10000 and adds a dot to the current log line on every
            // fifth pass.
            int loop = 10000;
            while (!ft.Files.UploadComplete)
            {
                loop--;
                if (loop <= 0) loop = 10000;
                if (loop % 5 == 0) ShowMsg(".", false);
            }

            ft.Disconnect();
            ShowMsg("done");
            return true;
        }

        /// <summary>
        /// Uses the same connection and directory steps as FtpSendFile. It then checks the remote
        /// listing for an exact, case-sensitive name match before downloading to the given path. A
        /// missing file logs and returns false, which stops the item or extra update.
        /// </summary>
        bool FtpGetFile(string sFileName)
        {
            // get it from ftp server
            string sUrl = Program.m_sFtpURL.ToLower();
            if (sUrl == "")
            {
                ShowMsg("Invalid FTP URL");
                return false;
            }

            sUrl = sUrl.Replace("ftp://", "");
            int offset = sUrl.IndexOf(":");
            int iPort = 21;
            if (offset > 0)
            {
                iPort = Int32.Parse(sUrl.Substring(offset + 1));
                sUrl = sUrl.Substring(0, offset);
            }


            string ftp_user = Program.m_sFtpUser;
            string ftp_password = Program.m_sFtpPassword;

            string remote_dir = Program.m_sFtpRemotePath;
            remote_dir = remote_dir.Replace("/" + Program.m_sMainDBName, "");
            remote_dir = remote_dir + "/" + Program.m_sMainDBName;


            // Only the bare name is looked up remotely; the full argument stays the local
            // destination.
            string file1 = Path.GetFileName(sFileName);

            ShowMsg("checking file " + file1 + " on server:" + sUrl + ":" + iPort.ToString() + remote_dir + "..", false);

            OpenFTP ft = new OpenFTP();
            try
            {
                ft.Connect(sUrl, iPort, ftp_user, ftp_password);
            }
            catch (Exception e1)
            {
                ShowMsg("\r\nConnect to " + sUrl + ":" + iPort.ToString() + " falied:" + e1.ToString());
                ft.Disconnect();
                return false;
            }
            try
            {
                ft.ChangeDirectory(remote_dir);
            }
            catch (Exception e3)
            {
                ShowMsg("change directory failed, e=" + e3.ToString());
                ft.Disconnect();
                return false;
            }

            bool bFileFound = false;
            for (int i = 0; i < ft.Files.Count; i++)
            {
                if (ft.Files[i].FileName == file1)
                {
                    bFileFound = true;
                    break;
                }
            }

            if (!bFileFound)
            {
                ShowMsg("file not found on server:" + file1);
                ft.Disconnect();
                return false;
            }

            try
            {
                ft.Files.Download(file1, sFileName);
            }
            catch (Exception e2)
            {
                ShowMsg("\r\nDownload file " + file1 + " falied:" + e2.ToString());
                ft.Disconnect();
                return false;
            }

            int loop = 10000;
            // Unlike the upload wait, each dot here is logged with its own line break.
            while (!ft.Files.DownloadComplete)
            {
                loop--;
                if (loop <= 0) loop = 10000;
                if (loop % 5 == 0) ShowMsg(".");
            }

            ft.Disconnect();
            ShowMsg("done");
            return true;
        }

        /// <summary>
        /// Uses the same connection and directory steps, then deletes the named file from the
        /// remote directory if the listing holds it. Callers ignore the result, so a failed removal
        /// only leaves the zip to be fetched again.
        /// </summary>
        bool FtpRemoveFile(string sFileName)
        {
            // remove it from ftp server
            string sUrl = Program.m_sFtpURL.ToLower();
            if (sUrl == "")
            {
                ShowMsg("Invalid FTP URL");
                return false;
            }

            sUrl = sUrl.Replace("ftp://", "");
            int offset = sUrl.IndexOf(":");
            int iPort = 21;
            if (offset > 0)
            {
                iPort = Int32.Parse(sUrl.Substring(offset + 1));
                sUrl = sUrl.Substring(0, offset);
            }


            string ftp_user = Program.m_sFtpUser;
            string ftp_password = Program.m_sFtpPassword;

            string remote_dir = Program.m_sFtpRemotePath;
            remote_dir = remote_dir.Replace("/" + Program.m_sMainDBName, "");
            remote_dir = remote_dir + "/" + Program.m_sMainDBName;


            string file1 = Path.GetFileName(sFileName);

            ShowMsg("remove file " + file1 + " on server:" + sUrl + ":" + iPort.ToString() + remote_dir + "..", false);

            OpenFTP ft = new OpenFTP();
            try
            {
                ft.Connect(sUrl, iPort, ftp_user, ftp_password);
            }
            catch (Exception e1)
            {
                ShowMsg("\r\nConnect to " + sUrl + ":" + iPort.ToString() + " falied:" + e1.ToString());
                ft.Disconnect();
                return false;
            }
            try
            {
                ft.ChangeDirectory(remote_dir);
            }
            catch (Exception e3)
            {
                ShowMsg("change directory failed, e=" + e3.ToString());
                ft.Disconnect();
                return false;
            }

            bool bFileFound = false;
            for (int i = 0; i < ft.Files.Count; i++)
            {
                if (ft.Files[i].FileName == file1)
                {
                    bFileFound = true;
                    break;
                }
            }

            if (!bFileFound)
            {
                ShowMsg("remove file failed, file found on server");
                ft.Disconnect();
                return false;
            }

            ft.Files.RemoveFile(file1);

            ft.Disconnect();
            ShowMsg("done");
            return true;
        }


        /// <summary>
        /// Serialises a DataTable as UTF-16 text: a line of column names, then a line of column
        /// type names without the System. prefix (Int32, String, Decimal). After those comes one
        /// line per row, with every value quoted. Line breaks inside values become the four
        /// characters \r\n, so each record stays on one physical line.
        /// </summary>
        bool WriteCsvFile(System.Data.DataTable dt, string strPath)
        {
            StringBuilder sbContent = new StringBuilder();
            int i = 0;
            int columnscount = 0;

            #region column name
            if (dt != null)
            {
                System.Data.DataColumnCollection colName = dt.Columns;
                columnscount = colName.Count;
                //csv文件第一行为字段名 
                for (i = 0; i < columnscount; i++)
                {
                    if (i > 0)
                        sbContent.Append(",");
                    sbContent.Append("" + colName[i].ColumnName + "");
                }
                sbContent.Append("\r\n");

                #region column splitor
                for (i = 0; i < columnscount; i++)
                {
                    if (i > 0)
                        sbContent.Append(",");
                    sbContent.Append(colName[i].DataType.ToString().Replace("System.", ""));
                }
                sbContent.Append("\r\n");
                #endregion
            }
            #endregion

            #region content
            DataRow dr = null;
            //csv文件第二行及以后的行是字段的值
            for (int j = 0; j < dt.Rows.Count; j++)
            {
                dr = dt.Rows[j];
                for (int k = 0; k < columnscount; k++)
                {
                    if (k > 0) sbContent.Append(",");
                    // compress comments
                    string s1 = dr[k].ToString().Replace("\r\n", "@@cyvano_return");
                    s1 = s1.Replace("\r", "@@cyvano_return");
                    s1 = s1.Replace("\n", "@@cyvano_return");
                    s1 = s1.Replace("@@cyvano_return", "\\r\\n");
                    // Values are wrapped in double quotes after Program.EncodeDoubleQuote
                    // processes them; DBNull values reach here as empty strings.
                    sbContent.Append("\"" + Program.EncodeDoubleQuote(s1) + "\"");
                }
                sbContent.Append("\r\n");
            }
            #endregion

            #region write into file
            if (File.Exists(strPath)) File.Delete(strPath);

            // Encoding.Unicode writes UTF-16 little-endian with a byte-order mark. The whole text
            // is built in memory first, so memory grows with the table.
            StreamWriter sw = new StreamWriter(strPath, false, System.Text.Encoding.Unicode);
            sw.Write(sbContent.ToString());
            sw.Close();

            #endregion

            return true;

        }

        /// <summary>
        /// Packs one file into a new zip as a single entry named by its bare file name, copying in
        /// BlockSize chunks; both callers pass level 9 and 51200-byte blocks. Errors go to a
        /// message box instead of the sync log. A missing source returns false before the zip is
        /// created.
        /// </summary>
        bool ZipOneFile(string FileToZip, string ZipedFile, int CompressionLevel, int BlockSize)
        {
            //如果文件没有找到，则报错
            if (!File.Exists(FileToZip))
            {
                MessageBox.Show("The specified file " + FileToZip + " could not be found. Zipping aborderd");
                return false;
            }

            FileStream StreamToZip = new FileStream(FileToZip, FileMode.Open, FileAccess.Read);
            FileStream ZipFile = File.Create(ZipedFile);
            ZipOutputStream ZipStream = new ZipOutputStream(ZipFile);
            string fileName = Path.GetFileName(FileToZip);
            ZipEntry ZipEntry = new ZipEntry(fileName);
            ZipStream.PutNextEntry(ZipEntry);
            ZipStream.SetLevel(CompressionLevel);
            byte[] buffer = new byte[BlockSize];
            // The first block is copied before the loop and counted in sizeRead, and the loop then
            // runs until the bytes copied reach the source length. For example, a 120000-byte file
            // with 51200-byte blocks is read as 51200, 51200 and 17600.
            int sizeRead = StreamToZip.Read(buffer, 0, buffer.Length);
            ZipStream.Write(buffer, 0, sizeRead);
            try
            {
                while (sizeRead < StreamToZip.Length)
                {
                    int sizeRead2 = StreamToZip.Read(buffer, 0, buffer.Length);
                    ZipStream.Write(buffer, 0, sizeRead2);
                    sizeRead += sizeRead2;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error zipping file:" + FileToZip + ", " + ex.ToString());
                return false;
            }

            // Finish completes the archive before the streams are closed.
            ZipStream.Finish();
            ZipStream.Close();
            StreamToZip.Close();

            return true;
        }


        /// <summary>
        /// Extracts only the first entry of the zip into the directory DstFile, under the entry's
        /// own name, replacing any file already there. The CSV name a caller looks for therefore
        /// depends on how the entry was named when the zip was built.
        /// </summary>
        bool UnZipOneFile(string SrcFile, string DstFile)
        {
            //SrcFile是要解压文件的完整路径，DstFile是解压文件要放的目录
            //也是就Srcfile文件解压之后为Dstfile
            //如果没有找到文件则报错
            if (!File.Exists(SrcFile))
            {
                MessageBox.Show("The specified file " + SrcFile + " could not be found. unzipping aborderd");
                return false;
            }
            FileStream StreamToUnZip = new
                    FileStream(SrcFile, FileMode.Open, FileAccess.Read);
            ZipInputStream UnZipStream = new ZipInputStream(StreamToUnZip);
            ZipEntry UnZipEntry = UnZipStream.GetNextEntry();
            FileStream UnZipFile = new FileStream(DstFile + "\\" +
                                    UnZipEntry.Name, FileMode.Create, FileAccess.Write);
            int sizeRead = 0;
            byte[] buffer = new byte[51200];
            // The loop ends after the read that returns 0, and that last pass writes zero bytes.
            do
            {
                sizeRead = UnZipStream.Read(buffer, 0, buffer.Length);
                UnZipFile.Write(buffer, 0, sizeRead);
            } while (sizeRead > 0);
            UnZipStream.Close();
            UnZipFile.Close();
            StreamToUnZip.Close();

            return true;
        }

        /// <summary>
        /// Returns the field that starts at pos and moves pos to the first character of the next
        /// field. A quoted field runs to its closing quote, with a doubled quote standing for one
        /// quote and commas kept as text; an unquoted field runs to the next comma. At or past the
        /// end it returns "", so absent trailing columns come back empty.
        /// </summary>
        private string CSVNextColumn(char[] cb, ref int pos)
        {
            if (pos >= cb.Length) return "";
            // The buffer is as long as the whole line, which bounds any field's length.
            char[] res = new char[cb.Length];
            int lenres = 0;

            // For example, with "a""b",c the quoted branch collects a, turns the doubled quote
            // into one quote, collects b, and on the closing quote followed by a comma jumps to
            // end with pos 7, returning a"b. The next call reads c unquoted and leaves pos 9, and
            // a third call returns "".
            if (cb[pos] == '"')
                while (true)
                {
                    pos++;
                    if (pos == cb.Length) break;
                    switch (cb[pos])
                    {
                        case '"':
                            pos++;
                            if (pos < cb.Length)
                            {
                                switch (cb[pos])
                                {
                                    // A doubled quote adds one quote; the break after the inner
                                    // switch leaves the outer case, and the loop's pos++ steps
                                    // past the second quote.
                                    case '"':
                                        res[lenres++] = '"';
                                        break;
                                    case ',':
                                        pos++;
                                        goto end;
                                    // Any other character after a closing quote is logged, and the
                                    // field ends with pos on that character, so the next field
                                    // starts from there.
                                    default:
                                        ShowMsg("Error, CSV file corrupt, comma not followed quote. Line=" + new string(cb));
                                        goto end;
                                }
                            }
                            else goto end;
                            break;
                        default:
                            res[lenres++] = cb[pos];
                            break;
                    } //switch
                }
            else
                while (pos != cb.Length)
                {
                    if (cb[pos] == ',') break;
                    res[lenres++] = cb[pos];
                    pos++;
                }
            // Skips the comma the unquoted loop stopped at; the quoted branch usually jumps past
            // this line because it has already moved pos.
            pos++;
        end:
            return new string(res, 0, lenres);
        }


        /// <summary>
        /// Asks INFORMATION_SCHEMA.TABLES for a table of that name in the connected catalogue; any
        /// row means it exists. Fill returns only the rows added by this call, so rows kept in the
        /// shared table from earlier calls do not change the answer. A query error is logged and
        /// counts as absent.
        /// </summary>
        bool SqlTableExists(string table_name)
        {
            string ssql = " SELECT table_name from INFORMATION_SCHEMA.TABLES WHERE table_name = @table_name ";

            try
            {
                SqlDataAdapter da = new SqlDataAdapter(ssql, myConnection);
                da.SelectCommand.Parameters.AddWithValue("@table_name", table_name);
                if (da.Fill(ds, "sqltableexists") > 0)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                ShowMsg("error getting branches, e=" + e.ToString());
                return false;
            }
            return false;
        }

        /// <summary>
        /// Runs the same download, unzip and process sequence as DoUpdateItem for
        /// extra_&lt;branch&gt;. Here a missing CSV after unzip returns false, and the remote zip
        /// is removed only after the CSV was processed without a false.
        /// </summary>
        bool DoUpdateExtra(string branch_id)
        {
            string sPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            string csvFn = "extra_" + Program.m_sBranchID + ".csv";
            string zipFn = "extra_" + Program.m_sBranchID + ".zip";

            if (!FtpGetFile(zipFn)) return false;
            if (!UnZipOneFile(zipFn, sPath + @"\")) return false;
            if (!File.Exists(sPath + @"\" + csvFn))
            {
                ShowMsg(csvFn + " not found after unzip");
                return false;
            }
            if (!ProcessExtraFile(sPath + @"\" + csvFn)) return false;
            FtpRemoveFile(zipFn);

            return true;
        }

        /// <summary>
        /// Replaces the three extra tables wholesale. After checking the header and that a second
        /// line exists, it deletes every row of code_extra, code_extra_option and code_extra_data,
        /// then inserts the CSV's lines one by one. The deletes take effect before any insert, so a
        /// failing line leaves the tables holding only the lines before it.
        /// </summary>
        bool ProcessExtraFile(string fn)
        {
            FileStream fs = new FileStream(fn, FileMode.Open, FileAccess.Read);
            StreamReader sr = new StreamReader(fs, Encoding.Unicode);
            sr.BaseStream.Seek(0, SeekOrigin.Begin);

            // validate first line
            string first_line = "cx_id,cx_name,cx_is_special,cx_seq,cx_is_mandatory,xo_id,xo_name,xo_seq,xd_id,xd_code,xd_price,xd_inactive,xd_is_mandatory";
            string sLine = sr.ReadLine(); // first line
            if (sLine != first_line)
            {
                ShowMsg("Invalid first line format of extra.csv");
                sr.Close();
                return false;
            }
            sLine = sr.ReadLine(); // second line
            if (sLine == null)
            {
                ShowMsg("not enough lines in item.csv");
                sr.Close();
                return false;
            }

            // clear out the table
            string ssql = " DELETE FROM code_extra WHERE 1 = 1 ";
            ssql += " DELETE FROM code_extra_option WHERE 1 = 1 ";
            ssql += " DELETE FROM code_extra_data WHERE 1 = 1 ";

            try
            {
                SqlCommand myCommand = new SqlCommand(ssql);
                myCommand.Connection = myConnection;
                myCommand.Connection.Open();
                myCommand.ExecuteNonQuery();
                myCommand.Connection.Close();
            }
            catch (Exception e)
            {
                ShowMsg("SQL Error: " + e.ToString() + "\r\nsc=" + ssql);
                sr.Close();
                return false;
            }

            // process rest lines
            bool bRet = true;
            sLine = sr.ReadLine();
            while (sLine != null)
            {
                if (!ProcessLineExtra(sLine))
                {
                    bRet = false;
                    break;
                }
                sLine = sr.ReadLine();
            }
            // Logged even when a line failed; the false return carries the failure.
            ShowMsg("extra option updated");

            sr.Close();
            fs.Close();

            return bRet;
        }

        /// <summary>
        /// Ids of the extra and the option on the previous line. Their rows are inserted only when
        /// the id changes, so the CSV must list all lines of one extra together and, within it, all
        /// lines of one option together.
        /// </summary>
        string m_cx_id_old = "";
        string m_xo_id_old = "";

        /// <summary>
        /// Each line names one extra, one option and one data row. The batch inserts the extra and
        /// the option when their ids change and always inserts the data row, all with the CSV's ids
        /// under IDENTITY_INSERT. For example, lines (x1,o1,d1), (x1,o1,d2), (x1,o2,d3) insert x1,
        /// o1 and d1, then d2 alone, then o2 and d3.
        /// </summary>
        bool ProcessLineExtra(string sLine)
        {
            char[] cb = sLine.ToCharArray();
            int pos = 0;

            string cx_id, cx_name, cx_is_special, cx_seq, cx_is_mandatory;
            string xo_id, xo_name, xo_seq;
            string xd_id, xd_code, xd_price, xd_inactive, xd_is_mandatory;

            cx_id = CSVNextColumn(cb, ref pos);
            cx_name = CSVNextColumn(cb, ref pos);
            cx_is_special = CSVNextColumn(cb, ref pos);
            cx_seq = CSVNextColumn(cb, ref pos);
            cx_is_mandatory = CSVNextColumn(cb, ref pos);
            xo_id = CSVNextColumn(cb, ref pos);
            xo_name = CSVNextColumn(cb, ref pos);
            xo_seq = CSVNextColumn(cb, ref pos);
            xd_id = CSVNextColumn(cb, ref pos);
            xd_code = CSVNextColumn(cb, ref pos);
            xd_price = CSVNextColumn(cb, ref pos);
            xd_inactive = CSVNextColumn(cb, ref pos);
            xd_is_mandatory = CSVNextColumn(cb, ref pos);

            // The flags are normalised to "0" or "1" and placed in the SQL text directly, since
            // they can be only one of those two strings; names, ids and prices travel as
            // parameters.
            string vs_cx_is_special = "0";
            if (Program.MyBooleanParse(cx_is_special)) vs_cx_is_special = "1";
            string vs_cx_is_mandatory = "0";
            if (Program.MyBooleanParse(cx_is_mandatory)) vs_cx_is_mandatory = "1";
            string vs_xd_is_mandatory = "0";
            if (Program.MyBooleanParse(xd_is_mandatory)) vs_xd_is_mandatory = "1";
            string vs_xd_inactive = "0";
            if (Program.MyBooleanParse(xd_inactive)) vs_xd_inactive = "1";

            string ssql = "";

            // insert search extra
            if (m_cx_id_old != cx_id)
            {
                // IDENTITY_INSERT is turned off after each insert because SQL Server lets only one
                // table per session have it on.
                ssql += " SET IDENTITY_INSERT code_extra ON ";
                ssql += " INSERT INTO code_extra(id, name, is_special, seq, is_mandatory) VALUES(";
                ssql += " @cx_id, @cx_name ";
                ssql += ", " + vs_cx_is_special + ", @cx_seq, " + vs_cx_is_mandatory + ") ";
                ssql += " SET IDENTITY_INSERT code_extra OFF ";
            }

            // insert search option
            if (m_xo_id_old != xo_id)
            {
                ssql += " SET IDENTITY_INSERT code_extra_option ON ";
                ssql += " INSERT INTO code_extra_option(id, extra_id, name, seq) VALUES(";
                ssql += " @xo_id, @cx_id, @xo_name, @xo_seq) ";
                ssql += " SET IDENTITY_INSERT code_extra_option OFF ";
            }
            ssql += " SET IDENTITY_INSERT code_extra_data ON ";
            ssql += " INSERT INTO code_extra_data(id, code, option_id, price, inactive, is_mandatory) VALUES( ";
            ssql += " @xd_id, @xd_code, @xo_id, @xd_price, " + vs_xd_inactive + ", " + vs_xd_is_mandatory + ") ";
            ssql += " SET IDENTITY_INSERT code_extra_data OFF ";

            try
            {
                SqlCommand myCommand = new SqlCommand(ssql);
                myCommand.Parameters.AddWithValue("@cx_id", cx_id);
                myCommand.Parameters.AddWithValue("@cx_name", cx_name);
                myCommand.Parameters.AddWithValue("@cx_seq", cx_seq);
                myCommand.Parameters.AddWithValue("@xo_id", xo_id);
                myCommand.Parameters.AddWithValue("@xo_name", xo_name);
                myCommand.Parameters.AddWithValue("@xo_seq", xo_seq);
                myCommand.Parameters.AddWithValue("@xd_id", xd_id);
                myCommand.Parameters.AddWithValue("@xd_code", xd_code);
                myCommand.Parameters.AddWithValue("@xd_price", xd_price);
                myCommand.Connection = myConnection;
                myCommand.Connection.Open();
                myCommand.ExecuteNonQuery();
                myCommand.Connection.Close();
            }
            catch (Exception e)
            {
                myConnection.Close();
                ShowMsg("SQL Error: " + e.ToString() + "\r\nsc=" + ssql);
                return false;
            }

            // The previous-row ids advance only after the batch succeeded.
            m_cx_id_old = cx_id;
            m_xo_id_old = xo_id;

            return true;
        }

        /// <summary>
        /// The one-argument form always ends the message with a line break.
        /// </summary>
        void ShowMsg(string msg)
        {
            ShowMsg(msg, true);
        }
        /// <summary>
        /// With bNewLine false the text joins the current line, which lets progress dots follow the
        /// message that started them.
        /// </summary>
        void ShowMsg(string sText, bool bNewLine)
        {
            m_sMsg += sText;
            if (bNewLine) m_sMsg += "\r\n";
        }
    }

}
