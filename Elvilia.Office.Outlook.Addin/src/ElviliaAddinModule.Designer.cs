namespace Elvilia.Office.Outlook.Addin
{
    public partial class ElviliaAddinModule
    {
        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ElviliaAddinModule));
            this.ExplorerRibbonHomeTab = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.ExplorerRibbonCalendarTab = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.ExplorerRibbonContactsTab = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.ExplorerRibbonTasksTab = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.ExplorerRibbonNotesTab = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.ExplorerRibbonInlineReplyTab = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.MailComposeRibbonTab = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.MailReadRibbonTab = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.AppointmentRibbonTab = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.StartActivationButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.PurchaseButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.TemplatesExplorerButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.MailMergeMenu = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.LogToSalesforceExplorerButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ConnectSalesforceButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.GetClickToCallInSalesforceButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.SidebarHomeButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.GetStartedButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.MyAccountButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.MyReportsButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.PreferencesButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.elviliaMenuSeparator1 = new AddinExpress.MSO.ADXRibbonMenuSeparator(this.components);
            this.InviteColleaguesButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.elviliaMenuSeparator2 = new AddinExpress.MSO.ADXRibbonMenuSeparator(this.components);
            this.HelpButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.FeedbackButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.LogoutButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ElviliaMenu = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.LapsedLogoutButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ExplorerRibbonHomeGroup = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.StartActivationButton2 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.PurchaseButton2 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.TemplatesExplorerButton2 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ConnectSalesforceButton2 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.GetStartedButton2 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.MyAccountButton2 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.MyReportsButton2 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.PreferencesButton2 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.CalendarMenuSeparator1 = new AddinExpress.MSO.ADXRibbonMenuSeparator(this.components);
            this.InviteColleaguesButton2 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.CalendarMenuSeparator2 = new AddinExpress.MSO.ADXRibbonMenuSeparator(this.components);
            this.HelpButton2 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.FeedbackButton2 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.LogoutButton2 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ElviliaMenu2 = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.LapsedLogoutButton2 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ExplorerRibbonCalendarGroup = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.StartActivationButton3 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.PurchaseButton3 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.TemplatesExplorerButton3 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ConnectSalesforceButton3 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.SidebarContactsButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.GetStartedButton3 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.MyAccountButton3 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.MyReportsButton3 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.PreferencesButton3 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ContactsMenuSeparator1 = new AddinExpress.MSO.ADXRibbonMenuSeparator(this.components);
            this.InviteColleaguesButton3 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ContactsMenuSeparator2 = new AddinExpress.MSO.ADXRibbonMenuSeparator(this.components);
            this.HelpButton3 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.FeedbackButton3 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.LogoutButton3 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ElviliaMenu3 = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.LapsedLogoutButton3 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ExplorerRibbonContactsGroup = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.StartActivationButton4 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.PurchaseButton4 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.TemplatesExplorerButton4 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ConnectSalesforceButton4 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.SidebarTasksButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.GetStartedButton4 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.MyAccountButton4 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.MyReportsButton4 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.PreferencesButton4 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.TasksMenuSeparator1 = new AddinExpress.MSO.ADXRibbonMenuSeparator(this.components);
            this.InviteColleaguesButton4 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.TasksMenuSeparator2 = new AddinExpress.MSO.ADXRibbonMenuSeparator(this.components);
            this.HelpButton4 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.FeedbackButton4 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.LogoutButton4 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ElviliaMenu4 = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.LapsedLogoutButton4 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ExplorerRibbonTasksGroup = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.StartActivationButton5 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.PurchaseButton5 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.TemplatesExplorerButton5 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ConnectSalesforceButton5 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.SidebarNotesButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.GetStartedButton5 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.MyAccountButton5 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.MyReportsButton5 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.PreferencesButton5 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.NotesMenuSeparator1 = new AddinExpress.MSO.ADXRibbonMenuSeparator(this.components);
            this.InviteColleaguesButton5 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.NotesMenuSeparator2 = new AddinExpress.MSO.ADXRibbonMenuSeparator(this.components);
            this.HelpButton5 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.FeedbackButton5 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.LogoutButton5 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ElviliaMenu5 = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.LapsedLogoutButton5 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ExplorerRibbonNotesGroup = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.StartActivationInlineReplyButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.PurchaseInlineReplyButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.TrackInlineReplyToggleButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.LogToSalesforceInlineReplyToggleButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.TrackedFileInlineReplyButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.TrackedLinkInlineReplyButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.TemplatesInlineReplyButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.InsertAvailabilityInlineReplyButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ConnectSalesforceInlineReplyButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.InlineReplyRibbonGroup = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.StartActivationComposerButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.PurchaseComposerButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.TrackToggleButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.LogToSalesforceComposerToggleButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.TrackedFileButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.TrackedLinkButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.TemplatesButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.InsertAvailabilityButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ConnectSalesforceComposerButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.MailComposeRibbonGroup = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.StartActivationReadButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.PurchaseReadButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.LogToSalesforceReadButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ConnectSalesforceReadButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.MailReadRibbonGroup = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.CalendarSyncToggleButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.TemplatesAppointmentButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.AppointmentRibbonGroup = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.MessageFormatHTMLCommand = new AddinExpress.MSO.ADXRibbonCommand(this.components);
            this.MessageFormatPlainTextCommand = new AddinExpress.MSO.ADXRibbonCommand(this.components);
            this.MessageFormatRichTextCommand = new AddinExpress.MSO.ADXRibbonCommand(this.components);
            this.OutlookAppEvents = new AddinExpress.MSO.ADXOutlookAppEvents(this.components);
            this.FormsManager = new AddinExpress.OL.ADXOlFormsManager(this.components);
            this.UnifiedSidebarItem = new AddinExpress.OL.ADXOlFormsCollectionItem(this.components);
            this.GeneralNotificationBarItem = new AddinExpress.OL.ADXOlFormsCollectionItem(this.components);
            this.OfflineNotificationBarItem = new AddinExpress.OL.ADXOlFormsCollectionItem(this.components);
            this.CalendarSyncItem = new AddinExpress.OL.ADXOlFormsCollectionItem(this.components);
            // 
            // ExplorerRibbonHomeTab
            // 
            this.ExplorerRibbonHomeTab.Caption = "Home";
            this.ExplorerRibbonHomeTab.Controls.Add(this.ExplorerRibbonHomeGroup);
            this.ExplorerRibbonHomeTab.Id = "ExplorerRibbonHomeTab";
            this.ExplorerRibbonHomeTab.IdMso = "TabMail";
            this.ExplorerRibbonHomeTab.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            // 
            // ExplorerRibbonHomeGroup
            // 
            this.ExplorerRibbonHomeGroup.Caption = "Elvilia";
            this.ExplorerRibbonHomeGroup.Controls.Add(this.StartActivationButton);
            this.ExplorerRibbonHomeGroup.Controls.Add(this.PurchaseButton);
            this.ExplorerRibbonHomeGroup.Controls.Add(this.TemplatesExplorerButton);
            this.ExplorerRibbonHomeGroup.Controls.Add(this.MailMergeMenu);
            this.ExplorerRibbonHomeGroup.Controls.Add(this.LogToSalesforceExplorerButton);
            this.ExplorerRibbonHomeGroup.Controls.Add(this.ConnectSalesforceButton);
            this.ExplorerRibbonHomeGroup.Controls.Add(this.GetClickToCallInSalesforceButton);
            this.ExplorerRibbonHomeGroup.Controls.Add(this.SidebarHomeButton);
            this.ExplorerRibbonHomeGroup.Controls.Add(this.ElviliaMenu);
            this.ExplorerRibbonHomeGroup.Controls.Add(this.LapsedLogoutButton);
            this.ExplorerRibbonHomeGroup.Id = "ExplorerRibbonHomeGroup";
            this.ExplorerRibbonHomeGroup.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ExplorerRibbonHomeGroup.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.ElviliaRibbonGroup_PropertyChanging);
            // 
            // StartActivationButton
            // 
            this.StartActivationButton.Caption = "Activate Elvilia";
            this.StartActivationButton.Glyph = ((System.Drawing.Image)(resources.GetObject("StartActivationButton.Glyph")));
            this.StartActivationButton.Id = "StartActivationButton";
            this.StartActivationButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.StartActivationButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.StartActivationButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.StartActivationButton_OnClick);
            this.StartActivationButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.StartActivationButton_PropertyChanging);
            // 
            // PurchaseButton
            // 
            this.PurchaseButton.Caption = "Upgrade";
            this.PurchaseButton.Glyph = ((System.Drawing.Image)(resources.GetObject("PurchaseButton.Glyph")));
            this.PurchaseButton.Id = "PurchaseButton";
            this.PurchaseButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.PurchaseButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.PurchaseButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.PurchaseButton_OnClick);
            this.PurchaseButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.PurchaseButton_PropertyChanging);
            // 
            // TemplatesExplorerButton
            // 
            this.TemplatesExplorerButton.Caption = "Templates";
            this.TemplatesExplorerButton.Glyph = ((System.Drawing.Image)(resources.GetObject("TemplatesExplorerButton.Glyph")));
            this.TemplatesExplorerButton.Id = "TemplatesExplorerButton";
            this.TemplatesExplorerButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.TemplatesExplorerButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.TemplatesExplorerButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.TemplatesExplorerButton_OnClick);
            this.TemplatesExplorerButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.TemplatesExplorerButton_PropertyChanging);
            // 
            // MailMergeMenu
            // 
            this.MailMergeMenu.Caption = "Mail Merge";
            this.MailMergeMenu.Dynamic = true;
            this.MailMergeMenu.Glyph = ((System.Drawing.Image)(resources.GetObject("MailMergeMenu.Glyph")));
            this.MailMergeMenu.Id = "MailMergeMenu";
            this.MailMergeMenu.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.MailMergeMenu.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.MailMergeMenu.OnCreate += new AddinExpress.MSO.ADXRibbonCreateMenu_EventHandler(this.MailMergeMenu_OnCreate);
            this.MailMergeMenu.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.MailMergeMenu_PropertyChanging);
            // 
            // LogToSalesforceExplorerButton
            // 
            this.LogToSalesforceExplorerButton.Caption = "Log to Salesforce";
            this.LogToSalesforceExplorerButton.Glyph = ((System.Drawing.Image)(resources.GetObject("LogToSalesforceExplorerButton.Glyph")));
            this.LogToSalesforceExplorerButton.Id = "LogToSalesforceExplorerButton";
            this.LogToSalesforceExplorerButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.LogToSalesforceExplorerButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.LogToSalesforceExplorerButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.LogToSalesforceExplorerButton_OnClick);
            this.LogToSalesforceExplorerButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.LogToSalesforceExplorerButton_PropertyChanging);
            // 
            // ConnectSalesforceButton
            // 
            this.ConnectSalesforceButton.Caption = "Connect Salesforce";
            this.ConnectSalesforceButton.Glyph = ((System.Drawing.Image)(resources.GetObject("ConnectSalesforceButton.Glyph")));
            this.ConnectSalesforceButton.Id = "ConnectSalesforceButton";
            this.ConnectSalesforceButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ConnectSalesforceButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.ConnectSalesforceButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ConnectSalesforceButton_OnClick);
            this.ConnectSalesforceButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.ConnectSalesforceButton_PropertyChanging);
            // 
            // GetClickToCallInSalesforceButton
            // 
            this.GetClickToCallInSalesforceButton.Caption = "Get Click-to-Call in Salesforce";
            this.GetClickToCallInSalesforceButton.Glyph = ((System.Drawing.Image)(resources.GetObject("GetClickToCallInSalesforceButton.Glyph")));
            this.GetClickToCallInSalesforceButton.Id = "GetClickToCallInSalesforceButton";
            this.GetClickToCallInSalesforceButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.GetClickToCallInSalesforceButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.GetClickToCallInSalesforceButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.GetClickToCallInSalesforceButton_OnClick);
            this.GetClickToCallInSalesforceButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.GetClickToCallInSalesforceButton_PropertyChanging);
            // 
            // SidebarHomeButton
            // 
            this.SidebarHomeButton.Caption = "Sidebar";
            this.SidebarHomeButton.Glyph = ((System.Drawing.Image)(resources.GetObject("SidebarHomeButton.Glyph")));
            this.SidebarHomeButton.Id = "SidebarHomeButton";
            this.SidebarHomeButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.SidebarHomeButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.SidebarHomeButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.SidebarButton_OnClick);
            this.SidebarHomeButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.SidebarButton_PropertyChanging);
            // 
            // ElviliaMenu
            // 
            this.ElviliaMenu.Caption = "Elvilia";
            this.ElviliaMenu.Controls.Add(this.GetStartedButton);
            this.ElviliaMenu.Controls.Add(this.MyAccountButton);
            this.ElviliaMenu.Controls.Add(this.MyReportsButton);
            this.ElviliaMenu.Controls.Add(this.PreferencesButton);
            this.ElviliaMenu.Controls.Add(this.elviliaMenuSeparator1);
            this.ElviliaMenu.Controls.Add(this.InviteColleaguesButton);
            this.ElviliaMenu.Controls.Add(this.elviliaMenuSeparator2);
            this.ElviliaMenu.Controls.Add(this.HelpButton);
            this.ElviliaMenu.Controls.Add(this.FeedbackButton);
            this.ElviliaMenu.Controls.Add(this.LogoutButton);
            this.ElviliaMenu.Glyph = ((System.Drawing.Image)(resources.GetObject("ElviliaMenu.Glyph")));
            this.ElviliaMenu.Id = "ElviliaMenu";
            this.ElviliaMenu.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ElviliaMenu.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.ElviliaMenu.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.ElviliaMenu_PropertyChanging);
            // 
            // GetStartedButton
            // 
            this.GetStartedButton.Caption = "Get Started";
            this.GetStartedButton.Id = "GetStartedButton";
            this.GetStartedButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.GetStartedButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.GetStartedButton_OnClick);
            this.GetStartedButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.GetStartedButton_PropertyChanging);
            // 
            // MyAccountButton
            // 
            this.MyAccountButton.Caption = "My Account";
            this.MyAccountButton.Id = "MyAccountButton";
            this.MyAccountButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.MyAccountButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.MyAccountButton_OnClick);
            // 
            // MyReportsButton
            // 
            this.MyReportsButton.Caption = "My Reports";
            this.MyReportsButton.Id = "MyReportsButton";
            this.MyReportsButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.MyReportsButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.MyReportsButton_OnClick);
            // 
            // PreferencesButton
            // 
            this.PreferencesButton.Caption = "Preferences";
            this.PreferencesButton.Id = "PreferencesButton";
            this.PreferencesButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.PreferencesButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.PreferencesButton_OnClick);
            // 
            // elviliaMenuSeparator1
            // 
            this.elviliaMenuSeparator1.Id = "elviliaMenuSeparator1";
            // 
            // InviteColleaguesButton
            // 
            this.InviteColleaguesButton.Caption = "Invite Colleagues";
            this.InviteColleaguesButton.Id = "InviteColleaguesButton";
            this.InviteColleaguesButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.InviteColleaguesButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.InviteColleaguesButton_OnClick);
            // 
            // elviliaMenuSeparator2
            // 
            this.elviliaMenuSeparator2.Id = "elviliaMenuSeparator2";
            // 
            // HelpButton
            // 
            this.HelpButton.Caption = "Help";
            this.HelpButton.Id = "HelpButton";
            this.HelpButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.HelpButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.HelpButton_OnClick);
            // 
            // FeedbackButton
            // 
            this.FeedbackButton.Caption = "Send Feedback";
            this.FeedbackButton.Id = "FeedbackButton";
            this.FeedbackButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.FeedbackButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.FeedbackButton_OnClick);
            // 
            // LogoutButton
            // 
            this.LogoutButton.Caption = "Sign Out";
            this.LogoutButton.Id = "LogoutButton";
            this.LogoutButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.LogoutButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.LogoutButton_OnClick);
            // 
            // LapsedLogoutButton
            // 
            this.LapsedLogoutButton.Caption = "Sign Out";
            this.LapsedLogoutButton.Glyph = ((System.Drawing.Image)(resources.GetObject("LapsedLogoutButton.Glyph")));
            this.LapsedLogoutButton.Id = "LapsedLogoutButton";
            this.LapsedLogoutButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.LapsedLogoutButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.LapsedLogoutButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.LogoutButton_OnClick);
            this.LapsedLogoutButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.LapsedLogoutButton_PropertyChanging);
            // 
            // ExplorerRibbonCalendarTab
            // 
            this.ExplorerRibbonCalendarTab.Caption = "Home";
            this.ExplorerRibbonCalendarTab.Controls.Add(this.ExplorerRibbonCalendarGroup);
            this.ExplorerRibbonCalendarTab.Id = "ExplorerRibbonCalendarTab";
            this.ExplorerRibbonCalendarTab.IdMso = "TabCalendar";
            this.ExplorerRibbonCalendarTab.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            // 
            // ExplorerRibbonCalendarGroup
            // 
            this.ExplorerRibbonCalendarGroup.Caption = "Elvilia";
            this.ExplorerRibbonCalendarGroup.Controls.Add(this.StartActivationButton2);
            this.ExplorerRibbonCalendarGroup.Controls.Add(this.PurchaseButton2);
            this.ExplorerRibbonCalendarGroup.Controls.Add(this.TemplatesExplorerButton2);
            this.ExplorerRibbonCalendarGroup.Controls.Add(this.ConnectSalesforceButton2);
            this.ExplorerRibbonCalendarGroup.Controls.Add(this.ElviliaMenu2);
            this.ExplorerRibbonCalendarGroup.Controls.Add(this.LapsedLogoutButton2);
            this.ExplorerRibbonCalendarGroup.Id = "ExplorerRibbonCalendarGroup";
            this.ExplorerRibbonCalendarGroup.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ExplorerRibbonCalendarGroup.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.ElviliaRibbonGroup_PropertyChanging);
            // 
            // StartActivationButton2
            // 
            this.StartActivationButton2.Caption = "Activate Elvilia";
            this.StartActivationButton2.Glyph = ((System.Drawing.Image)(resources.GetObject("StartActivationButton2.Glyph")));
            this.StartActivationButton2.Id = "StartActivationButton2";
            this.StartActivationButton2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.StartActivationButton2.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.StartActivationButton2.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.StartActivationButton_OnClick);
            this.StartActivationButton2.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.StartActivationButton_PropertyChanging);
            // 
            // PurchaseButton2
            // 
            this.PurchaseButton2.Caption = "Upgrade";
            this.PurchaseButton2.Glyph = ((System.Drawing.Image)(resources.GetObject("PurchaseButton2.Glyph")));
            this.PurchaseButton2.Id = "PurchaseButton2";
            this.PurchaseButton2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.PurchaseButton2.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.PurchaseButton2.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.PurchaseButton_OnClick);
            this.PurchaseButton2.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.PurchaseButton_PropertyChanging);
            // 
            // TemplatesExplorerButton2
            // 
            this.TemplatesExplorerButton2.Caption = "Templates";
            this.TemplatesExplorerButton2.Glyph = ((System.Drawing.Image)(resources.GetObject("TemplatesExplorerButton2.Glyph")));
            this.TemplatesExplorerButton2.Id = "TemplatesExplorerButton2";
            this.TemplatesExplorerButton2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.TemplatesExplorerButton2.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.TemplatesExplorerButton2.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.TemplatesExplorerButton_OnClick);
            this.TemplatesExplorerButton2.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.TemplatesExplorerButton_PropertyChanging);
            // 
            // ConnectSalesforceButton2
            // 
            this.ConnectSalesforceButton2.Caption = "Connect Salesforce";
            this.ConnectSalesforceButton2.Glyph = ((System.Drawing.Image)(resources.GetObject("ConnectSalesforceButton2.Glyph")));
            this.ConnectSalesforceButton2.Id = "ConnectSalesforceButton2";
            this.ConnectSalesforceButton2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ConnectSalesforceButton2.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.ConnectSalesforceButton2.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ConnectSalesforceButton_OnClick);
            this.ConnectSalesforceButton2.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.ConnectSalesforceButton_PropertyChanging);
            // 
            // ElviliaMenu2
            // 
            this.ElviliaMenu2.Caption = "Elvilia";
            this.ElviliaMenu2.Controls.Add(this.GetStartedButton2);
            this.ElviliaMenu2.Controls.Add(this.MyAccountButton2);
            this.ElviliaMenu2.Controls.Add(this.MyReportsButton2);
            this.ElviliaMenu2.Controls.Add(this.PreferencesButton2);
            this.ElviliaMenu2.Controls.Add(this.CalendarMenuSeparator1);
            this.ElviliaMenu2.Controls.Add(this.InviteColleaguesButton2);
            this.ElviliaMenu2.Controls.Add(this.CalendarMenuSeparator2);
            this.ElviliaMenu2.Controls.Add(this.HelpButton2);
            this.ElviliaMenu2.Controls.Add(this.FeedbackButton2);
            this.ElviliaMenu2.Controls.Add(this.LogoutButton2);
            this.ElviliaMenu2.Glyph = ((System.Drawing.Image)(resources.GetObject("ElviliaMenu2.Glyph")));
            this.ElviliaMenu2.Id = "ElviliaMenu2";
            this.ElviliaMenu2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ElviliaMenu2.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.ElviliaMenu2.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.ElviliaMenu_PropertyChanging);
            // 
            // GetStartedButton2
            // 
            this.GetStartedButton2.Caption = "Get Started";
            this.GetStartedButton2.Id = "GetStartedButton2";
            this.GetStartedButton2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.GetStartedButton2.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.GetStartedButton_OnClick);
            this.GetStartedButton2.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.GetStartedButton_PropertyChanging);
            // 
            // MyAccountButton2
            // 
            this.MyAccountButton2.Caption = "My Account";
            this.MyAccountButton2.Id = "MyAccountButton2";
            this.MyAccountButton2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.MyAccountButton2.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.MyAccountButton_OnClick);
            // 
            // MyReportsButton2
            // 
            this.MyReportsButton2.Caption = "My Reports";
            this.MyReportsButton2.Id = "MyReportsButton2";
            this.MyReportsButton2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.MyReportsButton2.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.MyReportsButton_OnClick);
            // 
            // PreferencesButton2
            // 
            this.PreferencesButton2.Caption = "Preferences";
            this.PreferencesButton2.Id = "PreferencesButton2";
            this.PreferencesButton2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.PreferencesButton2.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.PreferencesButton_OnClick);
            // 
            // CalendarMenuSeparator1
            // 
            this.CalendarMenuSeparator1.Id = "CalendarMenuSeparator1";
            // 
            // InviteColleaguesButton2
            // 
            this.InviteColleaguesButton2.Caption = "Invite Colleagues";
            this.InviteColleaguesButton2.Id = "InviteColleaguesButton2";
            this.InviteColleaguesButton2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.InviteColleaguesButton2.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.InviteColleaguesButton_OnClick);
            // 
            // CalendarMenuSeparator2
            // 
            this.CalendarMenuSeparator2.Id = "CalendarMenuSeparator2";
            // 
            // HelpButton2
            // 
            this.HelpButton2.Caption = "Help";
            this.HelpButton2.Id = "HelpButton2";
            this.HelpButton2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.HelpButton2.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.HelpButton_OnClick);
            // 
            // FeedbackButton2
            // 
            this.FeedbackButton2.Caption = "Send Feedback";
            this.FeedbackButton2.Id = "FeedbackButton2";
            this.FeedbackButton2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.FeedbackButton2.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.FeedbackButton_OnClick);
            // 
            // LogoutButton2
            // 
            this.LogoutButton2.Caption = "Sign Out";
            this.LogoutButton2.Id = "LogoutButton2";
            this.LogoutButton2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.LogoutButton2.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.LogoutButton_OnClick);
            // 
            // LapsedLogoutButton2
            // 
            this.LapsedLogoutButton2.Caption = "Sign Out";
            this.LapsedLogoutButton2.Glyph = ((System.Drawing.Image)(resources.GetObject("LapsedLogoutButton2.Glyph")));
            this.LapsedLogoutButton2.Id = "LapsedLogoutButton2";
            this.LapsedLogoutButton2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.LapsedLogoutButton2.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.LapsedLogoutButton2.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.LogoutButton_OnClick);
            this.LapsedLogoutButton2.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.LapsedLogoutButton_PropertyChanging);
            // 
            // ExplorerRibbonContactsTab
            // 
            this.ExplorerRibbonContactsTab.Caption = "Home";
            this.ExplorerRibbonContactsTab.Controls.Add(this.ExplorerRibbonContactsGroup);
            this.ExplorerRibbonContactsTab.Id = "ExplorerRibbonContactsTab";
            this.ExplorerRibbonContactsTab.IdMso = "TabContacts";
            this.ExplorerRibbonContactsTab.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            // 
            // ExplorerRibbonContactsGroup
            // 
            this.ExplorerRibbonContactsGroup.Caption = "Elvilia";
            this.ExplorerRibbonContactsGroup.Controls.Add(this.StartActivationButton3);
            this.ExplorerRibbonContactsGroup.Controls.Add(this.PurchaseButton3);
            this.ExplorerRibbonContactsGroup.Controls.Add(this.TemplatesExplorerButton3);
            this.ExplorerRibbonContactsGroup.Controls.Add(this.ConnectSalesforceButton3);
            this.ExplorerRibbonContactsGroup.Controls.Add(this.SidebarContactsButton);
            this.ExplorerRibbonContactsGroup.Controls.Add(this.ElviliaMenu3);
            this.ExplorerRibbonContactsGroup.Controls.Add(this.LapsedLogoutButton3);
            this.ExplorerRibbonContactsGroup.Id = "ExplorerRibbonContactsGroup";
            this.ExplorerRibbonContactsGroup.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ExplorerRibbonContactsGroup.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.ElviliaRibbonGroup_PropertyChanging);
            // 
            // StartActivationButton3
            // 
            this.StartActivationButton3.Caption = "Activate Elvilia";
            this.StartActivationButton3.Glyph = ((System.Drawing.Image)(resources.GetObject("StartActivationButton3.Glyph")));
            this.StartActivationButton3.Id = "StartActivationButton3";
            this.StartActivationButton3.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.StartActivationButton3.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.StartActivationButton3.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.StartActivationButton_OnClick);
            this.StartActivationButton3.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.StartActivationButton_PropertyChanging);
            // 
            // PurchaseButton3
            // 
            this.PurchaseButton3.Caption = "Upgrade";
            this.PurchaseButton3.Glyph = ((System.Drawing.Image)(resources.GetObject("PurchaseButton3.Glyph")));
            this.PurchaseButton3.Id = "PurchaseButton3";
            this.PurchaseButton3.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.PurchaseButton3.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.PurchaseButton3.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.PurchaseButton_OnClick);
            this.PurchaseButton3.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.PurchaseButton_PropertyChanging);
            // 
            // TemplatesExplorerButton3
            // 
            this.TemplatesExplorerButton3.Caption = "Templates";
            this.TemplatesExplorerButton3.Glyph = ((System.Drawing.Image)(resources.GetObject("TemplatesExplorerButton3.Glyph")));
            this.TemplatesExplorerButton3.Id = "TemplatesExplorerButton3";
            this.TemplatesExplorerButton3.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.TemplatesExplorerButton3.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.TemplatesExplorerButton3.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.TemplatesExplorerButton_OnClick);
            this.TemplatesExplorerButton3.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.TemplatesExplorerButton_PropertyChanging);
            // 
            // ConnectSalesforceButton3
            // 
            this.ConnectSalesforceButton3.Caption = "Connect Salesforce";
            this.ConnectSalesforceButton3.Glyph = ((System.Drawing.Image)(resources.GetObject("ConnectSalesforceButton3.Glyph")));
            this.ConnectSalesforceButton3.Id = "ConnectSalesforceButton3";
            this.ConnectSalesforceButton3.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ConnectSalesforceButton3.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.ConnectSalesforceButton3.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ConnectSalesforceButton_OnClick);
            this.ConnectSalesforceButton3.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.ConnectSalesforceButton_PropertyChanging);
            // 
            // SidebarContactsButton
            // 
            this.SidebarContactsButton.Caption = "Sidebar";
            this.SidebarContactsButton.Glyph = ((System.Drawing.Image)(resources.GetObject("SidebarContactsButton.Glyph")));
            this.SidebarContactsButton.Id = "SidebarContactsButton";
            this.SidebarContactsButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.SidebarContactsButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.SidebarContactsButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.SidebarButton_OnClick);
            this.SidebarContactsButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.SidebarButton_PropertyChanging);
            // 
            // ElviliaMenu3
            // 
            this.ElviliaMenu3.Caption = "Elvilia";
            this.ElviliaMenu3.Controls.Add(this.GetStartedButton3);
            this.ElviliaMenu3.Controls.Add(this.MyAccountButton3);
            this.ElviliaMenu3.Controls.Add(this.MyReportsButton3);
            this.ElviliaMenu3.Controls.Add(this.PreferencesButton3);
            this.ElviliaMenu3.Controls.Add(this.ContactsMenuSeparator1);
            this.ElviliaMenu3.Controls.Add(this.InviteColleaguesButton3);
            this.ElviliaMenu3.Controls.Add(this.ContactsMenuSeparator2);
            this.ElviliaMenu3.Controls.Add(this.HelpButton3);
            this.ElviliaMenu3.Controls.Add(this.FeedbackButton3);
            this.ElviliaMenu3.Controls.Add(this.LogoutButton3);
            this.ElviliaMenu3.Glyph = ((System.Drawing.Image)(resources.GetObject("ElviliaMenu3.Glyph")));
            this.ElviliaMenu3.Id = "ElviliaMenu3";
            this.ElviliaMenu3.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ElviliaMenu3.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.ElviliaMenu3.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.ElviliaMenu_PropertyChanging);
            // 
            // GetStartedButton3
            // 
            this.GetStartedButton3.Caption = "Get Started";
            this.GetStartedButton3.Id = "GetStartedButton3";
            this.GetStartedButton3.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.GetStartedButton3.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.GetStartedButton_OnClick);
            this.GetStartedButton3.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.GetStartedButton_PropertyChanging);
            // 
            // MyAccountButton3
            // 
            this.MyAccountButton3.Caption = "My Account";
            this.MyAccountButton3.Id = "MyAccountButton3";
            this.MyAccountButton3.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.MyAccountButton3.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.MyAccountButton_OnClick);
            // 
            // MyReportsButton3
            // 
            this.MyReportsButton3.Caption = "My Reports";
            this.MyReportsButton3.Id = "MyReportsButton3";
            this.MyReportsButton3.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.MyReportsButton3.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.MyReportsButton_OnClick);
            // 
            // PreferencesButton3
            // 
            this.PreferencesButton3.Caption = "Preferences";
            this.PreferencesButton3.Id = "PreferencesButton3";
            this.PreferencesButton3.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.PreferencesButton3.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.PreferencesButton_OnClick);
            // 
            // ContactsMenuSeparator1
            // 
            this.ContactsMenuSeparator1.Id = "ContactsMenuSeparator1";
            // 
            // InviteColleaguesButton3
            // 
            this.InviteColleaguesButton3.Caption = "Invite Colleagues";
            this.InviteColleaguesButton3.Id = "InviteColleaguesButton3";
            this.InviteColleaguesButton3.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.InviteColleaguesButton3.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.InviteColleaguesButton_OnClick);
            // 
            // ContactsMenuSeparator2
            // 
            this.ContactsMenuSeparator2.Id = "ContactsMenuSeparator2";
            // 
            // HelpButton3
            // 
            this.HelpButton3.Caption = "Help";
            this.HelpButton3.Id = "HelpButton3";
            this.HelpButton3.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.HelpButton3.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.HelpButton_OnClick);
            // 
            // FeedbackButton3
            // 
            this.FeedbackButton3.Caption = "Send Feedback";
            this.FeedbackButton3.Id = "FeedbackButton3";
            this.FeedbackButton3.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.FeedbackButton3.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.FeedbackButton_OnClick);
            // 
            // LogoutButton3
            // 
            this.LogoutButton3.Caption = "Sign Out";
            this.LogoutButton3.Id = "LogoutButton3";
            this.LogoutButton3.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.LogoutButton3.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.LogoutButton_OnClick);
            // 
            // LapsedLogoutButton3
            // 
            this.LapsedLogoutButton3.Caption = "Sign Out";
            this.LapsedLogoutButton3.Glyph = ((System.Drawing.Image)(resources.GetObject("LapsedLogoutButton3.Glyph")));
            this.LapsedLogoutButton3.Id = "LapsedLogoutButton3";
            this.LapsedLogoutButton3.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.LapsedLogoutButton3.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.LapsedLogoutButton3.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.LogoutButton_OnClick);
            this.LapsedLogoutButton3.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.LapsedLogoutButton_PropertyChanging);
            // 
            // ExplorerRibbonTasksTab
            // 
            this.ExplorerRibbonTasksTab.Caption = "Home";
            this.ExplorerRibbonTasksTab.Controls.Add(this.ExplorerRibbonTasksGroup);
            this.ExplorerRibbonTasksTab.Id = "ExplorerRibbonTasksTab";
            this.ExplorerRibbonTasksTab.IdMso = "TabTasks";
            this.ExplorerRibbonTasksTab.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            // 
            // ExplorerRibbonTasksGroup
            // 
            this.ExplorerRibbonTasksGroup.Caption = "Elvilia";
            this.ExplorerRibbonTasksGroup.Controls.Add(this.StartActivationButton4);
            this.ExplorerRibbonTasksGroup.Controls.Add(this.PurchaseButton4);
            this.ExplorerRibbonTasksGroup.Controls.Add(this.TemplatesExplorerButton4);
            this.ExplorerRibbonTasksGroup.Controls.Add(this.ConnectSalesforceButton4);
            this.ExplorerRibbonTasksGroup.Controls.Add(this.SidebarTasksButton);
            this.ExplorerRibbonTasksGroup.Controls.Add(this.ElviliaMenu4);
            this.ExplorerRibbonTasksGroup.Controls.Add(this.LapsedLogoutButton4);
            this.ExplorerRibbonTasksGroup.Id = "ExplorerRibbonTasksGroup";
            this.ExplorerRibbonTasksGroup.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ExplorerRibbonTasksGroup.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.ElviliaRibbonGroup_PropertyChanging);
            // 
            // StartActivationButton4
            // 
            this.StartActivationButton4.Caption = "Activate Elvilia";
            this.StartActivationButton4.Glyph = ((System.Drawing.Image)(resources.GetObject("StartActivationButton4.Glyph")));
            this.StartActivationButton4.Id = "StartActivationButton4";
            this.StartActivationButton4.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.StartActivationButton4.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.StartActivationButton4.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.StartActivationButton_OnClick);
            this.StartActivationButton4.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.StartActivationButton_PropertyChanging);
            // 
            // PurchaseButton4
            // 
            this.PurchaseButton4.Caption = "Upgrade";
            this.PurchaseButton4.Glyph = ((System.Drawing.Image)(resources.GetObject("PurchaseButton4.Glyph")));
            this.PurchaseButton4.Id = "PurchaseButton4";
            this.PurchaseButton4.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.PurchaseButton4.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.PurchaseButton4.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.PurchaseButton_OnClick);
            this.PurchaseButton4.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.PurchaseButton_PropertyChanging);
            // 
            // TemplatesExplorerButton4
            // 
            this.TemplatesExplorerButton4.Caption = "Templates";
            this.TemplatesExplorerButton4.Glyph = ((System.Drawing.Image)(resources.GetObject("TemplatesExplorerButton4.Glyph")));
            this.TemplatesExplorerButton4.Id = "TemplatesExplorerButton4";
            this.TemplatesExplorerButton4.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.TemplatesExplorerButton4.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.TemplatesExplorerButton4.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.TemplatesExplorerButton_OnClick);
            this.TemplatesExplorerButton4.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.TemplatesExplorerButton_PropertyChanging);
            // 
            // ConnectSalesforceButton4
            // 
            this.ConnectSalesforceButton4.Caption = "Connect Salesforce";
            this.ConnectSalesforceButton4.Glyph = ((System.Drawing.Image)(resources.GetObject("ConnectSalesforceButton4.Glyph")));
            this.ConnectSalesforceButton4.Id = "ConnectSalesforceButton4";
            this.ConnectSalesforceButton4.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ConnectSalesforceButton4.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.ConnectSalesforceButton4.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ConnectSalesforceButton_OnClick);
            this.ConnectSalesforceButton4.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.ConnectSalesforceButton_PropertyChanging);
            // 
            // SidebarTasksButton
            // 
            this.SidebarTasksButton.Caption = "Sidebar";
            this.SidebarTasksButton.Glyph = ((System.Drawing.Image)(resources.GetObject("SidebarTasksButton.Glyph")));
            this.SidebarTasksButton.Id = "SidebarTasksButton";
            this.SidebarTasksButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.SidebarTasksButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.SidebarTasksButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.SidebarButton_OnClick);
            this.SidebarTasksButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.SidebarButton_PropertyChanging);
            // 
            // ElviliaMenu4
            // 
            this.ElviliaMenu4.Caption = "Elvilia";
            this.ElviliaMenu4.Controls.Add(this.GetStartedButton4);
            this.ElviliaMenu4.Controls.Add(this.MyAccountButton4);
            this.ElviliaMenu4.Controls.Add(this.MyReportsButton4);
            this.ElviliaMenu4.Controls.Add(this.PreferencesButton4);
            this.ElviliaMenu4.Controls.Add(this.TasksMenuSeparator1);
            this.ElviliaMenu4.Controls.Add(this.InviteColleaguesButton4);
            this.ElviliaMenu4.Controls.Add(this.TasksMenuSeparator2);
            this.ElviliaMenu4.Controls.Add(this.HelpButton4);
            this.ElviliaMenu4.Controls.Add(this.FeedbackButton4);
            this.ElviliaMenu4.Controls.Add(this.LogoutButton4);
            this.ElviliaMenu4.Glyph = ((System.Drawing.Image)(resources.GetObject("ElviliaMenu4.Glyph")));
            this.ElviliaMenu4.Id = "ElviliaMenu4";
            this.ElviliaMenu4.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ElviliaMenu4.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.ElviliaMenu4.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.ElviliaMenu_PropertyChanging);
            // 
            // GetStartedButton4
            // 
            this.GetStartedButton4.Caption = "Get Started";
            this.GetStartedButton4.Id = "GetStartedButton4";
            this.GetStartedButton4.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.GetStartedButton4.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.GetStartedButton_OnClick);
            this.GetStartedButton4.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.GetStartedButton_PropertyChanging);
            // 
            // MyAccountButton4
            // 
            this.MyAccountButton4.Caption = "My Account";
            this.MyAccountButton4.Id = "MyAccountButton4";
            this.MyAccountButton4.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.MyAccountButton4.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.MyAccountButton_OnClick);
            // 
            // MyReportsButton4
            // 
            this.MyReportsButton4.Caption = "My Reports";
            this.MyReportsButton4.Id = "MyReportsButton4";
            this.MyReportsButton4.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.MyReportsButton4.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.MyReportsButton_OnClick);
            // 
            // PreferencesButton4
            // 
            this.PreferencesButton4.Caption = "Preferences";
            this.PreferencesButton4.Id = "PreferencesButton4";
            this.PreferencesButton4.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.PreferencesButton4.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.PreferencesButton_OnClick);
            // 
            // TasksMenuSeparator1
            // 
            this.TasksMenuSeparator1.Id = "TasksMenuSeparator1";
            // 
            // InviteColleaguesButton4
            // 
            this.InviteColleaguesButton4.Caption = "Invite Colleagues";
            this.InviteColleaguesButton4.Id = "InviteColleaguesButton4";
            this.InviteColleaguesButton4.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.InviteColleaguesButton4.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.InviteColleaguesButton_OnClick);
            // 
            // TasksMenuSeparator2
            // 
            this.TasksMenuSeparator2.Id = "TasksMenuSeparator2";
            // 
            // HelpButton4
            // 
            this.HelpButton4.Caption = "Help";
            this.HelpButton4.Id = "HelpButton4";
            this.HelpButton4.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.HelpButton4.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.HelpButton_OnClick);
            // 
            // FeedbackButton4
            // 
            this.FeedbackButton4.Caption = "Send Feedback";
            this.FeedbackButton4.Id = "FeedbackButton4";
            this.FeedbackButton4.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.FeedbackButton4.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.FeedbackButton_OnClick);
            // 
            // LogoutButton4
            // 
            this.LogoutButton4.Caption = "Sign Out";
            this.LogoutButton4.Id = "LogoutButton4";
            this.LogoutButton4.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.LogoutButton4.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.LogoutButton_OnClick);
            // 
            // LapsedLogoutButton4
            // 
            this.LapsedLogoutButton4.Caption = "Sign Out";
            this.LapsedLogoutButton4.Glyph = ((System.Drawing.Image)(resources.GetObject("LapsedLogoutButton4.Glyph")));
            this.LapsedLogoutButton4.Id = "LapsedLogoutButton4";
            this.LapsedLogoutButton4.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.LapsedLogoutButton4.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.LapsedLogoutButton4.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.LogoutButton_OnClick);
            this.LapsedLogoutButton4.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.LapsedLogoutButton_PropertyChanging);
            // 
            // ExplorerRibbonNotesTab
            // 
            this.ExplorerRibbonNotesTab.Caption = "Home";
            this.ExplorerRibbonNotesTab.Controls.Add(this.ExplorerRibbonNotesGroup);
            this.ExplorerRibbonNotesTab.Id = "ExplorerRibbonNotesTab";
            this.ExplorerRibbonNotesTab.IdMso = "TabNotes";
            this.ExplorerRibbonNotesTab.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            // 
            // ExplorerRibbonNotesGroup
            // 
            this.ExplorerRibbonNotesGroup.Caption = "Elvilia";
            this.ExplorerRibbonNotesGroup.Controls.Add(this.StartActivationButton5);
            this.ExplorerRibbonNotesGroup.Controls.Add(this.PurchaseButton5);
            this.ExplorerRibbonNotesGroup.Controls.Add(this.TemplatesExplorerButton5);
            this.ExplorerRibbonNotesGroup.Controls.Add(this.ConnectSalesforceButton5);
            this.ExplorerRibbonNotesGroup.Controls.Add(this.SidebarNotesButton);
            this.ExplorerRibbonNotesGroup.Controls.Add(this.ElviliaMenu5);
            this.ExplorerRibbonNotesGroup.Controls.Add(this.LapsedLogoutButton5);
            this.ExplorerRibbonNotesGroup.Id = "ExplorerRibbonNotesGroup";
            this.ExplorerRibbonNotesGroup.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ExplorerRibbonNotesGroup.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.ElviliaRibbonGroup_PropertyChanging);
            // 
            // StartActivationButton5
            // 
            this.StartActivationButton5.Caption = "Activate Elvilia";
            this.StartActivationButton5.Glyph = ((System.Drawing.Image)(resources.GetObject("StartActivationButton5.Glyph")));
            this.StartActivationButton5.Id = "StartActivationButton5";
            this.StartActivationButton5.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.StartActivationButton5.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.StartActivationButton5.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.StartActivationButton_OnClick);
            this.StartActivationButton5.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.StartActivationButton_PropertyChanging);
            // 
            // PurchaseButton5
            // 
            this.PurchaseButton5.Caption = "Upgrade";
            this.PurchaseButton5.Glyph = ((System.Drawing.Image)(resources.GetObject("PurchaseButton5.Glyph")));
            this.PurchaseButton5.Id = "PurchaseButton5";
            this.PurchaseButton5.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.PurchaseButton5.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.PurchaseButton5.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.PurchaseButton_OnClick);
            this.PurchaseButton5.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.PurchaseButton_PropertyChanging);
            // 
            // TemplatesExplorerButton5
            // 
            this.TemplatesExplorerButton5.Caption = "Templates";
            this.TemplatesExplorerButton5.Glyph = ((System.Drawing.Image)(resources.GetObject("TemplatesExplorerButton5.Glyph")));
            this.TemplatesExplorerButton5.Id = "TemplatesExplorerButton5";
            this.TemplatesExplorerButton5.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.TemplatesExplorerButton5.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.TemplatesExplorerButton5.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.TemplatesExplorerButton_OnClick);
            this.TemplatesExplorerButton5.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.TemplatesExplorerButton_PropertyChanging);
            // 
            // ConnectSalesforceButton5
            // 
            this.ConnectSalesforceButton5.Caption = "Connect Salesforce";
            this.ConnectSalesforceButton5.Glyph = ((System.Drawing.Image)(resources.GetObject("ConnectSalesforceButton5.Glyph")));
            this.ConnectSalesforceButton5.Id = "ConnectSalesforceButton5";
            this.ConnectSalesforceButton5.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ConnectSalesforceButton5.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.ConnectSalesforceButton5.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ConnectSalesforceButton_OnClick);
            this.ConnectSalesforceButton5.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.ConnectSalesforceButton_PropertyChanging);
            // 
            // SidebarNotesButton
            // 
            this.SidebarNotesButton.Caption = "Sidebar";
            this.SidebarNotesButton.Glyph = ((System.Drawing.Image)(resources.GetObject("SidebarNotesButton.Glyph")));
            this.SidebarNotesButton.Id = "SidebarNotesButton";
            this.SidebarNotesButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.SidebarNotesButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.SidebarNotesButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.SidebarButton_OnClick);
            this.SidebarNotesButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.SidebarButton_PropertyChanging);
            // 
            // ElviliaMenu5
            // 
            this.ElviliaMenu5.Caption = "Elvilia";
            this.ElviliaMenu5.Controls.Add(this.GetStartedButton5);
            this.ElviliaMenu5.Controls.Add(this.MyAccountButton5);
            this.ElviliaMenu5.Controls.Add(this.MyReportsButton5);
            this.ElviliaMenu5.Controls.Add(this.PreferencesButton5);
            this.ElviliaMenu5.Controls.Add(this.NotesMenuSeparator1);
            this.ElviliaMenu5.Controls.Add(this.InviteColleaguesButton5);
            this.ElviliaMenu5.Controls.Add(this.NotesMenuSeparator2);
            this.ElviliaMenu5.Controls.Add(this.HelpButton5);
            this.ElviliaMenu5.Controls.Add(this.FeedbackButton5);
            this.ElviliaMenu5.Controls.Add(this.LogoutButton5);
            this.ElviliaMenu5.Glyph = ((System.Drawing.Image)(resources.GetObject("ElviliaMenu5.Glyph")));
            this.ElviliaMenu5.Id = "ElviliaMenu5";
            this.ElviliaMenu5.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ElviliaMenu5.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.ElviliaMenu5.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.ElviliaMenu_PropertyChanging);
            // 
            // GetStartedButton5
            // 
            this.GetStartedButton5.Caption = "Get Started";
            this.GetStartedButton5.Id = "GetStartedButton5";
            this.GetStartedButton5.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.GetStartedButton5.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.GetStartedButton_OnClick);
            this.GetStartedButton5.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.GetStartedButton_PropertyChanging);
            // 
            // MyAccountButton5
            // 
            this.MyAccountButton5.Caption = "My Account";
            this.MyAccountButton5.Id = "MyAccountButton5";
            this.MyAccountButton5.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.MyAccountButton5.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.MyAccountButton_OnClick);
            // 
            // MyReportsButton5
            // 
            this.MyReportsButton5.Caption = "My Reports";
            this.MyReportsButton5.Id = "MyReportsButton5";
            this.MyReportsButton5.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.MyReportsButton5.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.MyReportsButton_OnClick);
            // 
            // PreferencesButton5
            // 
            this.PreferencesButton5.Caption = "Preferences";
            this.PreferencesButton5.Id = "PreferencesButton5";
            this.PreferencesButton5.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.PreferencesButton5.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.PreferencesButton_OnClick);
            // 
            // NotesMenuSeparator1
            // 
            this.NotesMenuSeparator1.Id = "NotesMenuSeparator1";
            // 
            // InviteColleaguesButton5
            // 
            this.InviteColleaguesButton5.Caption = "Invite Colleagues";
            this.InviteColleaguesButton5.Id = "InviteColleaguesButton5";
            this.InviteColleaguesButton5.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.InviteColleaguesButton5.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.InviteColleaguesButton_OnClick);
            // 
            // NotesMenuSeparator2
            // 
            this.NotesMenuSeparator2.Id = "NotesMenuSeparator2";
            // 
            // HelpButton5
            // 
            this.HelpButton5.Caption = "Help";
            this.HelpButton5.Id = "HelpButton5";
            this.HelpButton5.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.HelpButton5.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.HelpButton_OnClick);
            // 
            // FeedbackButton5
            // 
            this.FeedbackButton5.Caption = "Send Feedback";
            this.FeedbackButton5.Id = "FeedbackButton5";
            this.FeedbackButton5.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.FeedbackButton5.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.FeedbackButton_OnClick);
            // 
            // LogoutButton5
            // 
            this.LogoutButton5.Caption = "Sign Out";
            this.LogoutButton5.Id = "LogoutButton5";
            this.LogoutButton5.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.LogoutButton5.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.LogoutButton_OnClick);
            // 
            // LapsedLogoutButton5
            // 
            this.LapsedLogoutButton5.Caption = "Sign Out";
            this.LapsedLogoutButton5.Glyph = ((System.Drawing.Image)(resources.GetObject("LapsedLogoutButton5.Glyph")));
            this.LapsedLogoutButton5.Id = "LapsedLogoutButton5";
            this.LapsedLogoutButton5.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.LapsedLogoutButton5.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.LapsedLogoutButton5.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.LogoutButton_OnClick);
            this.LapsedLogoutButton5.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.LapsedLogoutButton_PropertyChanging);
            // 
            // ExplorerRibbonInlineReplyTab
            // 
            this.ExplorerRibbonInlineReplyTab.Caption = "Message";
            this.ExplorerRibbonInlineReplyTab.Controls.Add(this.InlineReplyRibbonGroup);
            this.ExplorerRibbonInlineReplyTab.Id = "ExplorerRibbonInlineReplyTab";
            this.ExplorerRibbonInlineReplyTab.IdMso = "TabComposeTools";
            this.ExplorerRibbonInlineReplyTab.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            // 
            // InlineReplyRibbonGroup
            // 
            this.InlineReplyRibbonGroup.Caption = "Elvilia";
            this.InlineReplyRibbonGroup.Controls.Add(this.StartActivationInlineReplyButton);
            this.InlineReplyRibbonGroup.Controls.Add(this.PurchaseInlineReplyButton);
            this.InlineReplyRibbonGroup.Controls.Add(this.TrackInlineReplyToggleButton);
            this.InlineReplyRibbonGroup.Controls.Add(this.LogToSalesforceInlineReplyToggleButton);
            this.InlineReplyRibbonGroup.Controls.Add(this.TrackedFileInlineReplyButton);
            this.InlineReplyRibbonGroup.Controls.Add(this.TrackedLinkInlineReplyButton);
            this.InlineReplyRibbonGroup.Controls.Add(this.TemplatesInlineReplyButton);
            this.InlineReplyRibbonGroup.Controls.Add(this.InsertAvailabilityInlineReplyButton);
            this.InlineReplyRibbonGroup.Controls.Add(this.ConnectSalesforceInlineReplyButton);
            this.InlineReplyRibbonGroup.Id = "InlineReplyRibbonGroup";
            this.InlineReplyRibbonGroup.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.InlineReplyRibbonGroup.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.ElviliaRibbonGroup_PropertyChanging);
            // 
            // StartActivationInlineReplyButton
            // 
            this.StartActivationInlineReplyButton.Caption = "Activate Elvilia";
            this.StartActivationInlineReplyButton.Glyph = ((System.Drawing.Image)(resources.GetObject("StartActivationInlineReplyButton.Glyph")));
            this.StartActivationInlineReplyButton.Id = "StartActivationInlineReplyButton";
            this.StartActivationInlineReplyButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.StartActivationInlineReplyButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.StartActivationInlineReplyButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.StartActivationButton_OnClick);
            this.StartActivationInlineReplyButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.StartActivationButton_PropertyChanging);
            // 
            // PurchaseInlineReplyButton
            // 
            this.PurchaseInlineReplyButton.Caption = "Upgrade";
            this.PurchaseInlineReplyButton.Glyph = ((System.Drawing.Image)(resources.GetObject("PurchaseInlineReplyButton.Glyph")));
            this.PurchaseInlineReplyButton.Id = "PurchaseInlineReplyButton";
            this.PurchaseInlineReplyButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.PurchaseInlineReplyButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.PurchaseInlineReplyButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.PurchaseButton_OnClick);
            this.PurchaseInlineReplyButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.PurchaseButton_PropertyChanging);
            // 
            // TrackInlineReplyToggleButton
            // 
            this.TrackInlineReplyToggleButton.Caption = "Track";
            this.TrackInlineReplyToggleButton.Glyph = ((System.Drawing.Image)(resources.GetObject("TrackInlineReplyToggleButton.Glyph")));
            this.TrackInlineReplyToggleButton.Id = "TrackInlineReplyToggleButton";
            this.TrackInlineReplyToggleButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.TrackInlineReplyToggleButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.TrackInlineReplyToggleButton.ToggleButton = true;
            this.TrackInlineReplyToggleButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.TrackToggleButton_OnClick);
            this.TrackInlineReplyToggleButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.TrackToggleButton_PropertyChanging);
            // 
            // LogToSalesforceInlineReplyToggleButton
            // 
            this.LogToSalesforceInlineReplyToggleButton.Caption = "Log to Salesforce";
            this.LogToSalesforceInlineReplyToggleButton.Glyph = ((System.Drawing.Image)(resources.GetObject("LogToSalesforceInlineReplyToggleButton.Glyph")));
            this.LogToSalesforceInlineReplyToggleButton.Id = "LogToSalesforceInlineReplyToggleButton";
            this.LogToSalesforceInlineReplyToggleButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.LogToSalesforceInlineReplyToggleButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.LogToSalesforceInlineReplyToggleButton.ToggleButton = true;
            this.LogToSalesforceInlineReplyToggleButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.LogToSalesforceToggleButton_OnClick);
            this.LogToSalesforceInlineReplyToggleButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.LogToSalesforceToggleButton_PropertyChanging);
            // 
            // TrackedFileInlineReplyButton
            // 
            this.TrackedFileInlineReplyButton.Caption = "Tracked File";
            this.TrackedFileInlineReplyButton.Glyph = ((System.Drawing.Image)(resources.GetObject("TrackedFileInlineReplyButton.Glyph")));
            this.TrackedFileInlineReplyButton.Id = "TrackedFileInlineReplyButton";
            this.TrackedFileInlineReplyButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.TrackedFileInlineReplyButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.TrackedFileInlineReplyButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.TrackedFileButton_OnClick);
            this.TrackedFileInlineReplyButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.TrackedFileButton_PropertyChanging);
            // 
            // TrackedLinkInlineReplyButton
            // 
            this.TrackedLinkInlineReplyButton.Caption = "Tracked Link";
            this.TrackedLinkInlineReplyButton.Glyph = ((System.Drawing.Image)(resources.GetObject("TrackedLinkInlineReplyButton.Glyph")));
            this.TrackedLinkInlineReplyButton.Id = "TrackedLinkInlineReplyButton";
            this.TrackedLinkInlineReplyButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.TrackedLinkInlineReplyButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.TrackedLinkInlineReplyButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.TrackedLinkButton_OnClick);
            this.TrackedLinkInlineReplyButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.TrackedLinkButton_PropertyChanging);
            // 
            // TemplatesInlineReplyButton
            // 
            this.TemplatesInlineReplyButton.Caption = "Templates";
            this.TemplatesInlineReplyButton.Glyph = ((System.Drawing.Image)(resources.GetObject("TemplatesInlineReplyButton.Glyph")));
            this.TemplatesInlineReplyButton.Id = "TemplatesInlineReplyButton";
            this.TemplatesInlineReplyButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.TemplatesInlineReplyButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.TemplatesInlineReplyButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.TemplatesButton_OnClick);
            this.TemplatesInlineReplyButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.TemplatesButton_PropertyChanging);
            // 
            // InsertAvailabilityInlineReplyButton
            // 
            this.InsertAvailabilityInlineReplyButton.Caption = "Insert Availability";
            this.InsertAvailabilityInlineReplyButton.Glyph = ((System.Drawing.Image)(resources.GetObject("InsertAvailabilityInlineReplyButton.Glyph")));
            this.InsertAvailabilityInlineReplyButton.Id = "InsertAvailabilityInlineReplyButton";
            this.InsertAvailabilityInlineReplyButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.InsertAvailabilityInlineReplyButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.InsertAvailabilityInlineReplyButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.InsertAvailabilityButton_OnClick);
            this.InsertAvailabilityInlineReplyButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.InsertAvailabilityButton_PropertyChanging);
            // 
            // ConnectSalesforceInlineReplyButton
            // 
            this.ConnectSalesforceInlineReplyButton.Caption = "Connect Salesforce";
            this.ConnectSalesforceInlineReplyButton.Glyph = ((System.Drawing.Image)(resources.GetObject("ConnectSalesforceInlineReplyButton.Glyph")));
            this.ConnectSalesforceInlineReplyButton.Id = "ConnectSalesforceInlineReplyButton";
            this.ConnectSalesforceInlineReplyButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ConnectSalesforceInlineReplyButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.ConnectSalesforceInlineReplyButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ConnectSalesforceButton_OnClick);
            this.ConnectSalesforceInlineReplyButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.ConnectSalesforceButton_PropertyChanging);
            // 
            // MailComposeRibbonTab
            // 
            this.MailComposeRibbonTab.Caption = "Message";
            this.MailComposeRibbonTab.Controls.Add(this.MailComposeRibbonGroup);
            this.MailComposeRibbonTab.Id = "MailComposeRibbonTab";
            this.MailComposeRibbonTab.IdMso = "TabNewMailMessage";
            this.MailComposeRibbonTab.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose;
            // 
            // MailComposeRibbonGroup
            // 
            this.MailComposeRibbonGroup.Caption = "Elvilia";
            this.MailComposeRibbonGroup.Controls.Add(this.StartActivationComposerButton);
            this.MailComposeRibbonGroup.Controls.Add(this.PurchaseComposerButton);
            this.MailComposeRibbonGroup.Controls.Add(this.TrackToggleButton);
            this.MailComposeRibbonGroup.Controls.Add(this.LogToSalesforceComposerToggleButton);
            this.MailComposeRibbonGroup.Controls.Add(this.TrackedFileButton);
            this.MailComposeRibbonGroup.Controls.Add(this.TrackedLinkButton);
            this.MailComposeRibbonGroup.Controls.Add(this.TemplatesButton);
            this.MailComposeRibbonGroup.Controls.Add(this.InsertAvailabilityButton);
            this.MailComposeRibbonGroup.Controls.Add(this.ConnectSalesforceComposerButton);
            this.MailComposeRibbonGroup.Id = "MailComposeRibbonGroup";
            this.MailComposeRibbonGroup.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.MailComposeRibbonGroup.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.ElviliaRibbonGroup_PropertyChanging);
            // 
            // StartActivationComposerButton
            // 
            this.StartActivationComposerButton.Caption = "Activate Elvilia";
            this.StartActivationComposerButton.Glyph = ((System.Drawing.Image)(resources.GetObject("StartActivationComposerButton.Glyph")));
            this.StartActivationComposerButton.Id = "StartActivationComposerButton";
            this.StartActivationComposerButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.StartActivationComposerButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.StartActivationComposerButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.StartActivationButton_OnClick);
            this.StartActivationComposerButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.StartActivationButton_PropertyChanging);
            // 
            // PurchaseComposerButton
            // 
            this.PurchaseComposerButton.Caption = "Upgrade";
            this.PurchaseComposerButton.Glyph = ((System.Drawing.Image)(resources.GetObject("PurchaseComposerButton.Glyph")));
            this.PurchaseComposerButton.Id = "PurchaseComposerButton";
            this.PurchaseComposerButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.PurchaseComposerButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.PurchaseComposerButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.PurchaseButton_OnClick);
            this.PurchaseComposerButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.PurchaseButton_PropertyChanging);
            // 
            // TrackToggleButton
            // 
            this.TrackToggleButton.Caption = "Track";
            this.TrackToggleButton.Glyph = ((System.Drawing.Image)(resources.GetObject("TrackToggleButton.Glyph")));
            this.TrackToggleButton.Id = "TrackToggleButton";
            this.TrackToggleButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.TrackToggleButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.TrackToggleButton.ToggleButton = true;
            this.TrackToggleButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.TrackToggleButton_OnClick);
            this.TrackToggleButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.TrackToggleButton_PropertyChanging);
            // 
            // LogToSalesforceComposerToggleButton
            // 
            this.LogToSalesforceComposerToggleButton.Caption = "Log to Salesforce";
            this.LogToSalesforceComposerToggleButton.Glyph = ((System.Drawing.Image)(resources.GetObject("LogToSalesforceComposerToggleButton.Glyph")));
            this.LogToSalesforceComposerToggleButton.Id = "LogToSalesforceComposerToggleButton";
            this.LogToSalesforceComposerToggleButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.LogToSalesforceComposerToggleButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.LogToSalesforceComposerToggleButton.ToggleButton = true;
            this.LogToSalesforceComposerToggleButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.LogToSalesforceToggleButton_OnClick);
            this.LogToSalesforceComposerToggleButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.LogToSalesforceToggleButton_PropertyChanging);
            // 
            // TrackedFileButton
            // 
            this.TrackedFileButton.Caption = "Tracked File";
            this.TrackedFileButton.Glyph = ((System.Drawing.Image)(resources.GetObject("TrackedFileButton.Glyph")));
            this.TrackedFileButton.Id = "TrackedFileButton";
            this.TrackedFileButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.TrackedFileButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.TrackedFileButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.TrackedFileButton_OnClick);
            this.TrackedFileButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.TrackedFileButton_PropertyChanging);
            // 
            // TrackedLinkButton
            // 
            this.TrackedLinkButton.Caption = "Tracked Link";
            this.TrackedLinkButton.Glyph = ((System.Drawing.Image)(resources.GetObject("TrackedLinkButton.Glyph")));
            this.TrackedLinkButton.Id = "TrackedLinkButton";
            this.TrackedLinkButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.TrackedLinkButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.TrackedLinkButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.TrackedLinkButton_OnClick);
            this.TrackedLinkButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.TrackedLinkButton_PropertyChanging);
            // 
            // TemplatesButton
            // 
            this.TemplatesButton.Caption = "Templates";
            this.TemplatesButton.Glyph = ((System.Drawing.Image)(resources.GetObject("TemplatesButton.Glyph")));
            this.TemplatesButton.Id = "TemplatesButton";
            this.TemplatesButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.TemplatesButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.TemplatesButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.TemplatesButton_OnClick);
            this.TemplatesButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.TemplatesButton_PropertyChanging);
            // 
            // InsertAvailabilityButton
            // 
            this.InsertAvailabilityButton.Caption = "Insert Availability";
            this.InsertAvailabilityButton.Glyph = ((System.Drawing.Image)(resources.GetObject("InsertAvailabilityButton.Glyph")));
            this.InsertAvailabilityButton.Id = "InsertAvailabilityButton";
            this.InsertAvailabilityButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.InsertAvailabilityButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.InsertAvailabilityButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.InsertAvailabilityButton_OnClick);
            this.InsertAvailabilityButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.InsertAvailabilityButton_PropertyChanging);
            // 
            // ConnectSalesforceComposerButton
            // 
            this.ConnectSalesforceComposerButton.Caption = "Connect Salesforce";
            this.ConnectSalesforceComposerButton.Glyph = ((System.Drawing.Image)(resources.GetObject("ConnectSalesforceComposerButton.Glyph")));
            this.ConnectSalesforceComposerButton.Id = "ConnectSalesforceComposerButton";
            this.ConnectSalesforceComposerButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ConnectSalesforceComposerButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.ConnectSalesforceComposerButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ConnectSalesforceButton_OnClick);
            this.ConnectSalesforceComposerButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.ConnectSalesforceButton_PropertyChanging);
            // 
            // MailReadRibbonTab
            // 
            this.MailReadRibbonTab.Caption = "Message";
            this.MailReadRibbonTab.Controls.Add(this.MailReadRibbonGroup);
            this.MailReadRibbonTab.Id = "MailReadRibbonTab";
            this.MailReadRibbonTab.IdMso = "TabReadMessage";
            this.MailReadRibbonTab.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead;
            // 
            // MailReadRibbonGroup
            // 
            this.MailReadRibbonGroup.Caption = "Elvilia";
            this.MailReadRibbonGroup.Controls.Add(this.StartActivationReadButton);
            this.MailReadRibbonGroup.Controls.Add(this.PurchaseReadButton);
            this.MailReadRibbonGroup.Controls.Add(this.LogToSalesforceReadButton);
            this.MailReadRibbonGroup.Controls.Add(this.ConnectSalesforceReadButton);
            this.MailReadRibbonGroup.Id = "MailReadRibbonGroup";
            this.MailReadRibbonGroup.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.MailReadRibbonGroup.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.ElviliaRibbonGroup_PropertyChanging);
            // 
            // StartActivationReadButton
            // 
            this.StartActivationReadButton.Caption = "Activate Elvilia";
            this.StartActivationReadButton.Glyph = ((System.Drawing.Image)(resources.GetObject("StartActivationReadButton.Glyph")));
            this.StartActivationReadButton.Id = "StartActivationReadButton";
            this.StartActivationReadButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.StartActivationReadButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.StartActivationReadButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.StartActivationButton_OnClick);
            this.StartActivationReadButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.StartActivationButton_PropertyChanging);
            // 
            // PurchaseReadButton
            // 
            this.PurchaseReadButton.Caption = "Upgrade";
            this.PurchaseReadButton.Glyph = ((System.Drawing.Image)(resources.GetObject("PurchaseReadButton.Glyph")));
            this.PurchaseReadButton.Id = "PurchaseReadButton";
            this.PurchaseReadButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.PurchaseReadButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.PurchaseReadButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.PurchaseButton_OnClick);
            this.PurchaseReadButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.PurchaseButton_PropertyChanging);
            // 
            // LogToSalesforceReadButton
            // 
            this.LogToSalesforceReadButton.Caption = "Log to Salesforce";
            this.LogToSalesforceReadButton.Glyph = ((System.Drawing.Image)(resources.GetObject("LogToSalesforceReadButton.Glyph")));
            this.LogToSalesforceReadButton.Id = "LogToSalesforceReadButton";
            this.LogToSalesforceReadButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.LogToSalesforceReadButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.LogToSalesforceReadButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.LogToSalesforceReadButton_OnClick);
            this.LogToSalesforceReadButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.LogToSalesforceReadButton_PropertyChanging);
            // 
            // ConnectSalesforceReadButton
            // 
            this.ConnectSalesforceReadButton.Caption = "Connect Salesforce";
            this.ConnectSalesforceReadButton.Glyph = ((System.Drawing.Image)(resources.GetObject("ConnectSalesforceReadButton.Glyph")));
            this.ConnectSalesforceReadButton.Id = "ConnectSalesforceReadButton";
            this.ConnectSalesforceReadButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ConnectSalesforceReadButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.ConnectSalesforceReadButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ConnectSalesforceButton_OnClick);
            this.ConnectSalesforceReadButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.ConnectSalesforceButton_PropertyChanging);
            // 
            // AppointmentRibbonTab
            // 
            this.AppointmentRibbonTab.Caption = "Appointment";
            this.AppointmentRibbonTab.Controls.Add(this.AppointmentRibbonGroup);
            this.AppointmentRibbonTab.Id = "AppointmentRibbonTab";
            this.AppointmentRibbonTab.IdMso = "TabAppointment";
            this.AppointmentRibbonTab.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookAppointment;
            // 
            // AppointmentRibbonGroup
            // 
            this.AppointmentRibbonGroup.Caption = "Elvilia";
            this.AppointmentRibbonGroup.Controls.Add(this.CalendarSyncToggleButton);
            this.AppointmentRibbonGroup.Controls.Add(this.TemplatesAppointmentButton);
            this.AppointmentRibbonGroup.Id = "AppointmentRibbonGroup";
            this.AppointmentRibbonGroup.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.AppointmentRibbonGroup.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.AppointmentRibbonGroup_PropertyChanging);
            // 
            // CalendarSyncToggleButton
            // 
            this.CalendarSyncToggleButton.Caption = "Sync to Salesforce";
            this.CalendarSyncToggleButton.Glyph = ((System.Drawing.Image)(resources.GetObject("CalendarSyncToggleButton.Glyph")));
            this.CalendarSyncToggleButton.Id = "CalendarSyncToggleButton";
            this.CalendarSyncToggleButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.CalendarSyncToggleButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.CalendarSyncToggleButton.ToggleButton = true;
            this.CalendarSyncToggleButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.CalendarSyncToggleButton_OnClick);
            this.CalendarSyncToggleButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.CalendarSyncToggleButton_PropertyChanging);
            // 
            // TemplatesAppointmentButton
            // 
            this.TemplatesAppointmentButton.Caption = "Templates";
            this.TemplatesAppointmentButton.Glyph = ((System.Drawing.Image)(resources.GetObject("TemplatesAppointmentButton.Glyph")));
            this.TemplatesAppointmentButton.Id = "TemplatesAppointmentRibbonButton";
            this.TemplatesAppointmentButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.TemplatesAppointmentButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.TemplatesAppointmentButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.AppointmentTemplatesButton_OnClick);
            this.TemplatesAppointmentButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.TemplatesButton_PropertyChanging);
            // 
            // MessageFormatHTMLCommand
            // 
            this.MessageFormatHTMLCommand.Id = "MessageFormatHTMLCommand";
            this.MessageFormatHTMLCommand.IdMso = "MessageFormatHtml";
            this.MessageFormatHTMLCommand.ActionTarget = AddinExpress.MSO.ADXRibbonCommandTarget.ToggleButton;
            this.MessageFormatHTMLCommand.OnAction += new AddinExpress.MSO.ADXRibbonCommandOnAction_EventHandler(this.MessageFormatHTMLCommand_OnAction);
            // 
            // MessageFormatPlainTextCommand
            // 
            this.MessageFormatPlainTextCommand.Id = "MessageFormatPlainTextCommand";
            this.MessageFormatPlainTextCommand.IdMso = "MessageFormatPlainText";
            this.MessageFormatPlainTextCommand.ActionTarget = AddinExpress.MSO.ADXRibbonCommandTarget.ToggleButton;
            this.MessageFormatPlainTextCommand.OnAction += new AddinExpress.MSO.ADXRibbonCommandOnAction_EventHandler(this.MessageFormatPlainTextCommand_OnAction);
            // 
            // MessageFormatRichTextCommand
            // 
            this.MessageFormatRichTextCommand.Id = "MessageFormatRichTextCommand";
            this.MessageFormatRichTextCommand.IdMso = "MessageFormatRichText";
            this.MessageFormatRichTextCommand.ActionTarget = AddinExpress.MSO.ADXRibbonCommandTarget.ToggleButton;
            this.MessageFormatRichTextCommand.OnAction += new AddinExpress.MSO.ADXRibbonCommandOnAction_EventHandler(this.MessageFormatRichTextCommand_OnAction);
            // 
            // OutlookAppEvents
            // 
            this.OutlookAppEvents.ItemSend += new AddinExpress.MSO.ADXOlItemSend_EventHandler(this.OnItemSend);
            // 
            // FormsManager
            // 
            this.FormsManager.Items.Add(this.UnifiedSidebarItem);
            this.FormsManager.Items.Add(this.GeneralNotificationBarItem);
            this.FormsManager.Items.Add(this.OfflineNotificationBarItem);
            this.FormsManager.Items.Add(this.CalendarSyncItem);
            this.FormsManager.OnError += new AddinExpress.OL.ADXOlFormsManager.Error_EventHandler(this.FormsManager_OnError);
            this.FormsManager.SetOwner(this);
            // 
            // UnifiedSidebarItem
            // 
            this.UnifiedSidebarItem.FormClassName = "Elvilia.Office.Outlook.Addin.Presentation.UnifiedSidebarForm";
            this.UnifiedSidebarItem.ExplorerLayout = AddinExpress.OL.ADXOlExplorerLayout.DockRight;
            this.UnifiedSidebarItem.ExplorerItemTypes = AddinExpress.OL.ADXOlItemTypes.olMailItem;
            this.UnifiedSidebarItem.CloseButton = true;
            this.UnifiedSidebarItem.Enabled = false;
            // 
            // GeneralNotificationBarItem
            // 
            this.GeneralNotificationBarItem.FormClassName = "Elvilia.Office.Outlook.Addin.Presentation.GeneralNotificationBar";
            this.GeneralNotificationBarItem.ExplorerLayout = AddinExpress.OL.ADXOlExplorerLayout.TopSubpane;
            this.GeneralNotificationBarItem.InspectorLayout = AddinExpress.OL.ADXOlInspectorLayout.TopSubpane;
            this.GeneralNotificationBarItem.InspectorItemTypes = AddinExpress.OL.ADXOlItemTypes.olMailItem;
            // 
            // OfflineNotificationBarItem
            // 
            this.OfflineNotificationBarItem.FormClassName = "Elvilia.Office.Outlook.Addin.Presentation.OfflineNotificationBar";
            this.OfflineNotificationBarItem.ExplorerLayout = AddinExpress.OL.ADXOlExplorerLayout.TopSubpane;
            this.OfflineNotificationBarItem.InspectorLayout = AddinExpress.OL.ADXOlInspectorLayout.TopSubpane;
            this.OfflineNotificationBarItem.InspectorItemTypes = AddinExpress.OL.ADXOlItemTypes.olMailItem;
            // 
            // CalendarSyncItem
            // 
            this.CalendarSyncItem.FormClassName = "Elvilia.Office.Outlook.Addin.Presentation.CalendarSyncForm";
            this.CalendarSyncItem.InspectorLayout = AddinExpress.OL.ADXOlInspectorLayout.BottomSubpane;
            this.CalendarSyncItem.InspectorItemTypes = AddinExpress.OL.ADXOlItemTypes.olAppointmentItem;
            // 
            // ElviliaAddinModule
            // 
            this.AddinName = "Elvilia for Outlook";
            this.Description = "Email tracking, templates and Salesforce for Outlook";
            this.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
            this.AddinStartupComplete += new AddinExpress.MSO.ADXEvents_EventHandler(this.ElviliaAddinModule_AddinStartupComplete);
            this.AddinBeginShutdown += new AddinExpress.MSO.ADXEvents_EventHandler(this.ElviliaAddinModule_AddinBeginShutdown);
            this.OnError += new AddinExpress.MSO.ADXError_EventHandler(this.ElviliaAddinModule_OnError);
            this.OnRibbonBeforeLoad += new AddinExpress.MSO.ADXRibbonBeforeLoad_EventHandler(this.ElviliaAddinModule_OnRibbonBeforeLoad);
            this.OnRibbonLoaded += new AddinExpress.MSO.ADXRibbonLoaded_EventHandler(this.ElviliaAddinModule_OnRibbonLoaded);

        }

        #endregion
    }
}
