using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using Xunit;

namespace PRINOREL.Tests
{
    // the shop the tests run: its settings, its database on the SQL Server stand-in and its
    // FTP server, as tests/run starts them
    static class Shop
    {
        public const string RegKey = @"Software\CYVANO\ezFsyncC.tests";
        // the FTP folder <ftp_remote_path>/<main_db_name> of these settings
        public static readonly string FtpDir = Path.Combine(Environment.GetEnvironmentVariable("FTP_ROOT"), "branch", "hq");

        // writes settings as the dialog does, in a new catalog, and reads them through
        // GetSettings; the working folder is not the program's own, as a scheduled start may have it
        public static void Configure(bool bItem, bool bSku)
        {
            Program.m_sRegKey = RegKey;
            string key = @"HKEY_CURRENT_USER\" + RegKey + @"\";
            Registry.SetValue(key, "branch_id", "3");
            Registry.SetValue(key, "ftp_url", "ftp://127.0.0.1:2121");
            Registry.SetValue(key, "ftp_user", "shop");
            Registry.SetValue(key, "ftp_password", Program.EDS("ftp-pass"));
            Registry.SetValue(key, "ftp_remote_path", "/branch");
            Registry.SetValue(key, "main_db_name", "hq");
            Registry.SetValue(key, "db_server", "127.0.0.1,1433");
            Registry.SetValue(key, "db_user", "sa");
            Registry.SetValue(key, "db_pass", "x");
            Registry.SetValue(key, "db_catalog", "test_" + Guid.NewGuid().ToString("N"));
            Registry.SetValue(key, "sku_item", bSku ? "1" : "0");
            Registry.SetValue(key, "sync_item", bItem ? "1" : "0");
            Assert.True(Program.GetSettings());
            Environment.CurrentDirectory = Path.GetTempPath();
            if (Directory.Exists(FtpDir))
            {
                Directory.Delete(FtpDir, true);
            }
            Directory.CreateDirectory(FtpDir);
        }

        public static string Sync()
        {
            SyncThread st = new SyncThread();
            st.StartSync();
            return st.m_sMsg;
        }

        // syncs, and runs sql as the shop would while the sync sends what it has read
        public static string Sync(string sql)
        {
            SyncThread st = new SyncThread();
            Task sync = Task.Run(() => st.StartSync());
            SpinWait.SpinUntil(() => st.m_sMsg.Contains("upload file"), 60000);
            Sql(sql);
            sync.Wait();
            return st.m_sMsg;
        }

        // head office's file: <name>.csv in UTF-16, zipped as <name>.zip into the FTP folder
        public static void PutZip(string name, params string[] lines)
        {
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(Path.Combine(FtpDir, name + ".zip"))))
            {
                zip.PutNextEntry(new ZipEntry(name + ".csv"));
                byte[] csv = Encoding.Unicode.GetBytes(string.Join("\r\n", lines) + "\r\n");
                zip.Write(csv, 0, csv.Length);
            }
        }

        // the CSV in the one zip on the FTP server whose name starts so
        public static string GetZip(string prefix)
        {
            string[] files = Directory.GetFiles(FtpDir, prefix + "*.zip");
            Assert.Single(files);
            using (ZipInputStream zip = new ZipInputStream(File.OpenRead(files[0])))
            {
                zip.GetNextEntry();
                return new StreamReader(zip, Encoding.Unicode).ReadToEnd();
            }
        }

        public static DataTable Sql(string sql)
        {
            DataTable dt = new DataTable();
            new SqlDataAdapter(sql, "Initial Catalog=" + Program.m_sCompanyName + Program.m_sDataSource + Program.m_sSecurityString).Fill(dt);
            return dt;
        }
    }
}
