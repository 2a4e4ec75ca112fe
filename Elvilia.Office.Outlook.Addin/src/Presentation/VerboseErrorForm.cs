/*
 * Shows an error dialog with the constructor's title, message and details. The details sit in a
 * read-only, scrolling box that the Copy button puts on the clipboard, and OK returns
 * DialogResult.OK.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using Elvilia.Presentation;

namespace Elvilia.Office.Outlook.Addin.Presentation
{
    /// <summary>
    /// An error dialog with a short message and the details below it, which the user can copy to
    /// pass on (e.g. to their IT).
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class VerboseErrorForm : Form, IDialogWindow
    {
        private Label MessageLabel;
        private TextBox DetailsTextBox;
        private Button CopyButton;
        private Button OkButton;

        public VerboseErrorForm(string title, string message, string details)
        {
            // Must run first, because the assignments below need the controls it creates.
            InitializeComponent();

            Text = title;
            MessageLabel.Text = message;
            DetailsTextBox.Text = details;
        }

        private void CopyButton_Click(object sender, EventArgs e)
        {
            // Clipboard.SetText throws on null or empty text, so empty details copy nothing.
            if (!string.IsNullOrEmpty(DetailsTextBox.Text))
            {
                Clipboard.SetText(DetailsTextBox.Text);
            }
        }

        private void InitializeComponent()
        {
            MessageLabel = new Label();
            DetailsTextBox = new TextBox();
            CopyButton = new Button();
            OkButton = new Button();
            SuspendLayout();
            // 
            // MessageLabel
            // 
            MessageLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            MessageLabel.Location = new System.Drawing.Point(12, 12);
            MessageLabel.Name = "MessageLabel";
            MessageLabel.Size = new System.Drawing.Size(460, 60);
            MessageLabel.TabIndex = 0;
            // 
            // DetailsTextBox
            // 
            DetailsTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            DetailsTextBox.Location = new System.Drawing.Point(12, 80);
            DetailsTextBox.Multiline = true;
            DetailsTextBox.Name = "DetailsTextBox";
            DetailsTextBox.ReadOnly = true;
            DetailsTextBox.ScrollBars = ScrollBars.Vertical;
            DetailsTextBox.Size = new System.Drawing.Size(460, 200);
            DetailsTextBox.TabIndex = 1;
            // 
            // CopyButton
            // 
            CopyButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            CopyButton.Location = new System.Drawing.Point(12, 292);
            CopyButton.Name = "CopyButton";
            CopyButton.Size = new System.Drawing.Size(120, 25);
            CopyButton.TabIndex = 2;
            CopyButton.Text = "Copy details";
            CopyButton.Click += new EventHandler(CopyButton_Click);
            // 
            // OkButton
            // 
            OkButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            OkButton.DialogResult = DialogResult.OK;
            OkButton.Location = new System.Drawing.Point(397, 292);
            OkButton.Name = "OkButton";
            OkButton.Size = new System.Drawing.Size(75, 25);
            OkButton.TabIndex = 3;
            OkButton.Text = "OK";
            // 
            // VerboseErrorForm
            // 
            AcceptButton = OkButton;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(484, 329);
            Controls.Add(MessageLabel);
            Controls.Add(DetailsTextBox);
            Controls.Add(CopyButton);
            Controls.Add(OkButton);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "VerboseErrorForm";
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterScreen;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
