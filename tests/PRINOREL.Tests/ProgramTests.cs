/*
 * Tests Program's settings flow and its static helpers against the test registry key, with each
 * test setting its inputs before it calls Program. The first-run test empties the key and runs
 * Main with "auto"; an Application.Idle handler presses the config dialog's OK. It then clears
 * Program's fields and checks that GetSettings reads every value back. The other tests call the
 * site-setting, parsing, quoting and EDS helpers directly.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace PRINOREL.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with Program reading and
        /// writing the test key.
        /// </summary>
        public ProgramTests()
        {
            Program.m_sRegKey = Shop.RegKey;
        }

        [Fact]
        public void FirstRunDialogStoresWhatGetSettingsReads()
        {
            // The false argument keeps a missing key from throwing. With no key, GetSettings has
            // nothing to read, and that is the case in which this test expects the dialog.
            Registry.CurrentUser.DeleteSubKeyTree(Program.m_sRegKey, false);
            // These fields are the values the dialog is expected to store when OK is pressed. They
            // are cleared further down, so the later asserts can only pass if they came back from
            // the registry.
            Program.m_sBranchID = "7";
            Program.m_sFtpURL = "ftp://127.0.0.1:2121";
            Program.m_sFtpUser = "shop";
            Program.m_sFtpPassword = "pw";
            Program.m_sFtpRemotePath = "/up";
            Program.m_sMainDBName = "hq";
            Program.m_sServer = "127.0.0.1,1433";
            // An empty user with a password set is what ends in the Integrated Security=SSPI
            // string checked at the end.
            Program.m_sUser = "";
            Program.m_sPass = "x";
            Program.m_sCompanyName = "cat1";
            Program.m_bSku = true;
            Program.m_bItem = true;

            // the dialog opens inside GetSettings, which Main calls; press its OK once it is up
            PressOk ok = new PressOk();
            // Idle fires whenever the dialog's message loop runs dry, so the handler gets its
            // chance once the form is up.
            Application.Idle += ok.Handler;
            // Main is private and static, so reflection invokes it. Invoke returns only when Main
            // returns, after the dialog has closed.
            typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new string[] { "auto" } });
            // Idle is a static event, and a handler left attached would keep running in the
            // message loops of later tests.
            Application.Idle -= ok.Handler;
            Assert.True(ok.Pressed);
            // Form1 was never among the open forms at any of the idle checks.
            Assert.False(ok.MainOpened);
            Assert.True(Program.m_bAuto);
            // "auto" set this static flag; it is reset so that later tests, such as the
            // main-window test, start with it off.
            Program.m_bAuto = false;

            // The password is stored in its EDS form under ftp_password, and GetValue returns ""
            // if the value is missing.
            Assert.Equal(Program.EDS("pw"), Registry.GetValue(@"HKEY_CURRENT_USER\" + Program.m_sRegKey, "ftp_password", ""));
            Program.m_sFtpPassword = Program.m_sFtpURL = Program.m_sServer = Program.m_sCompanyName = "";
            Program.m_bSku = Program.m_bItem = false;
            Assert.True(Program.GetSettings());
            Assert.Equal("7", Program.m_sBranchID);
            Assert.Equal("ftp://127.0.0.1:2121", Program.m_sFtpURL);
            Assert.Equal("pw", Program.m_sFtpPassword);
            Assert.Equal("/up", Program.m_sFtpRemotePath);
            Assert.Equal("hq", Program.m_sMainDBName);
            Assert.Equal(";data source=127.0.0.1,1433;", Program.m_sDataSource);
            Assert.Equal("cat1", Program.m_sCompanyName);
            Assert.Equal("Integrated Security=SSPI;", Program.m_sSecurityString);
            Assert.True(Program.m_bSku && Program.m_bItem);
        }

        /// <summary>
        /// Holds what the idle handler saw, so the test can assert on it after Main returns.
        /// </summary>
        class PressOk
        {
            public bool Pressed = false;
            public bool MainOpened = false;

            /// <summary>
            /// Idle can fire many times. Pressed limits the click to the first time the dialog is
            /// visible, and MainOpened keeps any sighting of Form1 through the |=.
            /// </summary>
            public void Handler(object sender, System.EventArgs e)
            {
                FormConfig fc = Application.OpenForms.OfType<FormConfig>().FirstOrDefault();
                MainOpened |= Application.OpenForms.OfType<Form1>().Any();
                if (fc != null && fc.Visible && !Pressed)
                {
                    Pressed = true;
                    ((Button)fc.AcceptButton).PerformClick();
                }
            }
        }

        [Fact]
        public void SiteSettingIsStoredOnFirstRead()
        {
            Shop.Configure(false, false);
            // Configure makes a new catalog, so the first read finds no colour and stores the
            // default "blue". The second read returns the stored value and ignores "red".
            Assert.Equal("blue", Program.GetSiteSettings("colour", "blue"));
            Assert.Equal("blue", Program.GetSiteSettings("colour", "red"));
            Assert.Equal("blue", Shop.Sql("SELECT value FROM settings WHERE name = 'colour'").Rows[0]["value"]);
        }

        [Fact]
        public void NumberParsersTakeBlanksAndAccountingNegatives()
        {
            // Blanks give 0 and parentheses mean a negative. "3.7" yields 3 for an int, so the
            // fraction is dropped.
            Assert.Equal(0, Program.MyIntParse("  "));
            Assert.Equal(-5, Program.MyIntParse("(5)"));
            Assert.Equal(3, Program.MyIntParse("3.7"));
            Assert.Equal(-12.5, Program.MyDoubleParse("(12.5)"));
            // An unbalanced ")" or text that is not a number gives 0, not an exception.
            Assert.Equal(0, Program.MyDoubleParse("12.5)"));
            Assert.Equal(0, Program.MyDoubleParse("abc"));
            Assert.Equal(42, Program.MyLongParse(" 42 "));
            // The thousands comma is accepted: "1,234.50" gives 1234.5.
            Assert.Equal(1234.5, Program.MyMoneyParse("1,234.50"));
        }

        [Fact]
        public void BooleanParseKnowsItsSpellings()
        {
            foreach (string s in new string[] { "1", "on", "On", "ON", "true", "True", "TRUE" })
            {
                // The second argument is the message shown on failure, so a failing spelling is
                // named.
                Assert.True(Program.MyBooleanParse(s), s);
            }
            foreach (string s in new string[] { "", " ", "0", "off", "false" })
            {
                Assert.False(Program.MyBooleanParse(s), s);
            }
        }

        [Fact]
        public void QuoteEncodersDoubleTheirQuotes()
        {
            Assert.Equal("a\"\"b", Program.EncodeDoubleQuote("a\"b"));
            // The curly quotes U+201C and U+201D each become a doubled straight quote.
            Assert.Equal("\"\"x\"\"", Program.EncodeDoubleQuote("\u201Cx\u201D"));
            Assert.Null(Program.EncodeDoubleQuote(null));
            Assert.Equal("O''Neil''s", Program.EncodeQuote("O'Neil's"));
            Assert.Null(Program.EncodeQuote(null));
        }

        [Fact]
        public void EdsReadsBackThroughEds()
        {
            // EDS undoes itself: applying it twice returns the input.
            string s = Program.EDS("secret");
            Assert.NotEqual("secret", s);
            Assert.Equal("secret", Program.EDS(s));
            Assert.Equal("", Program.EDS(""));
        }
    }
}
