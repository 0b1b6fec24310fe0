using System;

using System.Windows.Forms;

namespace DtwsNetDiagnotor
{
    partial class DtwsNetDiagnotorForm
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button DiagnotorButton;
        private System.Windows.Forms.ProgressBar DiagnotorProgress;
        private System.Windows.Forms.ComboBox ServerListComboBox;
        private System.Windows.Forms.Label StatusLabel;
        private System.Windows.Forms.Panel ResultPanel;
        private Label label1;
        private Button ResetWinSockBtn;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DtwsNetDiagnotorForm));
            this.DiagnotorButton = new System.Windows.Forms.Button();
            this.DiagnotorProgress = new System.Windows.Forms.ProgressBar();
            this.ServerListComboBox = new System.Windows.Forms.ComboBox();
            this.StatusLabel = new System.Windows.Forms.Label();
            this.ResultPanel = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.ResetWinSockBtn = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // DiagnotorButton
            // 
            this.DiagnotorButton.Location = new System.Drawing.Point(337, 41);
            this.DiagnotorButton.Name = "DiagnotorButton";
            this.DiagnotorButton.Size = new System.Drawing.Size(75, 23);
            this.DiagnotorButton.TabIndex = 0;
            this.DiagnotorButton.Text = "开始检测";
            this.DiagnotorButton.UseVisualStyleBackColor = true;
            this.DiagnotorButton.Click += new System.EventHandler(this.DiagnotorButton_Click);
            // 
            // DiagnotorProgress
            // 
            this.DiagnotorProgress.Location = new System.Drawing.Point(12, 41);
            this.DiagnotorProgress.Name = "DiagnotorProgress";
            this.DiagnotorProgress.Size = new System.Drawing.Size(319, 23);
            this.DiagnotorProgress.TabIndex = 1;
            this.DiagnotorProgress.Click += new System.EventHandler(this.DiagnotorProgress_Click);
            // 
            // ServerListComboBox
            // 
            this.ServerListComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ServerListComboBox.FormattingEnabled = true;
            this.ServerListComboBox.Location = new System.Drawing.Point(337, 12);
            this.ServerListComboBox.Name = "ServerListComboBox";
            this.ServerListComboBox.Size = new System.Drawing.Size(75, 20);
            this.ServerListComboBox.TabIndex = 3;
            // 
            // StatusLabel
            // 
            this.StatusLabel.AutoSize = true;
            this.StatusLabel.Location = new System.Drawing.Point(12, 78);
            this.StatusLabel.Name = "StatusLabel";
            this.StatusLabel.Size = new System.Drawing.Size(0, 12);
            this.StatusLabel.TabIndex = 4;
            // 
            // ResultPanel
            // 
            this.ResultPanel.AutoScroll = true;
            this.ResultPanel.BackColor = System.Drawing.Color.White;
            this.ResultPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.ResultPanel.Location = new System.Drawing.Point(14, 103);
            this.ResultPanel.Name = "ResultPanel";
            this.ResultPanel.Size = new System.Drawing.Size(389, 185);
            this.ResultPanel.TabIndex = 7;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(278, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(53, 12);
            this.label1.TabIndex = 8;
            this.label1.Text = "服务器：";
            // 
            // ResetWinSockBtn
            // 
            this.ResetWinSockBtn.Font = new System.Drawing.Font("宋体", 9F);
            this.ResetWinSockBtn.Location = new System.Drawing.Point(327, 71);
            this.ResetWinSockBtn.Name = "ResetWinSockBtn";
            this.ResetWinSockBtn.Size = new System.Drawing.Size(85, 23);
            this.ResetWinSockBtn.TabIndex = 9;
            this.ResetWinSockBtn.Text = "恢复网络设置";
            this.ResetWinSockBtn.UseVisualStyleBackColor = true;
            this.ResetWinSockBtn.Click += new System.EventHandler(this.ResetWinSockBtn_Click);
            // 
            // DtwsNetDiagnotorForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(424, 300);
            this.Controls.Add(this.ResetWinSockBtn);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.ResultPanel);
            this.Controls.Add(this.StatusLabel);
            this.Controls.Add(this.ServerListComboBox);
            this.Controls.Add(this.DiagnotorProgress);
            this.Controls.Add(this.DiagnotorButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "DtwsNetDiagnotorForm";
            this.Text = "DtwsNetDiagnotor";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.DtwsNetDiagnotorForm_FormClosed);
            this.Load += new System.EventHandler(this.DtwsNetDiagnotorForm_Load);
            this.Shown += new System.EventHandler(this.DtwsNetDiagnotorForm_OnShown);
            this.Click += new System.EventHandler(this.DtwsNetDiagnotorForm_Click);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

    }
}
