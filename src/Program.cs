/*
 * Starts the program and holds its settings as public static fields. Main flags automatic mode
 * from the first argument, loads settings from the current user's registry key, builds a SQL
 * Server connection from them and runs the main window. GetSettings must run before anything uses
 * the connection fields, since it rewrites the data source and security strings from registry
 * values. When the key is absent it creates it, shows the configuration dialog and returns false,
 * so Main exits without opening the window. The rest are helpers: lenient text parsers, quote
 * doublers, error dialogs, a settings-table lookup that inserts defaults, and a byte XOR applied
 * to the stored FTP password.
 */
using System;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Data;
using Microsoft.Win32;
using System.Text;

namespace PRINOREL
{
    static class Program
    {
        /// <summary>
        /// These defaults last only until GetSettings finds the registry key; from then on it
        /// replaces every string field here, and a missing value reads as empty text.
        /// </summary>
        public static string m_sServer = "localhost";
        public static string m_sUser = "cyvano";
        public static string m_sPass = "<DB_PASSWORD>";
        /// <summary>
        /// Starts and ends with a semicolon so it can sit between the catalog clause and the
        /// security clause of a connection string; GetSettings rebuilds it in the same shape from
        /// db_server.
        /// </summary>
        public static string m_sDataSource = ";data source=localhost;";
        /// <summary>
        /// Windows authentication by default; GetSettings swaps in a SQL login clause when db_user
        /// is set.
        /// </summary>
        public static string m_sSecurityString = "Integrated Security=SSPI;";
        public static string m_sCompanyName = "cyvarel";
        public static string m_sBranchID = "1";
        public static string m_sFtpURL = "";
        public static string m_sFtpUser = "";
        public static string m_sFtpPassword = "";
        public static string m_sFtpRemotePath = "";
        public static string m_sMainDBName = "franchise";

        /// <summary>
        /// Both flags come from the sku_item and sync_item registry values through MyBooleanParse.
        /// </summary>
        public static bool m_bSku = false;
        public static bool m_bItem = false;

        static DataSet ds = new DataSet();

        public static string m_sRegKey = @"Software\CYVANO\ezFsyncC";

        /// <summary>
        /// Both Main and GetSiteSettings rebuild this from the catalog, data source and security
        /// fields, so it reflects the settings as they were at the last rebuild.
        /// </summary>
        static SqlConnection myConnection;

        public static bool m_bAuto = false;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Matches when the first argument contains "auto" anywhere, e.g. "/auto" or
            // "-autorun".
            if (args.Length > 0 && args[0].IndexOf("auto") >= 0)
            {
                m_bAuto = true;
            }

            // A false return means the configuration dialog was just shown on a first run, so the
            // program stops here and the user starts it again.
            if (!GetSettings())
            {
                return;
            }

           


            // With catalog "shop", server "srv" and no db_user this becomes "Initial
            // Catalog=shop;data source=srv;Integrated Security=SSPI;".
            myConnection = new SqlConnection("Initial Catalog=" + m_sCompanyName + m_sDataSource + m_sSecurityString);




            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
            
        }

