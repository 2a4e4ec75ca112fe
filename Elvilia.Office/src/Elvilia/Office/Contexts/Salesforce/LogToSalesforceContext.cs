/*
 * Sends a completed-task record built from an RDOMail to a Salesforce browser view. Execute picks
 * the path by browser type. A window is navigated with form-posted data and then shown. A sidebar
 * is navigated the same way when LoadApp is set. Otherwise the loaded page gets the data through a
 * postMessage script call. Both paths build the same CreateTask from the sent date, a contact
 * address, the body and the subject.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Ninject.Extensions.Logging;
using Redemption;
using Elvilia.Config;
using Elvilia.Contexts;
using Elvilia.Data.Settings;
using Elvilia.Extensions;
using Elvilia.Office.Helpers;
using Elvilia.Presentation;

namespace Elvilia.Office.Contexts.Salesforce
{
	public class LogToSalesforceContext : ContextBase
	{
		public bool LoadApp { get; set; }
		public IBrowserBase LogToSalesforceBrowser { get; set; }
		public RDOMail RDOMail { get; set; }

		public override void Execute()
		{
			RDOMail.ThrowInvalidOperationIfNull("RDOMail");
			LogToSalesforceBrowser.ThrowInvalidOperationIfNull("LogToSalesforceBrowser");
			
			if (LogToSalesforceBrowser is IBrowserWindow)
			{
				CreateTaskInWindow();
				return;
			}

			CreateTaskInSidebar();
		}

		private void CreateTaskInSidebar()
		{
			if (LoadApp)
			{
				NavigateToCreateTask();
				return;
			}

			var postData = GetPostDataToPostMessage();
			LogToSalesforceBrowser.Execute("postMessage", postData, "*");
		}

		private void CreateTaskInWindow()
		{
			NavigateToCreateTask();
			((IBrowserWindow)LogToSalesforceBrowser).Show();
		}

		private void NavigateToCreateTask()
		{
			var postData = GetPostDataBytes();
			var httpHeaders = new System.Collections.Specialized.NameValueCollection
				{
					{ "AUTHORIZATION", string.Format("Bearer {0}", SettingsManager.Instance.User.OAuth.AccessToken) },
					{ "Content-Type", "application/x-www-form-urlencoded" }
				};
			var navUriString = UrlConfig.SalesforceSidebarUrl + "#create-message-task";

			LogToSalesforceBrowser.Navigate(navUriString, postData, httpHeaders);
		}

		public byte[] GetPostDataBytes()
		{
			var createTask = GetCreateTask();
			// The JSON is URI-escaped twice for the form field. For example, a space becomes %20
			// and then %2520.
			var postVariables = "createTask=" + Uri.EscapeDataString(Uri.EscapeDataString(JsonConvert.SerializeObject(createTask)));

			return System.Text.Encoding.UTF8.GetBytes(postVariables);
		}

		public string GetPostDataToPostMessage()
		{
			var message = new MessageData
				{
					CreateTask = GetCreateTask()
				};
			
			var jsonSettings = new JsonSerializerSettings
				{
					StringEscapeHandling = StringEscapeHandling.EscapeHtml
				};

			return Uri.EscapeDataString(JsonConvert.SerializeObject(message, Formatting.None, jsonSettings));
		}

		private CreateTask GetCreateTask()
		{
			// This is checked again here because the public GetPostData methods can be called
			// without going through Execute.
			RDOMail.ThrowInvalidOperationIfNull("RDOMail was null.");
			// The date text uses an abbreviated month, a two-digit day and a four-digit year, in
			// the current culture's names.
			return new CreateTask
				{
					ActivityDate = RDOMail.SentOn.ToString("MMM dd, yyyy"),
					ContactEmail = GetCreateTaskContact(RDOMail),
					Description = RDOMail.Body,
					Subject = "Message Sync: " + RDOMail.Subject
				};
		}

		/// <summary>
		/// If the user sent the mail (compared without case), the contact is the first recipient
		/// whose address differs from the user's. If no such recipient exists, or someone else sent
		/// it, the sender's address is used.
		/// </summary>
		private string GetCreateTaskContact(Redemption.IRDOMail rdoMail)
		{
			var sender = rdoMail.Sender;
			sender.ThrowInvalidOperationIfNull("rdoMail.Sender was null");
			var senderEmail = sender.SMTPAddress;

			var userEmail = SettingsManager.Instance.User.Email;
			if (String.Equals(senderEmail, userEmail, StringComparison.OrdinalIgnoreCase))
			{
				var recipients = rdoMail.Recipients.Cast<IRDORecipient>().Select(r => r.SMTPAddress);
				var contactEmail = recipients.FirstOrDefault(e => !String.Equals(e, userEmail, StringComparison.OrdinalIgnoreCase));

				if (contactEmail != null)
				{
					return contactEmail;
				}
			}

			return senderEmail;
		}

		private class MessageData
		{
			[JsonProperty("createTask")]
			public CreateTask CreateTask { get; set; }
		}

		/// <summary>
		/// This type has no JsonProperty names, so its properties serialize under their C# names,
		/// including the fixed Status.
		/// </summary>
		public class CreateTask
		{
			public string ContactEmail { get; set; }
			public string Subject { get; set; }
			public string ActivityDate { get; set; }
			public string Description { get; set; }

			public string Status
			{
				get { return "Completed"; }
			}
		}
	}
}
