/*
 * A settings dialog that fills its fields from the values Program holds when it is built. On OK,
 * it writes each field as a string value under Program's registry key in HKEY_CURRENT_USER. The
 * two check boxes are stored as "1" or "0", and the FTP password is passed through Program.EDS
 * before it is saved. This class assigns no field of Program, so what it saves lands only in the
 * registry.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace PRINOREL
{
    public partial class FormConfig : Form
    {
        public FormConfig()
        {
            InitializeComponent();

            textBoxBranchID.Text = Program.m_sBranchID;
            textBoxFtpURL.Text = Program.m_sFtpURL;
            textBoxFtpUser.Text = Program.m_sFtpUser;
            textBoxFtpPassword.Text = Program.m_sFtpPassword;
            textBoxFtpRemotePath.Text = Program.m_sFtpRemotePath;
            textBoxMainDBName.Text = Program.m_sMainDBName;
            textBoxDBServer.Text = Program.m_sServer;
            textBoxDBUser.Text = Program.m_sUser;
            textBoxDBPass.Text = Program.m_sPass;
            // The catalog box is filled from m_sCompanyName and saved as db_catalog.
            textBoxDBCatalog.Text = Program.m_sCompanyName;
            checkBoxSku.Checked = Program.m_bSku;
            checkBoxItem.Checked = Program.m_bItem;
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // the same names that Program.GetSettings reads on the next start
            SetValue("branch_id", textBoxBranchID.Text);
            SetValue("ftp_url", textBoxFtpURL.Text);
            SetValue("ftp_user", textBoxFtpUser.Text);
            SetValue("ftp_password", Program.EDS(textBoxFtpPassword.Text));
            SetValue("ftp_remote_path", textBoxFtpRemotePath.Text);
            SetValue("main_db_name", textBoxMainDBName.Text);
            SetValue("db_server", textBoxDBServer.Text);
            SetValue("db_user", textBoxDBUser.Text);
            SetValue("db_pass", textBoxDBPass.Text);
            SetValue("db_catalog", textBoxDBCatalog.Text);
            SetValue("sku_item", checkBoxSku.Checked ? "1" : "0");
            SetValue("sync_item", checkBoxItem.Checked ? "1" : "0");
        }

        void SetValue(string sName, string sValue)
        {
            // Registry.SetValue creates the key if it is missing and stores a string value, so the
            // first save on a fresh account works.
            Registry.SetValue(@"HKEY_CURRENT_USER\" + Program.m_sRegKey + @"\", sName, sValue);
        }
    }
}
