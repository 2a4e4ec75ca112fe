/*
 * Notification strip for Outlook windows, with an icon, a message label and a dismiss button. The
 * message, background color, click action and visibility flag are static, so every bar instance
 * shows the same content. ShowMessage sets them and shows this instance, and BeforeFormShow
 * applies them to each bar as it is shown. Clicking the icon, the label or the bar runs the shared
 * action. Dismissing clears the flag, hides this bar and asks the add-in module to hide all
 * notifications.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using NLog;
using Elvilia.Office.Outlook.Addin.Properties;

namespace Elvilia.Office.Outlook.Addin.Presentation
{
    [ExcludeFromCodeCoverage]
    public class GeneralNotificationBar : AddinExpress.OL.ADXOlForm
    {
        private static Logger _logger;
        private static Logger Logger
        {
            get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); }
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.PictureBox NotificationIcon;
        private System.Windows.Forms.Label NotificationLabel;
        private System.Windows.Forms.Button DismissButton;

        public GeneralNotificationBar()
        {
            InitializeComponent();
        }

        public override void Show()
        {
            // Without a FormsManager the bar is not attached to Outlook, so it is not shown.
            if (FormsManager == null)
            {
                return;
            }
            NotificationLabel.Text = _message;
            BackColor = _backColor;
            base.Show();
        }

        public void ShowMessage(string message, Priority priority = Priority.Info, Action onClick = null)
        {
            // An empty or whitespace message is ignored, and the previous message, color and
            // action remain.
            if (string.IsNullOrWhiteSpace(message))
            {
                return;
            }

            _message = message;
            // Both Priority values have an entry in the color map, so this lookup does not fail
            // for either of them.
            _backColor = _priorityColorMap[priority];
            // A null action leaves clicks with nothing to run.
            _onClick = onClick;

            _shouldShow = true;

            Show();
        }

        private static readonly Dictionary<Priority, System.Drawing.Color> _priorityColorMap =
            new Dictionary<Priority, System.Drawing.Color>
            {
                {Priority.Info, System.Drawing.Color.FromArgb(198, 231, 148)},
                {Priority.Mandatory, System.Drawing.Color.FromArgb(255, 182, 175)},
            };

        /// <summary>
        /// Static state shared by all bars; it starts hidden, with an empty message and the Info
        /// color.
        /// </summary>
        private static bool _shouldShow = false;
        private static string _message = "";
        private static System.Drawing.Color _backColor =
            _priorityColorMap[Priority.Info];

        private static Action _onClick = null;

        public enum Priority
        {
            Info,
            Mandatory,
        }

        #region Event Handlers

        private void NotificationBar_ADXBeforeFormShow()
        {
            // Each bar's visibility follows the shared flag, so after a dismiss, bars shown later
            // stay hidden until the next ShowMessage.
            Visible = _shouldShow;
            NotificationLabel.Text = _message; 
            BackColor = _backColor;
        }

        private void DismissButton_Click(object sender, EventArgs e)
        {
            try
            {
                // The shared flag is cleared first, so bars in other windows shown later stay
                // hidden as well.
                _shouldShow = false;
                Hide();
                var addinModule = (ElviliaAddinModule) AddinModule;
                addinModule.HideAllNotifications();
            }
            catch (Exception ex)
            {
                Logger.Error("Error in DismissButton_Click", ex);
            }
        }

        private void GeneralNotificationBar_Click(object sender, EventArgs e)
        {
            try
            {
                // A failing action is logged rather than rethrown; the icon and label handlers
                // below behave the same way.
                if (_onClick != null)
                {
                    _onClick();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error executing click action", ex);
            }
        }

        private void NotificationIcon_Click(object sender, EventArgs e)
        {
            try
            {
                if (_onClick != null)
                {
                    _onClick();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error executing click action", ex);
            }
        }


        private void NotificationLabel_Click(object sender, EventArgs e)
        {
            try
            {
                if (_onClick != null)
                {
                    _onClick();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error executing click action", ex);
            }
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            NotificationLabel = new System.Windows.Forms.Label();
            DismissButton = new System.Windows.Forms.Button();
            NotificationIcon = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)NotificationIcon).BeginInit();
            SuspendLayout();
            // 
            // NotificationLabel
            // 
            NotificationLabel.AutoSize = true;
            NotificationLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            NotificationLabel.Location = new System.Drawing.Point(34, 12);
            NotificationLabel.Name = "NotificationLabel";
            NotificationLabel.Size = new System.Drawing.Size(0, 15);
            NotificationLabel.TabIndex = 0;
            NotificationLabel.Click += new EventHandler(NotificationLabel_Click);
            // 
            // DismissButton
            // 
            DismissButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
            DismissButton.FlatAppearance.BorderSize = 0;
            DismissButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            DismissButton.Image = Resources.closex8px;
            DismissButton.Location = new System.Drawing.Point(620, 15);
            DismissButton.Name = "DismissButton";
            DismissButton.Size = new System.Drawing.Size(10, 10);
            DismissButton.TabIndex = 1;
            DismissButton.UseVisualStyleBackColor = true;
            DismissButton.Click += new EventHandler(DismissButton_Click);
            // 
            // NotificationIcon
            // 
            NotificationIcon.Anchor = System.Windows.Forms.AnchorStyles.Left;
            NotificationIcon.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            NotificationIcon.Image = Resources.warning;
            NotificationIcon.InitialImage = null;
            NotificationIcon.Location = new System.Drawing.Point(5, 8);
            NotificationIcon.Name = "NotificationIcon";
            NotificationIcon.Size = new System.Drawing.Size(24, 24);
            NotificationIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            NotificationIcon.TabIndex = 0;
            NotificationIcon.TabStop = false;
            NotificationIcon.Click += new EventHandler(NotificationIcon_Click);
            // 
            // GeneralNotificationBar
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = System.Drawing.SystemColors.Info;
            ClientSize = new System.Drawing.Size(640, 40);
            Controls.Add(DismissButton);
            Controls.Add(NotificationLabel);
            Controls.Add(NotificationIcon);
            Location = new System.Drawing.Point(0, 0);
            Name = "GeneralNotificationBar";
            Text = "NotificationBar";
            ADXBeforeFormShow += new AddinExpress.OL.ADXOlForm.BeforeFormShow_EventHandler(NotificationBar_ADXBeforeFormShow);
            Click += new EventHandler(GeneralNotificationBar_Click);
            ((System.ComponentModel.ISupportInitialize)NotificationIcon).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
