/*
 * Shows a warning bar with an offline message whose visibility follows the network state: the bar
 * is visible while offline and hidden while online. Before the form shows, it takes the current
 * IsOnline value from NetworkStatusManager and subscribes to NetworkStatusChanged. After the form
 * hides, it unsubscribes. A flag prevents a second subscription, and updates that arrive off the
 * control's thread are sent back to it with Invoke.
 */
using AddinExpress.OL;
using NLog;
using Elvilia.Net;

namespace Elvilia.Office.Outlook.Addin.Presentation
{
    /// <summary>
    /// Notification bar shown above details window when user is offline
    /// </summary>
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class OfflineNotificationBar : ADXOlForm
    {
        static Logger _logger;
        /// <summary>
        /// The logger is created on first use and cached in a static field that every instance
        /// shares.
        /// </summary>
        static Logger Logger { get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); } }

        public OfflineNotificationBar()
        {
            InitializeComponent();
            return;
        }

        /// <summary>
        /// True while OnNetworkStatusChanged is attached to the singleton's event, so repeated
        /// shows before a hide do not add the handler twice.
        /// </summary>
        private bool _haveAddedEvent;

        public override void Show()
        {
            // gets set to null when the message inspector is closed
            if (FormsManager is null)
            {
                // With no forms manager there is nothing to show in, so the base Show is skipped.
                return;
            }
            base.Show();
            return;
        }

        private void NotificationBar_ADXBeforeFormShow()
        {
            // The bar is synced to the current state before subscribing, so it is correct even if
            // no change event ever fires.
            UpdatePerNetworkStatus(NetworkStatusManager.Instance.IsOnline);
            WireEvent();
            return;
        }

        private void NotificationBar_ADXAfterFormHide(object sender,
            ADXOlForm.ADXAfterFormHideEventArgs e)
        {
            UnwireEvent();
            return;
        }

        private void WireEvent()
        {
            if (! _haveAddedEvent)
            {
                NetworkStatusManager.Instance.NetworkStatusChanged += OnNetworkStatusChanged;
                _haveAddedEvent = true;
            }
            return;
        }

        private void UnwireEvent()
        {
            NetworkStatusManager.Instance.NetworkStatusChanged -= OnNetworkStatusChanged;
            // Clearing the flag lets the next show subscribe again.
            _haveAddedEvent = false;
            return;
        }

        private void OnNetworkStatusChanged(object sender, NetworkStatusChangedEventArgs args)
        {
            try
            {
                // Any status other than NetworkStatus.Online counts as offline and makes the bar
                // visible.
                UpdatePerNetworkStatus(args.NetworkStatus == NetworkStatus.Online);
            }
            catch (System.Exception exc)
            {
                Logger.Error(exc);
            }
            return;
        }

        private void UpdatePerNetworkStatus(bool isOnline)
        {
            try
            {
                // On the control's own thread, visibility is set directly.
                if (InvokeRequired == false)
                {
                    Visible = ! isOnline;
                    return;
                }

                System.Windows.Forms.MethodInvoker invoker
                    = delegate
                    {
                        // Invoke runs this call on the control's thread, where InvokeRequired is
                        // false, so the second pass takes the direct branch. The caller's thread
                        // waits until it finishes.
                        UpdatePerNetworkStatus(isOnline);
                        return;
                    };
                Invoke(invoker);
            }
            catch (System.Exception exc)
            {
                // Failures from Invoke or from setting Visible are logged as warnings and not
                // rethrown.
                Logger.Warn("Error in UpdatePerNetworkStatus", exc);
            }
            return;
        }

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
            this.NotificationLabel = new System.Windows.Forms.Label();
            this.NotificationIcon = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.NotificationIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // NotificationLabel
            // 
            this.NotificationLabel.AutoSize = true;
            this.NotificationLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F,
                System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point,
                ((byte)(204)));
            this.NotificationLabel.Location = new System.Drawing.Point(34, 12);
            this.NotificationLabel.Name = "NotificationLabel";
            this.NotificationLabel.Size = new System.Drawing.Size(360, 15);
            this.NotificationLabel.TabIndex = 0;
            this.NotificationLabel.Text = "You are currently offline. Some Elvilia features are unavailable.";
            // 
            // NotificationIcon
            // 
            this.NotificationIcon.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.NotificationIcon.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.NotificationIcon.Image = global::Elvilia.Office.Outlook.Addin.Properties.Resources.warning;
            this.NotificationIcon.InitialImage = null;
            this.NotificationIcon.Location = new System.Drawing.Point(5, 8);
            this.NotificationIcon.Name = "NotificationIcon";
            this.NotificationIcon.Size = new System.Drawing.Size(24, 24);
            this.NotificationIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.NotificationIcon.TabIndex = 0;
            this.NotificationIcon.TabStop = false;
            // 
            // NotificationBar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Info;
            this.ClientSize = new System.Drawing.Size(600, 40);
            this.Controls.Add(this.NotificationLabel);
            this.Controls.Add(this.NotificationIcon);
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "NotificationBar";
            this.Text = @"NotificationBar";
            this.ADXBeforeFormShow += new global::AddinExpress.OL.ADXOlForm.BeforeFormShow_EventHandler(this.NotificationBar_ADXBeforeFormShow);
            this.ADXAfterFormHide += new global::AddinExpress.OL.ADXOlForm.ADXAfterFormHideEventHandler(this.NotificationBar_ADXAfterFormHide);
            ((System.ComponentModel.ISupportInitialize)(this.NotificationIcon)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox NotificationIcon;
        private System.Windows.Forms.Label NotificationLabel;

        #endregion
    };
}
