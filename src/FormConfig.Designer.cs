namespace PRINOREL
{
    partial class FormConfig
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelBranchID = new System.Windows.Forms.Label();
            this.textBoxBranchID = new System.Windows.Forms.TextBox();
            this.labelFtpURL = new System.Windows.Forms.Label();
            this.textBoxFtpURL = new System.Windows.Forms.TextBox();
            this.labelFtpUser = new System.Windows.Forms.Label();
            this.textBoxFtpUser = new System.Windows.Forms.TextBox();
            this.labelFtpPassword = new System.Windows.Forms.Label();
            this.textBoxFtpPassword = new System.Windows.Forms.TextBox();
            this.labelFtpRemotePath = new System.Windows.Forms.Label();
            this.textBoxFtpRemotePath = new System.Windows.Forms.TextBox();
            this.labelMainDBName = new System.Windows.Forms.Label();
            this.textBoxMainDBName = new System.Windows.Forms.TextBox();
            this.labelDBServer = new System.Windows.Forms.Label();
            this.textBoxDBServer = new System.Windows.Forms.TextBox();
            this.labelDBUser = new System.Windows.Forms.Label();
            this.textBoxDBUser = new System.Windows.Forms.TextBox();
            this.labelDBPass = new System.Windows.Forms.Label();
            this.textBoxDBPass = new System.Windows.Forms.TextBox();
            this.labelDBCatalog = new System.Windows.Forms.Label();
            this.textBoxDBCatalog = new System.Windows.Forms.TextBox();
            this.checkBoxSku = new System.Windows.Forms.CheckBox();
            this.checkBoxItem = new System.Windows.Forms.CheckBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelBranchID
            // 
            this.labelBranchID.AutoSize = true;
            this.labelBranchID.Location = new System.Drawing.Point(12, 15);
            this.labelBranchID.Name = "labelBranchID";
            this.labelBranchID.TabIndex = 0;
            this.labelBranchID.Text = "Branch ID";
            // 
            // textBoxBranchID
            // 
            this.textBoxBranchID.Location = new System.Drawing.Point(120, 12);
            this.textBoxBranchID.Name = "textBoxBranchID";
            this.textBoxBranchID.Size = new System.Drawing.Size(250, 20);
            this.textBoxBranchID.TabIndex = 1;
            // 
            // labelFtpURL
            // 
            this.labelFtpURL.AutoSize = true;
            this.labelFtpURL.Location = new System.Drawing.Point(12, 41);
            this.labelFtpURL.Name = "labelFtpURL";
            this.labelFtpURL.TabIndex = 2;
            this.labelFtpURL.Text = "FTP URL";
            // 
            // textBoxFtpURL
            // 
            this.textBoxFtpURL.Location = new System.Drawing.Point(120, 38);
            this.textBoxFtpURL.Name = "textBoxFtpURL";
            this.textBoxFtpURL.Size = new System.Drawing.Size(250, 20);
            this.textBoxFtpURL.TabIndex = 3;
            // 
            // labelFtpUser
            // 
            this.labelFtpUser.AutoSize = true;
            this.labelFtpUser.Location = new System.Drawing.Point(12, 67);
            this.labelFtpUser.Name = "labelFtpUser";
            this.labelFtpUser.TabIndex = 4;
            this.labelFtpUser.Text = "FTP User";
            // 
            // textBoxFtpUser
            // 
            this.textBoxFtpUser.Location = new System.Drawing.Point(120, 64);
            this.textBoxFtpUser.Name = "textBoxFtpUser";
            this.textBoxFtpUser.Size = new System.Drawing.Size(250, 20);
            this.textBoxFtpUser.TabIndex = 5;
            // 
            // labelFtpPassword
            // 
            this.labelFtpPassword.AutoSize = true;
            this.labelFtpPassword.Location = new System.Drawing.Point(12, 93);
            this.labelFtpPassword.Name = "labelFtpPassword";
            this.labelFtpPassword.TabIndex = 6;
            this.labelFtpPassword.Text = "FTP Password";
            // 
            // textBoxFtpPassword
            // 
            this.textBoxFtpPassword.Location = new System.Drawing.Point(120, 90);
            this.textBoxFtpPassword.Name = "textBoxFtpPassword";
            this.textBoxFtpPassword.PasswordChar = '*';
            this.textBoxFtpPassword.Size = new System.Drawing.Size(250, 20);
            this.textBoxFtpPassword.TabIndex = 7;
            // 
            // labelFtpRemotePath
            // 
            this.labelFtpRemotePath.AutoSize = true;
            this.labelFtpRemotePath.Location = new System.Drawing.Point(12, 119);
            this.labelFtpRemotePath.Name = "labelFtpRemotePath";
            this.labelFtpRemotePath.TabIndex = 8;
            this.labelFtpRemotePath.Text = "FTP Remote Path";
            // 
            // textBoxFtpRemotePath
            // 
            this.textBoxFtpRemotePath.Location = new System.Drawing.Point(120, 116);
            this.textBoxFtpRemotePath.Name = "textBoxFtpRemotePath";
            this.textBoxFtpRemotePath.Size = new System.Drawing.Size(250, 20);
            this.textBoxFtpRemotePath.TabIndex = 9;
            // 
            // labelMainDBName
            // 
            this.labelMainDBName.AutoSize = true;
            this.labelMainDBName.Location = new System.Drawing.Point(12, 145);
            this.labelMainDBName.Name = "labelMainDBName";
            this.labelMainDBName.TabIndex = 10;
            this.labelMainDBName.Text = "Main DB Name";
            // 
            // textBoxMainDBName
            // 
            this.textBoxMainDBName.Location = new System.Drawing.Point(120, 142);
            this.textBoxMainDBName.Name = "textBoxMainDBName";
            this.textBoxMainDBName.Size = new System.Drawing.Size(250, 20);
            this.textBoxMainDBName.TabIndex = 11;
            // 
            // labelDBServer
            // 
            this.labelDBServer.AutoSize = true;
            this.labelDBServer.Location = new System.Drawing.Point(12, 171);
            this.labelDBServer.Name = "labelDBServer";
            this.labelDBServer.TabIndex = 12;
            this.labelDBServer.Text = "DB Server";
            // 
            // textBoxDBServer
            // 
            this.textBoxDBServer.Location = new System.Drawing.Point(120, 168);
            this.textBoxDBServer.Name = "textBoxDBServer";
            this.textBoxDBServer.Size = new System.Drawing.Size(250, 20);
            this.textBoxDBServer.TabIndex = 13;
            // 
            // labelDBUser
            // 
            this.labelDBUser.AutoSize = true;
            this.labelDBUser.Location = new System.Drawing.Point(12, 197);
            this.labelDBUser.Name = "labelDBUser";
            this.labelDBUser.TabIndex = 14;
            this.labelDBUser.Text = "DB User";
            // 
            // textBoxDBUser
            // 
            this.textBoxDBUser.Location = new System.Drawing.Point(120, 194);
            this.textBoxDBUser.Name = "textBoxDBUser";
            this.textBoxDBUser.Size = new System.Drawing.Size(250, 20);
            this.textBoxDBUser.TabIndex = 15;
            // 
            // labelDBPass
            // 
            this.labelDBPass.AutoSize = true;
            this.labelDBPass.Location = new System.Drawing.Point(12, 223);
            this.labelDBPass.Name = "labelDBPass";
            this.labelDBPass.TabIndex = 16;
            this.labelDBPass.Text = "DB Password";
            // 
            // textBoxDBPass
            // 
            this.textBoxDBPass.Location = new System.Drawing.Point(120, 220);
            this.textBoxDBPass.Name = "textBoxDBPass";
            this.textBoxDBPass.PasswordChar = '*';
            this.textBoxDBPass.Size = new System.Drawing.Size(250, 20);
            this.textBoxDBPass.TabIndex = 17;
            // 
            // labelDBCatalog
            // 
            this.labelDBCatalog.AutoSize = true;
            this.labelDBCatalog.Location = new System.Drawing.Point(12, 249);
            this.labelDBCatalog.Name = "labelDBCatalog";
            this.labelDBCatalog.TabIndex = 18;
            this.labelDBCatalog.Text = "DB Catalog";
            // 
            // textBoxDBCatalog
            // 
            this.textBoxDBCatalog.Location = new System.Drawing.Point(120, 246);
            this.textBoxDBCatalog.Name = "textBoxDBCatalog";
            this.textBoxDBCatalog.Size = new System.Drawing.Size(250, 20);
            this.textBoxDBCatalog.TabIndex = 19;
            // 
            // checkBoxSku
            // 
            this.checkBoxSku.AutoSize = true;
            this.checkBoxSku.Location = new System.Drawing.Point(120, 272);
            this.checkBoxSku.Name = "checkBoxSku";
            this.checkBoxSku.TabIndex = 20;
            this.checkBoxSku.Text = "SKU items";
            // 
            // checkBoxItem
            // 
            this.checkBoxItem.AutoSize = true;
            this.checkBoxItem.Location = new System.Drawing.Point(120, 298);
            this.checkBoxItem.Name = "checkBoxItem";
            this.checkBoxItem.TabIndex = 21;
            this.checkBoxItem.Text = "Sync items";
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(214, 330);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 22;
            this.buttonOK.Text = "OK";
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(295, 330);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 23;
            this.buttonCancel.Text = "Cancel";
            // 
            // FormConfig
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(384, 365);
            this.Controls.Add(this.checkBoxItem);
            this.Controls.Add(this.checkBoxSku);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.textBoxDBCatalog);
            this.Controls.Add(this.labelDBCatalog);
            this.Controls.Add(this.textBoxDBPass);
            this.Controls.Add(this.labelDBPass);
            this.Controls.Add(this.textBoxDBUser);
            this.Controls.Add(this.labelDBUser);
            this.Controls.Add(this.textBoxDBServer);
            this.Controls.Add(this.labelDBServer);
            this.Controls.Add(this.textBoxMainDBName);
            this.Controls.Add(this.labelMainDBName);
            this.Controls.Add(this.textBoxFtpRemotePath);
            this.Controls.Add(this.labelFtpRemotePath);
            this.Controls.Add(this.textBoxFtpPassword);
            this.Controls.Add(this.labelFtpPassword);
            this.Controls.Add(this.textBoxFtpUser);
            this.Controls.Add(this.labelFtpUser);
            this.Controls.Add(this.textBoxFtpURL);
            this.Controls.Add(this.labelFtpURL);
            this.Controls.Add(this.textBoxBranchID);
            this.Controls.Add(this.labelBranchID);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormConfig";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Settings";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label labelBranchID;
        private System.Windows.Forms.TextBox textBoxBranchID;
        private System.Windows.Forms.Label labelFtpURL;
        private System.Windows.Forms.TextBox textBoxFtpURL;
        private System.Windows.Forms.Label labelFtpUser;
        private System.Windows.Forms.TextBox textBoxFtpUser;
        private System.Windows.Forms.Label labelFtpPassword;
        private System.Windows.Forms.TextBox textBoxFtpPassword;
        private System.Windows.Forms.Label labelFtpRemotePath;
        private System.Windows.Forms.TextBox textBoxFtpRemotePath;
        private System.Windows.Forms.Label labelMainDBName;
        private System.Windows.Forms.TextBox textBoxMainDBName;
        private System.Windows.Forms.Label labelDBServer;
        private System.Windows.Forms.TextBox textBoxDBServer;
        private System.Windows.Forms.Label labelDBUser;
        private System.Windows.Forms.TextBox textBoxDBUser;
        private System.Windows.Forms.Label labelDBPass;
        private System.Windows.Forms.TextBox textBoxDBPass;
        private System.Windows.Forms.Label labelDBCatalog;
        private System.Windows.Forms.TextBox textBoxDBCatalog;
        private System.Windows.Forms.CheckBox checkBoxSku;
        private System.Windows.Forms.CheckBox checkBoxItem;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
    }
}
