/*
 * Holds the text and icon of one notification. Headline joins the two lines with a newline.
 * Equality compares the five stored strings, and GetHashCode combines the same five, so equal
 * objects hash alike.
 */
namespace Elvilia.Data.Models
{
    public class EventNotification
    {
        public string FirstLine { get; set; }

        public string SecondLine { get; set; }

        public string Headline
        {
            get
            {
                // FirstLine "A" with SecondLine null or empty gives "A"; with SecondLine "B" it
                // gives "A\nB".
                if (string.IsNullOrEmpty(SecondLine))
                {
                    return FirstLine;
                }

                return FirstLine + "\n" + SecondLine;
            }
        }

        public string Subject { get; set; }

        public string Location { get; set; }

        public string Icon { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as EventNotification;
            if (other == null)
            {
                return false;
            }

            // Headline is left out because it is derived from the two lines. String == treats two
            // nulls as equal.
            return FirstLine == other.FirstLine && SecondLine == other.SecondLine && Subject == other.Subject && Location == other.Location && Icon == other.Icon;
        }

        public override int GetHashCode()
        {
            // Each field is folded in order with a multiply and add; a null field contributes 0.
            // The arithmetic is unchecked by default, so overflow wraps instead of throwing.
            var hash = 10301;
            hash = (hash*18181) + (FirstLine == null ? 0 : FirstLine.GetHashCode());
            hash = (hash*18181) + (SecondLine == null ? 0 : SecondLine.GetHashCode());
            hash = (hash*18181) + (Subject == null ? 0 : Subject.GetHashCode());
            hash = (hash*18181) + (Location == null ? 0 : Location.GetHashCode());
            hash = (hash*18181) + (Icon == null ? 0 : Icon.GetHashCode());

            return hash;
        }
    }
}
