using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Ninject;
using Ninject.Extensions.Logging;
using Redemption;
using Elvilia.Contexts;
using Elvilia.Extensions;
using Elvilia.Net;
using Elvilia.Office.Extensions;
using Elvilia.Office.Helpers;
using Elvilia.Office.Services;

namespace Elvilia.Office.Contexts.ReplySync
{
	/// <summary>
	/// Scans Exchange mail folders for replies received since the last sync and passes them to
	/// SyncReplyService in ReceivedTime order, at most MaxBatchSize per run.
	/// </summary>
	public class ReplySyncContext : ContextBase
	{
		private readonly List<KeyValuePair<DateTime, RDOMail>> _replyCandidatesToSync =
			new List<KeyValuePair<DateTime, RDOMail>>();

		public LastOperationTimeHelper LastSyncTimeHelper { get; set; }

		[Inject]
		public SyncReplyService SyncReplyService { get; set; }

		[Inject]
		public INetworkStatusManager NetworkStatusManager { get; set; }

		[Inject]
		public Data.Settings.SettingsManager SettingsManager { get; set; }

		[Inject]
		public int MaxBatchSize { get; set; }

		[Inject]
		public Func<IRDOSessionProvider> RDOSessionFactory { get; set; }

		public ExchangeConnected ExchangeConnected { get; set; }
		/// <summary>
		/// The list is static and built once for all instances; ResetFolderEntryIdsToSkip forces it
		/// to be rebuilt on the next run.
		/// </summary>
		public static HashSet<string> FolderEntryIdsToSkip { get; protected set; }
		private static readonly rdoDefaultFolders[] DefaultFoldersToSkip =
		{
			rdoDefaultFolders.olFolderDeletedItems,
			rdoDefaultFolders.olFolderOutbox,
			rdoDefaultFolders.olFolderSentMail,
			rdoDefaultFolders.olFolderCalendar,
			rdoDefaultFolders.olFolderContacts,
			rdoDefaultFolders.olFolderJournal,
			rdoDefaultFolders.olFolderNotes,
			rdoDefaultFolders.olFolderTasks,
			rdoDefaultFolders.olFolderDrafts,
			rdoDefaultFolders.olPublicFoldersAllPublicFolders,
			rdoDefaultFolders.olPublicFoldersFavorites,
			rdoDefaultFolders.olFolderSyncIssues,
			rdoDefaultFolders.olFolderJunk,
			rdoDefaultFolders.olFolderRssSubscriptions,
			rdoDefaultFolders.olFolderToDo,
			rdoDefaultFolders.olFolderManagedEmail,
			rdoDefaultFolders.olFolderSuggestedContacts
		};

		private int _isExecuting;
		private RDOSession _rdoSession;

		#region ContextBase Overrides

		public override void Execute()
		{
			SyncReplyService
				.ThrowInvalidOperationIfNull("SyncReplyService cannot be null.");
			NetworkStatusManager
				.ThrowInvalidOperationIfNull("NetworkStatusManager cannot be null.");
			LastSyncTimeHelper
				.ThrowInvalidOperationIfNull("LastSyncTimeHelper cannot be null.");
			RDOSessionFactory
				.ThrowInvalidOperationIfNull("RDOSessionFactory cannot be null.");

			// This blocks on the connectivity check until it completes.
			var networkStatus = NetworkStatusManager.ForceCheckConnectivity().Result;
			if (networkStatus != Net.NetworkStatus.Online)
			{
				Logger.Info("Network is offline; not attempting reply sync");
				return;
			}

			// When the Graph API is active, this MAPI scan is skipped entirely.
			if (SettingsManager.IsMicrosoftGraphAuthenticated && SettingsManager.GraphApiStatusModel != null && SettingsManager.GraphApiStatusModel.IsActive)
			{
				Logger.Info("User has Graph API access; not attempting reply sync");
				return;
			}

			// attempt to set _isExecuting to 1; returns existing value
			var isExecuting = Interlocked.CompareExchange(ref _isExecuting, 1, 0);

			// Overlapping calls return here instead of scanning at the same time, because they
			// share _rdoSession and the candidate list.
			if (isExecuting != 0)
			{
				Logger.Info("Reply sync already in progress. Skipping this execution.");
				return;
			}

			// This stays MinValue unless SyncReplies returns, so any failure leaves the stored
			// last sync time unchanged and the same window is scanned again.
			var lastSuccessfulScanTime = DateTime.MinValue;

			// wrap everything in a try/finally to ensure _isExecuting always set to 0
			try
			{
				// An exception from the factory propagates after _isExecuting is reset below.
				IRDOSessionProvider rdoSessionProvider = RDOSessionFactory();

				// wrap everything in a try/catch to bail on indeterminate state;
				// exceptions in the foreach loop will be logged and then bail out
				// MAPI errors or indeterminate states will result in an abort
				// and a retry on the next cycle
				try
				{
					_rdoSession = rdoSessionProvider.RDOSession;

					if (_rdoSession.Offline)
					{
						Logger.Info("Exchange NameSpace offline; will not sync replies");
						return;
					}

					ExchangeConnected = ExchangeConnected ?? new ExchangeConnected();

					if (!ExchangeConnected.IsConnected(_rdoSession))
					{
						Logger.Info("ExchangeConnectionMode offline; will not sync replies");
						return;
					}

					if (FolderEntryIdsToSkip == null)
					{
						PopulateFoldersToSkip();
					}

					// The time is taken before the scan starts, so mail that arrives during the
					// scan falls into the next window rather than being skipped.
					var beginScanTime = DateTime.UtcNow.ToUniversalTime();

					// scan "all" folders, identifying reply candidates to sync
					ScanFolders();

					// sync replies
					lastSuccessfulScanTime = SyncReplies(beginScanTime);
				}
				catch (COMException ex)
				{
					// Log as warning if it's a MAPI error; keep as error otherwise
					if (MapiHelper.IsMapiNetworkError(ex))
						Logger.Warn(ex);
					else
						Logger.Error(ex);
				}
				catch (Exception ex)
				{
					Logger.Error(ex);
				}
			}
			finally
			{
				// clear stuff out
				_replyCandidatesToSync.Clear();

				// reset time of last query sync
				if (lastSuccessfulScanTime > DateTime.MinValue)
				{
					LastSyncTimeHelper
						.UpdateLastOperationTime(lastSuccessfulScanTime);
				}

				_rdoSession = null;

				// release semaphore for next run
				Interlocked.Exchange(ref _isExecuting, 0);
			}
		}

