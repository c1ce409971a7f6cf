/*
 * Each test gets a fresh catalog and FTP folder from Shop.Configure, then seeds tables with SQL or
 * puts head-office zips into the folder. It runs a sync through Shop.Sync and checks the log, the
 * uploaded CSV and the rows left behind. The upload tests use the Sync overload that runs SQL
 * while the sync is sending, to show that rows changed after the read wait for the next run. The
 * fetch tests check that a file with the expected header fills the tables and its zip goes from
 * the server. A wrong header leaves both tables and zips as they were.
 */
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace PRINOREL.Tests
{
    public class SyncTests
    {
        /// <summary>
        /// The first line the sync accepts for item.csv. Every file the tests put has a line
        /// "types" after its header.
        /// </summary>
        const string ItemHeader = "id,code,name,name_cn,cat,s_cat,ss_cat,price1,brand,barcode,item_qty,cb_branch_id,inactive,cb_price1,cb_price2,qpos_qty_break,special,special_price,special_price_end_date";
        /// <summary>
        /// The cx_ columns fill code_extra, the xo_ columns code_extra_option and the xd_ columns
        /// code_extra_data, as the extra test's asserts show.
        /// </summary>
        const string ExtraHeader = "cx_id,cx_name,cx_is_special,cx_seq,cx_is_mandatory,xo_id,xo_name,xo_seq,xd_id,xd_code,xd_price,xd_inactive,xd_is_mandatory";

        /// <summary>
        /// First column of the first row, for single-value queries.
        /// </summary>
        static object One(string sql)
        {
            return Shop.Sql(sql).Rows[0][0];
        }

        [Fact]
        public void PaidInvoicesAreUploadedOnce()
        {
            Shop.Configure(false, false);
            // Invoice 1001 is paid and fully settled by tran_invoice; invoice 1000 starts unpaid.
            Shop.Sql("INSERT INTO invoice (invoice_number, commit_date, price, tax, total, payment_type, paid, sales) VALUES (1001, '2026-12-01 10:30:00', 20, 3, 23, 1, 1, 'ann') "
                + "INSERT INTO invoice (invoice_number, paid) VALUES (1000, 0) "
                + "INSERT INTO sales (invoice_number, code, name, quantity, sales_total) VALUES (1001, 5, 'tea \"green\"', 2, 23.00) "
                + "INSERT INTO sales (invoice_number, code, name, quantity, sales_total) VALUES (1000, 6, 'cake', 1, 7.00) "
                + "INSERT INTO tran_detail (id, payment_method) VALUES (1, 1) "
                + "INSERT INTO tran_invoice (tran_id, invoice_number, amount_applied) VALUES (1, 1001, 23)");

            // 1000 is paid once the sync has read the invoices, so it is not in this file
            Assert.Contains("1 invoices uploaded.", Shop.Sync("UPDATE invoice SET paid = 1 WHERE invoice_number = 1000"));

            // The final CRLF leaves an empty last entry. The four entries are the header, a second
            // line, the one invoice row and that empty end.
            string[] lines = Shop.GetZip("invoice_3_").Split(new string[] { "\r\n" }, System.StringSplitOptions.None);
            Assert.StartsWith("code,name,cat,s_cat,ss_cat,qty,", lines[0]);
            Assert.Equal(4, lines.Length);
            // commit_price is 23.00 / 2 / 1.15; cash is what tran_invoice applied
            Assert.StartsWith("\"5\",\"tea \"\"green\"\"\",", lines[2]);
            // 23.00 / 2 / 1.15 gives 10. The commit date is written as yyyy-MM-dd HH:mm:ss.
            Assert.Contains(",\"10\",\"2026-12-01 10:30:00\",", lines[2]);
            // The sales name "ann" comes next, then "0", then the 23 that tran_invoice applied.
            Assert.Contains(",\"ann\",\"0\",\"23\",", lines[2]);
            Assert.Equal(1L, One("SELECT uploaded FROM invoice WHERE invoice_number = 1001"));
            // Invoice 1000 was paid after the read, so it stays unmarked, and the next sync below
            // is the one that sends it.
            Assert.Equal(0L, One("SELECT uploaded FROM invoice WHERE invoice_number = 1000"));
            Assert.Contains("1 invoices uploaded.", Shop.Sync());
        }

        [Fact]
        public void WorkHoursAreUploadedOnce()
        {
            Shop.Configure(false, false);
            Shop.Sql("INSERT INTO card (name) VALUES ('Kim') "
                + "INSERT INTO work_time (card_id, record_time, is_checkin, hours) VALUES (1, '2026-12-01 09:00:00', 1, 7.5)");

            // The checkout row is inserted while the sync is uploading, so it is neither in this
            // file nor marked.
            Assert.Contains("1 records uploaded.", Shop.Sync("INSERT INTO work_time (card_id, record_time, is_checkin, hours) VALUES (1, '2026-12-01 17:00:00', 0, 0)"));

            string csv = Shop.GetZip("workhour_3_");
            Assert.StartsWith("id,card_id,record_time,is_checkin,hours,name\r\n", csv);
            Assert.Contains("\"1\",\"1\",\"2026-12-01 09:00:00\",\"1\",\"7.5\",\"Kim\"", csv);
            // Only row 1 is marked uploaded; row 2 waits, and the second sync reports it as its
            // one record.
            Assert.Equal("1:1 2:0", string.Join(" ", Shop.Sql("SELECT id, is_uploaded FROM work_time ORDER BY id").Rows.Cast<DataRow>().Select(r => r[0] + ":" + r[1])));
            Assert.Contains("1 records uploaded.", Shop.Sync());
        }

        [Fact]
        public void ItemsAreFetchedIntoTheirTables()
        {
            // Items are synced in the plain format, since the SKU flag is off.
            Shop.Configure(true, false);
            // The two A1 lines differ only in barcode and item_qty. B2 is quoted because its name
            // holds a comma, and it has no barcode.
            Shop.PutZip("item_3", ItemHeader, "types",
                "A1,101,Tea,tea cn,Drinks,Hot,,5.00,Leaf,9001,1,3,0,4.60,4.50,0,0,0,",
                "A1,101,Tea,tea cn,Drinks,Hot,,5.00,Leaf,9002,6,3,0,4.60,4.50,0,0,0,",
                "\"B2\",\"102\",\"Cake, big\",,Food,Sweet,,7.00,Bake,,1,3,0,6.90,6.50,0,0,0,");

            string log = Shop.Sync();

            // The count is of data lines, three, though they hold only two codes.
            Assert.Contains("3 items updated", log);
            DataTable items = Shop.Sql("SELECT c.code, c.id, c.name, c.price1, p.price, b.price1 AS branch_price FROM code_relations c JOIN product p ON p.code = c.code JOIN code_branch b ON b.code = c.code ORDER BY c.code");
            Assert.Equal(2, items.Rows.Count);
            // Tea's price1 and branch price1 are cb_price1, 4.60. Product price is 4.60 / 1.15 =
            // 4.0, and doubles are rounded to 6 places so the division's residue doesn't fail the
            // compare.
            Assert.Equal(new object[] { 101L, "A1", "Tea", 4.6, 4.0, 4.6 }, items.Rows[0].ItemArray.Select(v => v is double ? System.Math.Round((double)v, 6) : v));
            Assert.Equal("Cake, big", items.Rows[1]["name"]);
            Assert.Equal("9001:1 9002:6", string.Join(" ", Shop.Sql("SELECT barcode, item_qty FROM barcode WHERE item_code = 101 ORDER BY barcode").Rows.Cast<DataRow>().Select(r => r[0] + ":" + r[1])));
            // B2's empty barcode adds no barcode row, so only A1's two remain.
            Assert.Equal(2L, One("SELECT COUNT(*) FROM barcode"));
            // Each cat gets a row with a null s_cat, and each brand gets a row under cat "brands";
            // Hot and Sweet get none.
            Assert.Equal("Drinks Food brands/Bake brands/Leaf", string.Join(" ", Shop.Sql("SELECT cat, s_cat FROM catalog ORDER BY cat, s_cat").Rows.Cast<DataRow>().Select(r => r[0] + (r[1] is System.DBNull ? "" : "/" + r[1]))));
            // A loaded zip is removed from the server.
            Assert.False(File.Exists(Path.Combine(Shop.FtpDir, "item_3.zip")));
        }

        [Fact]
        public void SkuItemsAreFetchedIntoTheirTables()
        {
            Shop.Configure(true, true);
            Shop.PutZip("item_3", "cat,s_cat,name,sku_id,sku_item_id,others,barcode,price,pinyin", "types",
                "Drinks,Hot,Tea,11,21,small,9001,4.5,cha",
                "Drinks,Cold,Iced tea,11,22,large,9002,5.5,bingcha");

            Assert.Contains("2 items updated", Shop.Sync());

            // Both lines share sku_id 11, so there is one sku row, holding the later line's Cold
            // and Iced tea.
            Assert.Equal(new object[] { 11L, "Drinks", "Cold", "Iced tea" }, Shop.Sql("SELECT id, cat, s_cat, name FROM sku").Rows.Cast<DataRow>().Single().ItemArray);
            DataTable items = Shop.Sql("SELECT id, sku_id, barcode, others, pinyin, price FROM sku_item ORDER BY id");
            Assert.Equal(new object[] { 21L, 11L, "9001", "small", "cha", 4.5 }, items.Rows[0].ItemArray);
            Assert.Equal(new object[] { 22L, 11L, "9002", "large", "bingcha", 5.5 }, items.Rows[1].ItemArray);
            Assert.False(File.Exists(Path.Combine(Shop.FtpDir, "item_3.zip")));
        }

        [Fact]
        public void ExtraOptionsReplaceWhatTheTablesHeld()
        {
            Shop.Configure(true, false);
            // These rows exist to show that the fetch replaces the tables' contents rather than
            // adding to them.
            Shop.Sql("INSERT INTO code_extra (name) VALUES ('old') INSERT INTO code_extra_data (code, option_id) VALUES (1, 1)");
            Shop.PutZip("extra_3", ExtraHeader, "types",
                "1,Size,0,1,1,10,Large,1,100,101,0.5,0,0",
                "1,Size,0,1,1,10,Large,1,101,102,0.7,0,1",
                "1,Size,0,1,1,11,Small,2,102,101,0,1,0");

            string log = Shop.Sync();

            // A missing item zip is logged without stopping the extra file from loading.
            Assert.Contains("file not found on server:item_3.zip", log);
            Assert.Contains("extra option updated", log);
            // Three lines with cx_id 1 leave one code_extra row, and the 'old' row is gone.
            Assert.Equal(new object[] { 1L, "Size", 0L, 1L, 1L }, Shop.Sql("SELECT id, name, is_special, seq, is_mandatory FROM code_extra").Rows.Cast<DataRow>().Single().ItemArray);
            Assert.Equal("10:1:Large 11:1:Small", string.Join(" ", Shop.Sql("SELECT id, extra_id, name FROM code_extra_option ORDER BY id").Rows.Cast<DataRow>().Select(r => r[0] + ":" + r[1] + ":" + r[2])));
            Assert.Equal("100:101:10:0.5:0:0 101:102:10:0.7:0:1 102:101:11:0:1:0", string.Join(" ", Shop.Sql("SELECT id, code, option_id, price, inactive, is_mandatory FROM code_extra_data ORDER BY id").Rows.Cast<DataRow>().Select(r => string.Join(":", r.ItemArray))));
            Assert.False(File.Exists(Path.Combine(Shop.FtpDir, "extra_3.zip")));
        }

        [Fact]
        public void MainWindowInAutoModeSyncsAndCloses()
        {
            Shop.Configure(false, false);
            // In auto mode Form1 syncs and closes itself, so Application.Run returns without any
            // input.
            Program.m_bAuto = true;
            Form1 f = new Form1();
            string log = null;
            // The log is read in FormClosing, while the form's text box still holds it.
            f.FormClosing += (s, e) => log = f.Controls.OfType<TextBox>().Single().Text;
            Application.Run(f);
            Program.m_bAuto = false;
            Assert.Contains("sync started, branch ID:3", log);
            Assert.EndsWith("sync finished\r\n", log);
        }

        [Fact]
        public void WrongHeadersLeaveTheTablesAsTheyWere()
        {
            Shop.Configure(true, false);
            Shop.Sql("INSERT INTO code_relations (code, id, name) VALUES (101, 'A1', 'Tea') INSERT INTO code_extra (name) VALUES ('Size')");
            // This header lacks the columns from cb_branch_id onward, so the file is refused.
            Shop.PutZip("item_3", "id,code,name,name_cn,cat,s_cat,ss_cat,price1,brand,barcode,item_qty", "types", "A1,101,Cake,,Food,,,7,,,1");
            Shop.PutZip("extra_3", "cx_id,cx_name", "types", "1,Colour");

            string log = Shop.Sync();

            Assert.Contains("Invalid first line format of item.csv", log);
            Assert.Contains("Invalid first line format of extra.csv", log);
            Assert.Equal("Tea", One("SELECT name FROM code_relations"));
            Assert.Equal("Size", One("SELECT name FROM code_extra"));
            // Both refused zips stay on the server.
            Assert.Equal(2, Directory.GetFiles(Shop.FtpDir, "*.zip").Length);
        }

        [Fact]
        public void FileNotOnServerIsLogged()
        {
            Shop.Configure(true, false);
            // No zips are put, so both fetches find nothing and code_relations stays empty.
            string log = Shop.Sync();
            Assert.Contains("file not found on server:item_3.zip", log);
            Assert.Contains("file not found on server:extra_3.zip", log);
            Assert.Equal(0L, One("SELECT COUNT(*) FROM code_relations"));
        }

        [Fact]
        public void SqlErrorIsLoggedAndEndsTheSync()
        {
            Shop.Configure(false, false);
            // Dropping work_time makes the work-hours query fail. The log then holds the exception
            // and the query text after "sc=", but no "sync finished", so the sync stops there.
            Shop.Sql("DROP TABLE work_time");
            string log = Shop.Sync();
            Assert.Contains("SQL Error: System.Data.SqlClient.SqlException", log);
            Assert.Contains("sc= Select w.id, w.card_id,", log);
            Assert.DoesNotContain("sync finished", log);
        }
    }
}
