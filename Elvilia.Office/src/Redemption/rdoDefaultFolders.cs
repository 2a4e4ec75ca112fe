/*
 * Folder identifiers passed to GetDefaultFolder; each member has an explicit value, and that
 * integer is what crosses to COM.
 */
using System.Runtime.InteropServices;

namespace Redemption
{
    [Guid("0710311C-A3F3-4CF1-9407-87439D38C544")]
    [TypeIdentifier("2d5e2d34-bed5-4b9f-9793-a31e26e6806e", "Redemption.rdoDefaultFolders")]
    public enum rdoDefaultFolders
    {
        olFolderDeletedItems = 3,
        olFolderOutbox = 4,
        olFolderSentMail = 5,
        olFolderInbox = 6,
        olFolderCalendar = 9,
        olFolderContacts = 10,
        olFolderJournal = 11,
        olFolderNotes = 12,
        olFolderTasks = 13,
        olFolderDrafts = 16,
        olPublicFoldersAllPublicFolders = 18,
        olFolderConflicts = 19,
        olFolderSyncIssues = 20,
        olFolderLocalFailures = 21,
        olFolderServerFailures = 22,
        olFolderJunk = 23,
        olFolderRssSubscriptions = 25,
        olFolderToDo = 28,
        olFolderManagedEmail = 29,
        /// <summary>
        /// The values are neither contiguous nor sorted, and 9029 sits before 30, so looping over a
        /// numeric range such as 3 to 30 would hit undefined values like 7 and miss this member.
        /// </summary>
        olPublicFoldersFavorites = 9029,
        olFolderSuggestedContacts = 30
    }
}
