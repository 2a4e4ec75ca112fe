/*
 * A WinForms dialog asks whether logs may be sent and shows the upload size in MB; the caller
 * reads SelectedYes after the form closes. Submit stays disabled until either radio option raises
 * CheckedChanged, and clicking it only closes the form.
 */
namespace Elvilia.Office.Diagnostics.Tool.TestSuites.MemoryDump
{
    using System;
    using System.Windows.Forms;

    public class ConsentForm : Form
    {
        private const string UploadSizeMessageFormat = "Upload size is {0} MB.";
        // ReSharper disable once FieldCanBeMadeReadOnly.Local
        // NOTE: The designer needs this variable to be non-readonly.
        private System.ComponentModel.IContainer components;
        private Label label1;
        private RadioButton yesOption;
        private RadioButton noOption;
        private Button submitButton;
        private Label uploadSizeLabel;

        /// <summary>
        /// Gets a value indicating whether yes was selected.
        /// </summary>
        public bool SelectedYes { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public ConsentForm(int uploadSize)
        {
            InitializeComponent();
            // The designer sets AutoCheck to false on both options; turning it back on lets a
            // click check one option and uncheck the other, which raises the CheckedChanged
            // handlers.
            yesOption.AutoCheck = true;
            noOption.AutoCheck = true;
            // Replaces the designer's placeholder text; e.g. an uploadSize of 25 shows "Upload
            // size is 25 MB."
            uploadSizeLabel.Text = string.Format(UploadSizeMessageFormat, uploadSize);
        }

        private void yesOption_CheckedChanged(object sender, EventArgs e)
        {
            submitButton.Enabled = true;
            SelectedYes = true;
        }

        private void noOption_CheckedChanged(object sender, EventArgs e)
        {
            submitButton.Enabled = true;
            SelectedYes = false;
        }

        private void submitButton_Click(object sender, EventArgs e)
        {
            // No DialogResult is set, so the user's choice is carried only by SelectedYes.
            Close();
        }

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

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConsentForm));
            this.label1 = new System.Windows.Forms.Label();
            this.yesOption = new System.Windows.Forms.RadioButton();
            this.noOption = new System.Windows.Forms.RadioButton();
            this.submitButton = new System.Windows.Forms.Button();
            this.uploadSizeLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 18);
            this.label1.Margin = new System.Windows.Forms.Padding(10);
            this.label1.MaximumSize = new System.Drawing.Size(400, 30);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(399, 26);
            this.label1.TabIndex = 0;
            this.label1.Text = "Something bad happened. Outlook may slow down or crash. Are you willing to send l" +
                "ogs to Elvilia for analysis?";
            // 
            // yesOption
            // 
            this.yesOption.AutoCheck = false;
            this.yesOption.AutoSize = true;
            this.yesOption.Location = new System.Drawing.Point(15, 82);
            this.yesOption.Name = "yesOption";
            this.yesOption.Size = new System.Drawing.Size(115, 17);
            this.yesOption.TabIndex = 1;
            this.yesOption.Text = "Yes, send the logs.";
            this.yesOption.UseVisualStyleBackColor = true;
            this.yesOption.CheckedChanged += new System.EventHandler(this.yesOption_CheckedChanged);
            // 
            // noOption
            // 
            this.noOption.AutoCheck = false;
            this.noOption.AutoSize = true;
            this.noOption.Location = new System.Drawing.Point(15, 105);
            this.noOption.Name = "noOption";
            this.noOption.Size = new System.Drawing.Size(137, 17);
            this.noOption.TabIndex = 2;
            this.noOption.Text = "No, don\'t send the logs.";
            this.noOption.UseVisualStyleBackColor = true;
            this.noOption.CheckedChanged += new System.EventHandler(this.noOption_CheckedChanged);
            // 
            // submitButton
            // 
            this.submitButton.Enabled = false;
            this.submitButton.Location = new System.Drawing.Point(316, 135);
            this.submitButton.Name = "submitButton";
            this.submitButton.Size = new System.Drawing.Size(75, 23);
            this.submitButton.TabIndex = 0;
            this.submitButton.Text = "Submit";
            this.submitButton.UseVisualStyleBackColor = true;
            this.submitButton.Click += new System.EventHandler(this.submitButton_Click);
            // 
            // uploadSizeLabel
            // 
            this.uploadSizeLabel.AutoSize = true;
            this.uploadSizeLabel.Location = new System.Drawing.Point(12, 54);
            this.uploadSizeLabel.Name = "uploadSizeLabel";
            this.uploadSizeLabel.Size = new System.Drawing.Size(131, 13);
            this.uploadSizeLabel.TabIndex = 4;
            this.uploadSizeLabel.Text = "The upload size is {0} MB.";
            // 
            // ConsentForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(407, 170);
            this.Controls.Add(this.uploadSizeLabel);
            this.Controls.Add(this.submitButton);
            this.Controls.Add(this.noOption);
            this.Controls.Add(this.yesOption);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConsentForm";
            this.Text = "Elvilia Diagnostics";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
