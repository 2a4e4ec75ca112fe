/*
 * Stores ten boolean flags and converts them to and from a compact string with one letter per
 * flag. The string constructor sets a flag whenever its letter appears anywhere in the input.
 * ToString writes the letters of the set flags in a fixed order. FeatureFlagsConverter uses these
 * two conversions so that JSON carries the flags as that string.
 */
using System;
using System.Text;
using Newtonsoft.Json;

namespace Elvilia.Data.Models
{
    public class FeatureFlags
    {
        public bool IsTrackingActive { get; set; }

        public bool IsOpenTrackingActive { get; set; }

        public bool IsLinkTrackingActive { get; set; }

        public bool IsAttachmentTrackingActive { get; set; }

        public bool IsAutoUpdateCrmActive { get; set; }

        public bool IsCrmActive { get; set; }

        public bool IsCreatedWithTemplate { get; set; }

        public bool HasTrackedAttachment { get; set; }

        public bool HasTrackedPresentation { get; set; }

        public bool IsBccToCrmEnabled { get; set; }

        /// <summary>
        /// True when at least one of the ten flags is set.
        /// </summary>
        public bool AreAnyActive()
        {
            return IsTrackingActive || IsOpenTrackingActive || IsLinkTrackingActive || IsAttachmentTrackingActive || IsAutoUpdateCrmActive || IsCrmActive || IsCreatedWithTemplate || HasTrackedAttachment || HasTrackedPresentation || IsBccToCrmEnabled;
        }

        public FeatureFlags()
        {
        }

        /// <summary>
        /// Null leaves all flags false. Contains is case-sensitive, and repeated or unknown letters
        /// have no effect. For example, "bt" sets IsTrackingActive and IsBccToCrmEnabled, and
        /// ToString then returns "tb".
        /// </summary>
        public FeatureFlags(string flags)
        {
            if (flags == null)
            {
                return;
            }

            IsTrackingActive = flags.Contains("t");
            IsOpenTrackingActive = flags.Contains("o");
            IsLinkTrackingActive = flags.Contains("l");
            IsAttachmentTrackingActive = flags.Contains("f");
            IsAutoUpdateCrmActive = flags.Contains("u");
            IsCrmActive = flags.Contains("c");
            IsCreatedWithTemplate = flags.Contains("m");
            HasTrackedAttachment = flags.Contains("a");
            HasTrackedPresentation = flags.Contains("v");
            IsBccToCrmEnabled = flags.Contains("b");
        }

        public override string ToString()
        {
            // The letters always come out in the order t, o, l, f, u, c, m, a, v, b; with no flag
            // set the result is an empty string.
            var totalFlags = new StringBuilder();

            if (IsTrackingActive)
            {
                totalFlags.Append("t");
            }

            if (IsOpenTrackingActive)
            {
                totalFlags.Append("o");
            }

            if (IsLinkTrackingActive)
            {
                totalFlags.Append("l");
            }

            if (IsAttachmentTrackingActive)
            {
                totalFlags.Append("f");
            }

            if (IsAutoUpdateCrmActive)
            {
                totalFlags.Append("u");
            }

            if (IsCrmActive)
            {
                totalFlags.Append("c");
            }

            if (IsCreatedWithTemplate)
            {
                totalFlags.Append("m");
            }

            if (HasTrackedAttachment)
            {
                totalFlags.Append("a");
            }

            if (HasTrackedPresentation)
            {
                totalFlags.Append("v");
            }

            if (IsBccToCrmEnabled)
            {
                totalFlags.Append("b");
            }

            return totalFlags.ToString();
        }
    }

    public class FeatureFlagsConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // Accepts FeatureFlags and any type derived from it.
            return typeof(FeatureFlags).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.None)
            {
                return null;
            }

            // A JSON null deserializes to a null string, which the constructor turns into all
            // flags false.
            var stringFlags = serializer.Deserialize<string>(reader);
            return new FeatureFlags(stringFlags);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                // A null value returns without writing any token.
                return;
            }

            var flags = (FeatureFlags)value;
            // Writes the letter string. Open and link tracking alone become "ol".
            serializer.Serialize(writer, flags.ToString());
        }
    }
}