        public static bool GetSettings()
        {

            //make sure it's setup
            RegistryKey oKey = Registry.CurrentUser.OpenSubKey(m_sRegKey, false);
            if (oKey != null)
            {
                // Registry.GetValue returns the supplied empty default when a value name is
                // missing, and Convert.ToString turns null into empty text, so absent entries
                // become "" instead of failing.
                m_sBranchID = Convert.ToString(Registry.GetValue(
                                      @"HKEY_CURRENT_USER\" + m_sRegKey + @"\",
                                      "branch_id", ""));

                m_sFtpURL = Convert.ToString(Registry.GetValue(
                                      @"HKEY_CURRENT_USER\" + m_sRegKey + @"\",
                                      "ftp_url", ""));

                m_sFtpUser = Convert.ToString(Registry.GetValue(
                                      @"HKEY_CURRENT_USER\" + m_sRegKey + @"\",
                                      "ftp_user", ""));

                m_sFtpPassword = Convert.ToString(Registry.GetValue(
                                      @"HKEY_CURRENT_USER\" + m_sRegKey + @"\",
                                      "ftp_password", ""));
                // The password is stored XOR-transformed; EDS reverses that, so it is applied
                // exactly once after reading.
                m_sFtpPassword = EDS(m_sFtpPassword);

                m_sFtpRemotePath = Convert.ToString(Registry.GetValue(
                                      @"HKEY_CURRENT_USER\" + m_sRegKey + @"\",
                                      "ftp_remote_path", ""));


                m_sMainDBName = Convert.ToString(Registry.GetValue(
                                      @"HKEY_CURRENT_USER\" + m_sRegKey + @"\",
                                      "main_db_name", ""));

                m_sServer = Convert.ToString(Registry.GetValue(
                                      @"HKEY_CURRENT_USER\" + m_sRegKey + @"\",
                                      "db_server", ""));
                m_sDataSource = @";data source=" + m_sServer + @";";
                m_sUser = Convert.ToString(Registry.GetValue(
                                      @"HKEY_CURRENT_USER\" + m_sRegKey + @"\",
                                      "db_user", ""));
                m_sPass = Convert.ToString(Registry.GetValue(
                                      @"HKEY_CURRENT_USER\" + m_sRegKey + @"\",
                                      "db_pass", ""));
                m_sCompanyName = Convert.ToString(Registry.GetValue(
                                      @"HKEY_CURRENT_USER\" + m_sRegKey + @"\",
                                      "db_catalog", ""));
                // With db_user "sa" and db_pass "x" this yields "User id=sa;Password=x;Integrated
                // Security=false;"; an empty user falls back to Windows authentication below.
                m_sSecurityString = @"User id=" + m_sUser + @";Password=" + m_sPass + @";Integrated Security=false;";
                if (m_sUser == "")
                {
                    m_sSecurityString = @"Integrated Security=SSPI;";
                }


                m_bSku = Program.MyBooleanParse(Convert.ToString(Registry.GetValue(
                @"HKEY_CURRENT_USER\" + m_sRegKey + @"\",
                "sku_item", "")));

                m_bItem = Program.MyBooleanParse(Convert.ToString(Registry.GetValue(
                                      @"HKEY_CURRENT_USER\" + m_sRegKey + @"\",
                                      "sync_item", "")));

            }
            else
            {
                // Creating the key means the next start takes the branch above and reads values
                // instead of returning here.
                Registry.CurrentUser.CreateSubKey(m_sRegKey);
                FormConfig fc = new FormConfig();
                fc.ShowDialog();
                return false;
            }

            // Empty branch and main database names get defaults that are written back, so later
            // starts read them directly; the branch default here is "2", not the field's initial
            // "1".
            if (m_sBranchID == "")
            {
                m_sBranchID = "2";
                Registry.SetValue(@"HKEY_CURRENT_USER\" + m_sRegKey + @"\",
                               "branch_id", m_sBranchID);
            }

            if (m_sMainDBName == "")
            {
                m_sMainDBName = "franchise";
                Registry.SetValue(@"HKEY_CURRENT_USER\" + m_sRegKey + @"\",
                                "main_db_name", m_sMainDBName);
            }



            return true;
        }


        /// <summary>
        /// Doubles each straight double quote and turns each curly double quote into two straight
        /// ones, e.g. say "hi" becomes say ""hi""; null passes through unchanged.
        /// </summary>
        public static string EncodeDoubleQuote(string s)
        {
            if (s == null)
            {
                return null;
            }
            string v = @"";
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '"')
                {
                    v += '"'; // double quote
                }
                if (s[i] == 8220 || s[i] == 8221) // 8220 (") and 8221(")
                {
                    v += "\"\"";
                    continue;
                }

