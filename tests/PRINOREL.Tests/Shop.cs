using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace PRINOREL.Tests
{
    // the shop the tests run: its settings, its database on the SQL Server stand-in and its
    // FTP server, as tests/run starts them
    static class Shop
    {
        public const string RegKey = @"Software\CYVANO\ezFsyncC.tests";
        public static readonly string FtpRoot = Environment.GetEnvironmentVariable("FTP_ROOT");

        // writes settings as the dialog does, in a new catalog, and reads them through
        // GetSettings; the working folder is the program's own, as the README's start has it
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
            Environment.CurrentDirectory = Path.GetDirectoryName(typeof(Program).Assembly.Location);
        }

        public static DataTable Sql(string sql)
        {
            DataTable dt = new DataTable();
            new SqlDataAdapter(sql, "Initial Catalog=" + Program.m_sCompanyName + Program.m_sDataSource + Program.m_sSecurityString).Fill(dt);
            return dt;
        }
    }
}