		#endregion ContextBase Overrides

		/// <summary>
		/// Only Exchange accounts cast to RDOExchangeAccount are processed, and within them only
		/// stores whose kind is an Exchange store.
		/// </summary>
		private void OperateOnExchangeStores(Action<IRDOStore> operation)
		{
			foreach (IRDOAccount account in _rdoSession.Accounts)
			{
				if (!account.IsExchange)
				{
					Logger.Info("Non-Exchange account; skipping. Account name: " + account.Name);
					continue;
				}

				Logger.Info("Found Exchange account for reply sync: " + account.Name);
				var rdoAccount = account as RDOExchangeAccount;
				if (rdoAccount == null)
				{
					Logger.Info("Non-Exchange account; skipping. Account name: " + account.Name);
					continue;
				}

				foreach (IRDOStore store in rdoAccount.AllStores)
				{
					if (!store.StoreKind.IsExchangeStore())
					{
						Logger.Info("Non-Exchange store in Exchange account; skipping. Store name: " + store.Name);
						continue;
					}

					Logger.Info("Operating on Exchange store: " + store.Name);
					operation(store);
				}
			}
		}

		private void PopulateFoldersToSkip()
		{
			Logger.Info("Populating folders to skip for reply sync");

			FolderEntryIdsToSkip = new HashSet<string>();
			OperateOnExchangeStores(store =>
			{
				// populate EntryIDs of any default folders we'd like to skip in scan
				foreach (var defaultFolderType in DefaultFoldersToSkip)
				{
					try
					{
						var defaultFolder = store.GetDefaultFolder(defaultFolderType);
						if (defaultFolder != null)
						{
							// EntryIDs are collected from every Exchange store, so each mailbox's
							// own Deleted Items, Sent Mail and other listed folders are skipped.
							FolderEntryIdsToSkip.Add(defaultFolder.EntryID);
						}
					}
					catch (Exception)
					{
						Logger.Info("Exception thrown when looking for default folder: " + defaultFolderType);
					}
				}
			});

			Logger.Info("EntryIDs of folders to skip: " + String.Join(",", FolderEntryIdsToSkip));
		}

		private void ScanFolders()
		{
			// build list of reply candidates as we recurse our way down the folder tree
			var lastSyncTime = LastSyncTimeHelper.CalculateLastOperationTime();

			// if no value was returned, just get anything since the (local) current time
			if (lastSyncTime == DateTime.MinValue)
			{
				// A missing last sync time means the first run picks up only mail received from
				// now on.
				lastSyncTime = DateTime.Now;
			}

			Logger.Info("Syncing replies received on or after {0} UTC", lastSyncTime);
			// The Restrict filter compares against local time, so the UTC value is converted here.
			OperateOnExchangeStores(store => ScanFolders(store.IPMRootFolder.Folders, lastSyncTime.ToLocalTime()));
		}