                v += s[i];
            }
            return v;
        }
        /// <summary>
        /// Doubles every single quote so the text fits inside a single-quoted literal, e.g. O'Neil
        /// becomes O''Neil; null passes through unchanged.
        /// </summary>
        public static string EncodeQuote(string s)
        {
            if (s == null)
            {
                return null;
            }
            string v = @"";
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i]=='\''){
                    v += '\'';
                }
                v += s[i];
            }
            return v;
        }
        public static void ShowParseException(string s)
        {
            MessageBox.Show("Input string is not in correct format:" + s);
        }
        /// <summary>
        /// Blank input returns 0 quietly; unparsable input shows a message and also returns 0.
        /// </summary>
        public static long MyLongParse(string s)
        {
            s = s.Trim();
            if (s == null || s == "")
            {
                return 0;
            }

            long rtn = 0;
            try
            {
                rtn = long.Parse(s);
            }
            catch
            {
                ShowParseException(s);
            }
            return rtn;
        }
        /// <summary>
        /// Goes through MyDoubleParse and casts, which truncates toward zero: "3.9" gives 3 and
        /// "(2.5)" gives -2, and invalid text gives 0 with no message.
        /// </summary>
        public static int MyIntParse(string s)
        {
            s = s.Trim();
            if (s == null || s == "")
            {
                return 0;
            }
            return (int)MyDoubleParse(s);

        }
        public static double MyDoubleParse(string s)
        {

            s = s.Trim();
            if (s == null || s == "")
            {
                return 0;
            }
            // Accounting-style negatives: "(12.5)" becomes "-12.5" and parses to -12.5, but only
            // when the parentheses are the first and last characters.
            if (s.IndexOf("(") == 0 && s.IndexOf(")") == s.Length - 1)
            {
                s = s.Replace("(", "");
                s = s.Replace(")", "");
                s = "-" + s;
            }

            double rtn = 0;
            try
            {
                rtn = double.Parse(s);
            }
            catch
            {
            }
            // Unlike the other parsers, a failed parse here shows no message and simply yields 0.
            return rtn;

        }
        /// <summary>
        /// Fixed spellings are checked first; anything else goes to bool.Parse, which accepts any
        /// casing of true or false, so "tRuE" is true while "Off" or "yes" shows a message and
        /// returns false.
        /// </summary>
        public static bool MyBooleanParse(string s)
        {
            s = s.Trim();
            if (s == null || s == "" || s == "0")
            {
                return false;
            }
            if (s == "1")
            {
                return true;
            }
            if (s == "on")
            {
                return true;
            }
            if (s == "true")
            {
                return true;
            }
            if (s == "True")
            {
                return true;
            }
            if (s == "On")
            {
                return true;
            }
            if (s == "ON")
            {
                return true;
            }
            if (s == "TRUE")
            {
                return true;
            }
            if (s == "off")
            {
                return false;
            }


            bool rtn = false;
            try
            {
                rtn = bool.Parse(s);
            }
            catch
            {
                ShowParseException(s);
            }
            return rtn;
        }

        public static double MyMoneyParse(string s)
        {
            s = s.Trim();
            if (s == null || s == "")
            {
                return 0;
            }

            double rtn = 0;
            try
            {
                // Currency style under the current culture allows symbols, thousands separators
                // and parentheses; under en-US "$1,234.50" gives 1234.5 and "($5)" gives -5.
                rtn = double.Parse(s, System.Globalization.NumberStyles.Currency, null);
            }
            catch
            {
                ShowParseException(s);
            }
            return rtn;

        }

        /// <summary>
        /// Shows the full exception text together with the SQL that failed.
        /// </summary>
        public static void ShowExp(string  sc, Exception e)
        {
            MessageBox.Show("SQL error:" + e.ToString()+"\r\nsc="+sc,
                "Database Query Error");
        }

        /// <summary>
        /// Looks the name up in the settings table; when no row exists it inserts the default and
        /// returns it, so the first call for a name seeds the table.
        /// </summary>
        public static string GetSiteSettings(string sSettingName, string sDefault)
        {

            DataSet myDataSet = new DataSet();

            myConnection = new SqlConnection("Initial Catalog=" + m_sCompanyName + m_sDataSource + m_sSecurityString);
            
            
            string sc = " SELECT value FROM settings WHERE name = @name ";

            SqlDataAdapter myCommand;
            try
            {
                myCommand = new SqlDataAdapter(sc, myConnection);
                myCommand.SelectCommand.Parameters.AddWithValue("@name", sSettingName ?? "");
                // Fill opens and closes the connection itself, so no explicit Open is needed for
                // the lookup.
                myCommand.Fill(myDataSet, "rsp");
            }
            catch (Exception e)
            {
                ShowExp(sc, e);
                // A failed lookup returns empty text rather than sDefault and skips the insert.
                return "";
            }
            if (myDataSet.Tables["rsp"].Rows.Count > 0)
            {
                // If names repeat, only the first returned row counts.
                return myDataSet.Tables["rsp"].Rows[0]["value"].ToString();
            }
            

            sc = " INSERT INTO settings (name, value) VALUES(@name ";
            sc = sc + ", @value) ";

            SqlCommand cmd;
            try
            {

                cmd = new SqlCommand(sc, myConnection);
                cmd.Parameters.AddWithValue("@name", sSettingName ?? "");
                cmd.Parameters.AddWithValue("@value", sDefault ?? "");
                cmd.Connection = myConnection;
                // ExecuteNonQuery needs an open connection, unlike Fill, so it is opened here and
                // closed right after.
                cmd.Connection.Open();
                cmd.ExecuteNonQuery();
                cmd.Connection.Close();
            }
            catch (Exception e)
            {
                // Closes the connection the failed command may have left open, then still returns
                // the default, so the caller carries on as if the value had been stored.
                myConnection.Close();
                ShowExp(sc, e);
                return sDefault;
            }

            return sDefault;
        }
        //decode
        public static string EDS(string p)
        {
            if (p == null || p == "")
            {
                return p;
            }
            string constant = "<XOR_KEY>";
            byte[] bytes = Encoding.GetEncoding("gb2312").GetBytes(p);
            byte[] constBytes = Encoding.GetEncoding("gb2312").
                GetBytes(constant);
            // XORing each byte with every key byte in turn equals one XOR with all key bytes
            // combined, and a second XOR with the same byte cancels, so the byte-level transform
            // is its own inverse.
            for (int i = 0; i < bytes.Length; i++)
            {
                for (int j = 0; j < constBytes.Length; j++)
                {
                    bytes[i] = (byte)(bytes[i] ^ constBytes[j]);
                }
            }
            return Encoding.GetEncoding("gb2312").GetString(bytes);
         }
    }
}
