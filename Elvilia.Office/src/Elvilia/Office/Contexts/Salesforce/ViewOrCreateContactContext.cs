/*
 * Passes the participants of an RDOMail and a start timestamp to a Salesforce sidebar browser.
 * When LoadApp is set, it navigates to the sidebar URL with a form-encoded POST and a bearer
 * header. Otherwise it hands JSON to the loaded page through a postMessage call and logs failures
 * instead of throwing them. Both payloads read CurrentDateTime, which is fixed on first read, so
 * repeated calls report the same start time.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Ninject.Extensions.Logging;
using Redemption;
using Elvilia.Config;
using Elvilia.Contexts;
using Elvilia.Extensions;
using Elvilia.Office.Extensions;
using Elvilia.Office.Helpers;
using Elvilia.Presentation;

namespace Elvilia.Office.Contexts.Salesforce
{
	public class ViewOrCreateContactContext : ContextBase
	{
		private const string From = "from";
		private const string StartTime = "startTime";
		private const string PushySidebarEnabled = "pushySidebarEnabled";
		private System.DateTime? _currentDateTime;

		public IBrowserBase SalesforceBrowser { get; set; }

		public RDOMail RDOMail { get; set; }

		public string AccessToken { get; set; }

		public System.DateTime CurrentDateTime
		{
		    // The first read stores the local time. Every later read on this instance returns that
		    // same value.
		    get { return _currentDateTime ?? (_currentDateTime = System.DateTime.Now).Value; }
		}

		public bool LoadApp { get; set; }

		public override void Execute()
		{
			SalesforceBrowser.ThrowInvalidOperationIfNull("SalesforceBrowser cannot be null.");

			LoadContactPage();
		}

		public byte[] GetPostDataBytes()
		{
			if (RDOMail == null)
			{
				// With no mail, the POST body is a single zero byte rather than an empty array.
				return new byte[1];
			}

			var fromJson = JsonConvert.SerializeObject(GetMessageParticipants());
			fromJson = System.Uri.EscapeDataString(fromJson);
			const string pushySidebarEnabled = "true";
			var formFields = new System.Collections.Specialized.NameValueCollection
				{
					{ From, fromJson },
					{ StartTime, CurrentDateTime.UnixTimestampMillis().ToString() },
					{ PushySidebarEnabled, pushySidebarEnabled }
				};
			return System.Text.Encoding.UTF8.GetBytes(formFields.ToQueryString());
		}

		public string GetPostDataToPostMessage()
		{
			var messageData = new MessageData
				{
					Participants = GetMessageParticipants(),
					StartTime = CurrentDateTime.UnixTimestampMillis()
				};

			var jsonSettings = new JsonSerializerSettings
				{
					StringEscapeHandling = StringEscapeHandling.EscapeHtml
				};

			// Unlike the form path, this JSON is returned without URI escaping.
			return JsonConvert.SerializeObject(messageData, Formatting.None, jsonSettings);
		}

		public void LoadContactPage()
		{
			if (LoadApp)
			{
				var postData = GetPostDataBytes();
				var navUrl = string.Format("{0}?hasTelephony=true", UrlConfig.SalesforceSidebarUrl);
				var headers = new System.Collections.Specialized.NameValueCollection
					{
						{ System.Net.HttpRequestHeader.Authorization.ToString(), string.Format("Bearer {0}", AccessToken) },
						{ "Content-Type", "application/x-www-form-urlencoded" }
					};

				SalesforceBrowser.Navigate(navUrl, postData, headers);
				return;
			}

			// Only the postMessage path is guarded. Exceptions from navigation in the LoadApp
			// branch reach the caller.
			try
			{
				var postData = GetPostDataToPostMessage();
				SalesforceBrowser.Execute("postMessage", postData, "*");
			}
			catch (System.Runtime.InteropServices.COMException ex)
			{
				// Log as warning if it's a MAPI error; keep as error otherwise
				if (MapiHelper.IsMapiNetworkError(ex))
					Logger.Warn(ex);
				else
					Logger.Error(ex);
			}
			catch (System.Exception ex)
			{
				Logger.Error(ex);
			}
		}

		public MessageParticipant[] GetMessageParticipants()
		{
			var participants = new Dictionary<string, MessageParticipant>();

			var sender = RDOMail.Sender;
			if (sender != null)
			{
				var senderEmail = sender.SMTPAddress;
				if (!string.IsNullOrWhiteSpace(senderEmail))
				{
					var participant = new MessageParticipant
						{
							Email = senderEmail,
							Name = sender.Name
						};
					// The sender is added first. Recipients whose address is already a key are
					// skipped. Keys compare with case, so "A@x" and "a@x" both stay.
					participants.Add(senderEmail, participant);
				}
			}

			foreach (RDORecipient recipient in RDOMail.Recipients)
			{
				var email = recipient.GetEmailAddress();
				if (!string.IsNullOrWhiteSpace(email) && !participants.ContainsKey(email))
				{
					var participant = new MessageParticipant
						{
							Email = email,
							Name = recipient.Name
						};

					participants.Add(email, participant);
				}
			}

			return participants.Values.ToArray();
		}

		public class MessageParticipant
		{
			[JsonProperty("email")]
			public string Email;
			[JsonProperty("name")]
			public string Name;
		}

		private class MessageData
		{
			/// <summary>
			/// This holds the value from UnixTimestampMillis for CurrentDateTime, serialized as
			/// "startTime".
			/// </summary>
			[JsonProperty("startTime")]
			public double StartTime;
			
			[JsonProperty("from")]
			public MessageParticipant[] Participants;
		}
	
	}
}
