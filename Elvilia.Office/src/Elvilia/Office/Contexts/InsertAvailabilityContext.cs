/*
 * Inserts the given available time ranges, one per line, into an HTML mail at the Word editor's
 * current selection. Inputs and the body format are checked first and throw on failure. A usage
 * event with the count is then logged, and errors during insertion are logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Word;
using Range = Microsoft.Office.Interop.Word.Range;
using Elvilia.BigBrotherClient;
using Elvilia.Contexts;
using Elvilia.Data.Models;
using Elvilia.Extensions;
using Elvilia.Office.Extensions;
using Elvilia.Office.Wrappers;

namespace Elvilia.Office.Contexts
{
    public class InsertAvailabilityContext : ContextBase
    {
        public MailItemWrapper MailItemWrapper { get; set; }

        public AppointmentModel[] AvailableTimes { get; set; }

        public override void Execute()
        {
            MailItemWrapper.ThrowInvalidOperationIfNull("MailItemWrapper cannot be null");
            MailItemWrapper.Inner.ThrowInvalidOperationIfNull("MailItemWrapper.Inner cannot be null");
            MailItemWrapper.WordEditor.ThrowInvalidOperationIfNull("MailItemWrapper.WordEditor cannot be null");
            AvailableTimes.ThrowInvalidOperationIfNull("AvailableTimes cannot be null");

            if (MailItemWrapper.Inner.BodyFormat != Microsoft.Office.Interop.Outlook.OlBodyFormat.olFormatHTML)
            {
                // This throws before the usage event is logged, so plain-text and rich-text mails
                // are not counted.
                throw new InvalidOperationException("Tried to insert availability info into non-HTML MailItem.");
            }

            // Logged before insertion, so an empty array or a failed insertion is still recorded.
            BigBrother.Instance.LogEvent(Event.InsertAvailabilityIntoEmailCompose, new Dictionary<string, object>
            {
                { "NumberTimesInserted", AvailableTimes.Length }
            });

            try
            {
                PerformInsertion();
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
        }

        private void PerformInsertion()
        {
            // Each range's display text is followed by "<br/>", so two ranges give "A<br/>B<br/>".
            var availabilityString = AvailableTimes.Aggregate("", 
                (current, availability) => current + string.Format("{0}<br/>",
                    availability.GetRangeDisplayText()));

            // An empty AvailableTimes array gives an empty string, and nothing is inserted.
            if (!string.IsNullOrEmpty(availabilityString))
            {
                Range selectionRange = MailItemWrapper.WordEditor.Application.Selection.Range;
                selectionRange.InsertHTML(availabilityString);
            }
        }
    }
}
