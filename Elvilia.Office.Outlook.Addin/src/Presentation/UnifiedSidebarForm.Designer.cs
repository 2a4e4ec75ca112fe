namespace Elvilia.Office.Outlook.Addin.Presentation
{
    partial class UnifiedSidebarForm
    {
        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.unifiedTabControl = new System.Windows.Forms.TabControl();
            this.eventsFeedPage = new System.Windows.Forms.TabPage();
            this.salesforcePage = new System.Windows.Forms.TabPage();
            this.unifiedTabControl.SuspendLayout();
            this.SuspendLayout();
            // 
            // unifiedTabControl
            // 
            this.unifiedTabControl.Controls.Add(this.eventsFeedPage);
            this.unifiedTabControl.Controls.Add(this.salesforcePage);
            this.unifiedTabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.unifiedTabControl.Location = new System.Drawing.Point(0, 0);
            this.unifiedTabControl.Margin = new System.Windows.Forms.Padding(0);
            this.unifiedTabControl.Name = "unifiedTabControl";
            this.unifiedTabControl.SelectedIndex = 0;
            this.unifiedTabControl.Size = new System.Drawing.Size(334, 600);
            this.unifiedTabControl.TabIndex = 0;
            // 
            // eventsFeedPage
            // 
            this.eventsFeedPage.Location = new System.Drawing.Point(4, 22);
            this.eventsFeedPage.Margin = new System.Windows.Forms.Padding(0);
            this.eventsFeedPage.Name = "eventsFeedPage";
            this.eventsFeedPage.Size = new System.Drawing.Size(326, 574);
            this.eventsFeedPage.TabIndex = 0;
            this.eventsFeedPage.Text = "Events";
            this.eventsFeedPage.UseVisualStyleBackColor = true;
            // 
            // salesforcePage
            // 
            this.salesforcePage.Location = new System.Drawing.Point(4, 22);
            this.salesforcePage.Margin = new System.Windows.Forms.Padding(0);
            this.salesforcePage.Name = "salesforcePage";
            this.salesforcePage.Size = new System.Drawing.Size(326, 574);
            this.salesforcePage.TabIndex = 1;
            this.salesforcePage.Text = "Salesforce";
            this.salesforcePage.UseVisualStyleBackColor = true;
            // 
            // UnifiedSidebarForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(334, 600);
            this.Controls.Add(this.unifiedTabControl);
            this.Name = "UnifiedSidebarForm";
            this.Text = "Elvilia";
            this.Activated += new System.EventHandler(this.UnifiedSidebarForm_Activated);
            this.Deactivate += new System.EventHandler(this.UnifiedSidebarForm_Deactivate);
            this.unifiedTabControl.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
