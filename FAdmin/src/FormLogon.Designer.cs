using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


namespace Valvabex.Utilities.FAdmin
{
    internal class FormLogon : System.Windows.Forms.Form
    {
        const string DefaultTitle = "Logon...";

        #region Initialization

        public FormLogon(string UserName, string DomainName, string Title = DefaultTitle, CharacterCasing PasswordCasing = CharacterCasing.Normal, char PasswordChar = '\x0')
        {
            InitializeComponent();

            textUserName.Text = UserName;
            textDomainName.Text = DomainName;
            this.Text = Title;
            textPassword.CharacterCasing = PasswordCasing;
            if (PasswordChar != '\x0')
                textPassword.PasswordChar = PasswordChar;
        }

        private void InitializeComponent() 
        {
            this.groupCredentials = new System.Windows.Forms.GroupBox();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.buttonLogon = new System.Windows.Forms.Button();
            this.labelPassword = new System.Windows.Forms.Label();
            this.labelDomain = new System.Windows.Forms.Label();
            this.labelUserName = new System.Windows.Forms.Label();
            this.textPassword = new System.Windows.Forms.TextBox();
            this.textDomainName = new System.Windows.Forms.TextBox();
            this.textUserName = new System.Windows.Forms.TextBox();
            this.groupCredentials.SuspendLayout();
            this.SuspendLayout();

            // 
            // groupCredentials
            // 
            this.groupCredentials.Controls.Add(this.textBox1);
            this.groupCredentials.Controls.Add(this.buttonLogon);
            this.groupCredentials.Controls.Add(this.labelPassword);
            this.groupCredentials.Controls.Add(this.labelDomain);
            this.groupCredentials.Controls.Add(this.labelUserName);
            this.groupCredentials.Controls.Add(this.textPassword);
            this.groupCredentials.Controls.Add(this.textDomainName);
            this.groupCredentials.Controls.Add(this.textUserName);
            this.groupCredentials.Location = new System.Drawing.Point(12, 12);
            this.groupCredentials.Name = "groupCredentials";
            this.groupCredentials.Size = new System.Drawing.Size(361, 105);
            this.groupCredentials.TabIndex = 0;
            this.groupCredentials.TabStop = false;
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(178, 111);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(100, 20);
            this.textBox1.TabIndex = 6;
            // 
            // buttonLogon
            // 
            this.buttonLogon.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonLogon.Location = new System.Drawing.Point(258, 68);
            this.buttonLogon.Name = "buttonLogon";
            this.buttonLogon.Size = new System.Drawing.Size(86, 24);
            this.buttonLogon.TabIndex = 1;
            this.buttonLogon.Text = "Done";
            this.buttonLogon.UseVisualStyleBackColor = true;
            this.buttonLogon.Click += new System.EventHandler(this.buttonLogon_Click);
            // 
            // labelPassword
            // 
            this.labelPassword.AutoSize = true;
            this.labelPassword.Location = new System.Drawing.Point(6, 74);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(56, 13);
            this.labelPassword.TabIndex = 5;
            this.labelPassword.Text = "Password:";
            // 
            // labelDomain
            // 
            this.labelDomain.AutoSize = true;
            this.labelDomain.Location = new System.Drawing.Point(6, 48);
            this.labelDomain.Name = "labelDomain";
            this.labelDomain.Size = new System.Drawing.Size(46, 13);
            this.labelDomain.TabIndex = 4;
            this.labelDomain.Text = "Domain:";
            // 
            // labelUserName
            // 
            this.labelUserName.AutoSize = true;
            this.labelUserName.Location = new System.Drawing.Point(6, 22);
            this.labelUserName.Name = "labelUserName";
            this.labelUserName.Size = new System.Drawing.Size(32, 13);
            this.labelUserName.TabIndex = 3;
            this.labelUserName.Text = "User:";
            // 
            // textPassword
            // 
            this.textPassword.Location = new System.Drawing.Point(63, 71);
            this.textPassword.Name = "textPassword";
            this.textPassword.PasswordChar = '#';
            this.textPassword.Size = new System.Drawing.Size(176, 20);
            this.textPassword.TabIndex = 0;
            // 
            // textDomainName
            // 
            this.textDomainName.Location = new System.Drawing.Point(63, 45);
            this.textDomainName.Name = "textDomainName";
            this.textDomainName.Size = new System.Drawing.Size(176, 20);
            this.textDomainName.TabIndex = 2;
            // 
            // textUserName
            // 
            this.textUserName.Location = new System.Drawing.Point(63, 19);
            this.textUserName.Name = "textUserName";
            this.textUserName.ReadOnly = true;
            this.textUserName.Size = new System.Drawing.Size(176, 20);
            this.textUserName.TabIndex = 1;
            // 
            // FormLogon
            // 
            this.AcceptButton = this.buttonLogon;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(385, 129);
            this.Controls.Add(this.groupCredentials);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormLogon";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Logon";
            this.groupCredentials.ResumeLayout(false);
            this.groupCredentials.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        #region Dispose

        protected override void Dispose (bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        public string Password
        {
            get { return textPassword.Text; }
        }

        public string Username
        {
            get { return textUserName.Text; }
        }

        public string Domain
        {
            get { return textDomainName.Text; }
        }

        #region Private Components
        private System.ComponentModel.IContainer components = null;

        #endregion

        #region UX Event Handling

        private void buttonLogon_Click (object sender, EventArgs e)
        {
            this.Close();
        }

        #endregion


        private System.Windows.Forms.GroupBox groupCredentials;
        private System.Windows.Forms.Label labelPassword;
        private System.Windows.Forms.Label labelDomain;
        private System.Windows.Forms.Label labelUserName;
        private System.Windows.Forms.TextBox textPassword;
        private System.Windows.Forms.TextBox textDomainName;
        private System.Windows.Forms.TextBox textUserName;
        private System.Windows.Forms.Button buttonLogon;
        private System.Windows.Forms.TextBox textBox1;
    }
}