		// recurse down the folder tree looking for mail items
		private void ScanFolders(RDOFolders folders, DateTime lastSyncTime)
		{
			foreach (RDOFolder folder in folders)
			{
				ScanFolder(folder, lastSyncTime);
			}
		}

		private void ScanFolder(RDOFolder folder, DateTime lastSyncTime)
		{
			try
			{
				if (FolderEntryIdsToSkip.Contains(folder.EntryID))
				{
					return;
				}

				// Subfolders are still scanned even when the folder itself does not hold mail.
				if (folder.DefaultItemType == rdoItemType.olMailItem)
				{
					ScanItemsInFolder(folder, lastSyncTime);
				}

				// recurse on subfolders
				ScanFolders(folder.Folders, lastSyncTime);
			}
			catch (COMException ex)
			{
				// if we hit a MAPI error, bubble up to force early termination
				// we don't want to update lastScanDate and miss messages!
				if (MapiHelper.IsMapiNetworkError(ex))
				{
					throw;
				}

				Logger.Warn(ex);
			}
			catch (Exception ex)
			{
				Logger.Warn(ex);
			}
		}

		private void ScanItemsInFolder(RDOFolder folder, DateTime lastSyncTime)
		{
			try
			{
				var items = folder.Items
					.Restrict("[ReceivedTime] >= '" + lastSyncTime.ToString("yyyy-MM-dd HH:mm:ss") + "'");

				foreach (var item in items)
				{
					var message = item as RDOMail;
					// The message must be sent and must have a conversation depth of at least 1,
					// so original messages that are not replies are ignored.
					if (message == null 
						|| !message.Sent 					// is sent
						|| message.ConversationIndex == null // has conversation index
						|| message.GetConversationDepth() < 1) // is at least one reply deep
						continue;

					// we queue reply candidates by ReceivedTime
					_replyCandidatesToSync.Add(new KeyValuePair<DateTime, RDOMail>(message.ReceivedTime, message));
				}
			}
			catch (COMException ex)
			{
				// if we hit a MAPI error, bubble up to force early termination
				// we don't want to update lastScanDate and miss messages!
				if (MapiHelper.IsMapiNetworkError(ex))
				{
					throw;
				}

				Logger.Warn(ex);
			}
		}

		private DateTime SyncReplies(DateTime beginScanTime)
		{
			// process at most MaxBatchSize candidates at a time, so we don't overload
			// the server and the user's Exchange quota
			var candidateCount = _replyCandidatesToSync.Count;
			DateTime lastProcessedReplyReceivedTime = DateTime.MinValue;
			// When candidates exceed MaxBatchSize, the last processed ReceivedTime becomes the
			// resume point instead of beginScanTime, so the rest are picked up on the next run.
			var breakLoop = candidateCount > MaxBatchSize;
			if (breakLoop)
			{
				Logger.Warn("Found reply candidates count exceeded MaxBatchSize of {0}. Truncating this batch.", MaxBatchSize);
			}

			Logger.Info(string.Format("Syncing {0} replies", candidateCount));
			// Items are sorted oldest first so that a truncated batch leaves only newer items for
			// the next run.
			foreach (var replyCandidate in _replyCandidatesToSync.OrderBy(r => r.Key).Take(MaxBatchSize))
			{
				try
				{
					SyncReplyService.SyncReply(replyCandidate.Value);
				}
				catch (COMException ex)
				{
					// if we hit a MAPI error, bubble up to force early termination
					// we don't want to update lastScanDate and miss messages!
					if (MapiHelper.IsMapiNetworkError(ex))
					{
						Logger.Warn(
							"MAPI network error processing reply candidate. Truncating current sync and resuming on next sync.",
							ex);
						breakLoop = true;
						break;
					}

					// A non-network failure drops that one candidate and still advances the resume
					// time past it.
					Logger.Error("Fatal error processing reply candidate. Discarding.", ex);
				}
				catch (Exception ex)
				{
					Logger.Error("Fatal error processing reply candidate. Discarding.", ex);
				}

				// If the loop stops early, this holds the last processed item; the next Restrict
				// uses ">=", so that item is scanned again.
				lastProcessedReplyReceivedTime = replyCandidate.Key;
			}

			// setting beginScanTime as lastSuccessfulScanTime is optimistic; we've fetched
			// the list already, we'll try to handle all the items and assume we've gotten
			// consensus on the contents at the beginning of the scan
			if (!breakLoop)
			{
				lastProcessedReplyReceivedTime = beginScanTime;
			}

			return lastProcessedReplyReceivedTime;
		}

		public static void ResetFolderEntryIdsToSkip()
		{
			FolderEntryIdsToSkip = null;
		}
	}
}
