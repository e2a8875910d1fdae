using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Valvabex.Utilities.FAdmin {
    public class FormInfo : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components = null;

        public FormInfo(string Logon, string Password)
        {
            InitializeComponent();

            textUserName.Text = Logon;
            textPassword.Text = Password;
        }

        private void InitializeComponent()
        {
            this.groupInfo = new System.Windows.Forms.GroupBox();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.labelPassword = new System.Windows.Forms.Label();
            this.labelUserName = new System.Windows.Forms.Label();
            this.textPassword = new System.Windows.Forms.TextBox();
            this.textUserName = new System.Windows.Forms.TextBox();
            this.buttonLogon = new System.Windows.Forms.Button();
            this.groupInfo.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupInfo
            // 
            this.groupInfo.Controls.Add(this.buttonLogon);
            this.groupInfo.Controls.Add(this.textBox1);
            this.groupInfo.Controls.Add(this.labelPassword);
            this.groupInfo.Controls.Add(this.labelUserName);
            this.groupInfo.Controls.Add(this.textPassword);
            this.groupInfo.Controls.Add(this.textUserName);
            this.groupInfo.Location = new System.Drawing.Point(12, 4);
            this.groupInfo.Name = "groupInfo";
            this.groupInfo.Size = new System.Drawing.Size(506, 189);
            this.groupInfo.TabIndex = 0;
            this.groupInfo.TabStop = false;
            // 
            // textBox1
            // 
            this.textBox1.BackColor = System.Drawing.SystemColors.Control;
            this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox1.Location = new System.Drawing.Point(11, 19);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.Size = new System.Drawing.Size(489, 59);
            this.textBox1.TabIndex = 10;
            this.textBox1.Text = "Here are your service access credentials; Please remember to follow up with the ap" +
    "plicable password recycling procedure.";
            // 
            // labelPassword
            // 
            this.labelPassword.AutoSize = true;
            this.labelPassword.Location = new System.Drawing.Point(74, 113);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(56, 13);
            this.labelPassword.TabIndex = 9;
            this.labelPassword.Text = "Password:";
            // 
            // labelUserName
            // 
            this.labelUserName.AutoSize = true;
            this.labelUserName.Location = new System.Drawing.Point(74, 87);
            this.labelUserName.Name = "labelUserName";
            this.labelUserName.Size = new System.Drawing.Size(32, 13);
            this.labelUserName.TabIndex = 8;
            this.labelUserName.Text = "User:";
            // 
            // textPassword
            // 
            this.textPassword.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.textPassword.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textPassword.Location = new System.Drawing.Point(131, 110);
            this.textPassword.Name = "textPassword";
            this.textPassword.ReadOnly = true;
            this.textPassword.Size = new System.Drawing.Size(310, 21);
            this.textPassword.TabIndex = 6;
            // 
            // textUserName
            // 
            this.textUserName.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.textUserName.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textUserName.Location = new System.Drawing.Point(131, 84);
            this.textUserName.Name = "textUserName";
            this.textUserName.ReadOnly = true;
            this.textUserName.Size = new System.Drawing.Size(310, 21);
            this.textUserName.TabIndex = 7;
            // 
            // buttonLogon
            // 
            this.buttonLogon.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonLogon.Location = new System.Drawing.Point(355, 148);
            this.buttonLogon.Name = "buttonLogon";
            this.buttonLogon.Size = new System.Drawing.Size(86, 24);
            this.buttonLogon.TabIndex = 2;
            this.buttonLogon.Text = "Close";
            this.buttonLogon.UseVisualStyleBackColor = true;
            // 
            // FormInfo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(530, 205);
            this.Controls.Add(this.groupInfo);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormInfo";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Access Granted:";
            this.groupInfo.ResumeLayout(false);
            this.groupInfo.PerformLayout();
            this.ResumeLayout(false);

        }

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        private System.Windows.Forms.GroupBox groupInfo;
        private System.Windows.Forms.Label labelPassword;
        private System.Windows.Forms.Label labelUserName;
        private System.Windows.Forms.TextBox textPassword;
        private System.Windows.Forms.TextBox textUserName;
        private System.Windows.Forms.Button buttonLogon;
        private System.Windows.Forms.TextBox textBox1;
    }
}
