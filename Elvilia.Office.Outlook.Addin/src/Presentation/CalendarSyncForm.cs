/*
 * Form region inside an appointment inspector that hosts the WPF CalendarSyncControl. Before the
 * form shows, it checks whether that inspector's wrapper has calendar sync enabled. If so, the
 * form becomes visible and the control is bound to the shared wrapper for the current appointment;
 * otherwise the form stays hidden. Whenever the form or its element host becomes hidden, sync is
 * switched off on the inspector wrapper, so the form stays hidden on later shows until sync is
 * enabled again.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using NLog;
using Elvilia.Net;
using Elvilia.Office.Outlook.Addin.Wrappers;
using Elvilia.Services;

namespace Elvilia.Office.Outlook.Addin.Presentation
{
    [ExcludeFromCodeCoverage]
    public class CalendarSyncForm : AddinExpress.OL.ADXOlForm
    {
        private static Logger _logger;
        private static Logger Logger
        {
            get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); }
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Integration.ElementHost CalendarSyncElementHost;
        private Elvilia.Office.Presentation.CalendarSyncControl CalendarSyncControl;

        /// <summary>
        /// Null when AddinModule is not an ElviliaAddinModule.
        /// </summary>
        private ElviliaAddinModule ElviliaAddinModule
        {
            get { return AddinModule as ElviliaAddinModule; }
        }

        public CalendarSyncForm()
        {
            InitializeComponent();
            // The services are assigned after InitializeComponent because the control is created
            // there.
            CalendarSyncControl.SearchService = new SalesforceObjectsService();
            CalendarSyncControl.CalendarSyncService = new CalendarSyncService();
            CalendarSyncControl.NetworkStatusManager = NetworkStatusManager.Instance;
        }

        private void CalendarSyncForm_ADXBeforeFormShow()
        {
            var inspectorWrapper = ElviliaAddinModule.InspectorWrapperManager.GetAppointmentInspectorWrapper((Microsoft.Office.Interop.Outlook.Inspector)InspectorObj);
            if (inspectorWrapper.IsCalendarSyncEnabled)
            {
                Visible = true;
                // The item wrapper comes from the shared manager, so the control works with the
                // same wrapper as other code that asks for this appointment.
                CalendarSyncControl.ItemWrapper = ElviliaAddinModule.AppointmentItemWrapperManager.GetWrapper(inspectorWrapper.CurrentItem);
            }
            else
            {
                Visible = false;
            }
        }

        private void CalendarSyncForm_VisibleChanged(object sender, EventArgs e)
        {
            try
            {
                // Hiding either the form or its host turns sync off on the wrapper, so the next
                // BeforeFormShow keeps the form hidden.
                if (!Visible || !CalendarSyncElementHost.Visible)
                {
                    var inspectorWrapper = ElviliaAddinModule.InspectorWrapperManager.GetAppointmentInspectorWrapper((Microsoft.Office.Interop.Outlook.Inspector)InspectorObj);
                    inspectorWrapper.IsCalendarSyncEnabled = false;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error in CalendarSyncForm_VisibleChanged", ex);
            }
        }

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
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(CalendarSyncForm));
            CalendarSyncElementHost = new System.Windows.Forms.Integration.ElementHost();
            CalendarSyncControl = new Elvilia.Office.Presentation.CalendarSyncControl();
            SuspendLayout();
            // 
            // CalendarSyncElementHost
            // 
            CalendarSyncElementHost.Dock = System.Windows.Forms.DockStyle.Fill;
            CalendarSyncElementHost.Location = new System.Drawing.Point(0, 0);
            CalendarSyncElementHost.Name = "CalendarSyncElementHost";
            CalendarSyncElementHost.Size = new System.Drawing.Size(400, 92);
            CalendarSyncElementHost.TabIndex = 0;
            CalendarSyncElementHost.Text = "CalendarSyncElementHost";
            CalendarSyncElementHost.Child = CalendarSyncControl;
            // 
            // CalendarSyncForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(400, 92);
            Controls.Add(CalendarSyncElementHost);
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            Location = new System.Drawing.Point(0, 0);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "CalendarSyncForm";
            Text = "Elvilia Calendar Sync";
            ADXBeforeFormShow += new AddinExpress.OL.ADXOlForm.BeforeFormShow_EventHandler(CalendarSyncForm_ADXBeforeFormShow);
            VisibleChanged += new EventHandler(CalendarSyncForm_VisibleChanged);
            ResumeLayout(false);
        }
    }
}
