using System;
using System.Globalization;
using System.Threading;
using System.Xml.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json.Linq;
using PriviDor.QuaroVik.ExtensionLibrary;
using Xunit;

namespace PriviDor.QuaroVik.ExtensionLibrary.Tests
{
    [XmlRoot("party")]
    public class PartyXml
    {
        [XmlAttribute("id")] public string Id { get; set; }
        [XmlElement("name")] public string Name { get; set; }
    }

    public class ExtensionLibraryTests
    {
        /// <summary>
        /// Builds the element shape the timestamp type reads, with the text in the "value" child.
        /// </summary>
        private static XElement Field(string value) =>
            XElement.Parse($"<field name=\"TimeStamp\"><value type=\"TimeStamp\">{value}</value></field>");

        [Fact]
        public void Timestamps_AreReadAsUtcAndFormattedForLoadFiles()
        {
            var berlin = CellebriteDateTime.GetTimeZone("W. Europe Standard Time");

            // An offset in the text wins over the fallback zone.
            var withOffset = new CellebriteDateTime(Field("2021-03-04T05:06:07.123+02:00"), "value", berlin);
            Assert.True(withOffset.IsValid);
            // 05:06:07 at +02:00 is 03:06:07 UTC. The milliseconds are kept in the value but
            // dropped from ISO8601 and LegacyC9AFormat.
            Assert.Equal(new DateTime(2021, 3, 4, 3, 6, 7, 123), withOffset.GetUtcDateTime());
            Assert.Equal("2021-03-04T03:06:07+00:00", withOffset.ISO8601);
            Assert.Equal("2021-03-04T03:06:07", withOffset.LegacyC9AFormat);
            Assert.Equal("03/04/2021", withOffset.LANROZODateOnly);
            Assert.Equal("3:06:07 AM", withOffset.LANROZOTimeOnly);
            Assert.Equal("2021-03-04T05:06:07.123+02:00", withOffset.OriginalValue);
            // Berlin is UTC+1 in early March, before summer time, so 03:06 UTC becomes 04:06.
            Assert.Equal(new DateTime(2021, 3, 4, 4, 6, 7, 123), withOffset.ConvertToTimeZone(berlin));

            var zulu = new CellebriteDateTime(Field("2021-03-04T05:06:07.123Z"), "value", berlin);
            Assert.Equal(new DateTime(2021, 3, 4, 5, 6, 7, 123), zulu.GetUtcDateTime());

            // A naive wall-clock time is taken in the fallback zone, or as UTC when there is none.
            var naive = new CellebriteDateTime(Field("2021-07-01 10:00:00"), "value", berlin);
            // Berlin is UTC+2 in July, so 10:00 local is 08:00 UTC.
            Assert.Equal(new DateTime(2021, 7, 1, 8, 0, 0), naive.GetUtcDateTime());
            Assert.Equal(new DateTime(2021, 7, 1, 10, 0, 0), new CellebriteDateTime(Field("2021-07-01 10:00:00"), "value", null).GetUtcDateTime());

            // A missing field gives an empty instance that sorts first and prints nothing.
            var missing = new CellebriteDateTime(XElement.Parse("<field name=\"TimeStamp\" />"), "value", berlin);
            Assert.False(missing.IsValid);
            Assert.Equal("", missing.ISO8601);
            Assert.Equal("", missing.ToString());
            Assert.Equal(DateTime.MinValue, missing.GetUtcDateTime());
            // Comparison is by UTC instant, not by text: 03:06 UTC sorts before 05:06 UTC.
            Assert.True(missing < zulu);
            Assert.True(withOffset < zulu);
            Assert.False(CellebriteDateTime.Empty().IsValid);

            missing.AddDay();
            // An empty instance stays empty. A valid one moves forward 24 hours.
            Assert.False(missing.IsValid);
            zulu.AddDay();
            Assert.Equal(new DateTime(2021, 3, 5, 5, 6, 7, 123), zulu.GetUtcDateTime());

            var fromLocal = new CellebriteDateTime(new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc));
            // OriginalValue is always written with milliseconds and an explicit +00:00.
            Assert.Equal("2020-01-02T03:04:05.000+00:00", fromLocal.OriginalValue);

            // Unreadable text throws out of the constructor.
            Assert.ThrowsAny<FormatException>(() => new CellebriteDateTime(Field("not a date"), "value", null));
        }

        [Fact]
        public void Timestamps_InZuluWithoutFractionAreReadAsUtc()
        {
            var berlin = CellebriteDateTime.GetTimeZone("W. Europe Standard Time");
            var zulu = new CellebriteDateTime(Field("2021-03-04T05:06:07Z"), "value", berlin);
            Assert.Equal(new DateTime(2021, 3, 4, 5, 6, 7), zulu.GetUtcDateTime());
        }

        [Fact]
        public void TimeZones_ResolveByIdLegacyUnderscoreOrOffsetInTheName()
        {
            Assert.Equal(TimeSpan.FromHours(1), CellebriteDateTime.GetTimeZone("W. Europe Standard Time").BaseUtcOffset);
            // A leading underscore is stripped. A display name with an unknown place still
            // resolves from its (UTC±hh:mm) prefix. A bare unknown id throws.
            Assert.Equal(TimeSpan.FromHours(-5), CellebriteDateTime.GetTimeZone("_Eastern Standard Time").BaseUtcOffset);
            Assert.Equal(new TimeSpan(5, 30, 0), CellebriteDateTime.GetTimeZone("(UTC+05:30) Chennai, Kolkata, Mumbai, New Delhi").BaseUtcOffset);
            Assert.Equal(TimeSpan.FromHours(-3), CellebriteDateTime.GetTimeZone("(UTC-03:00) Somewhere Unknown").BaseUtcOffset);
            Assert.Throws<TimeZoneNotFoundException>(() => CellebriteDateTime.GetTimeZone("Nowhere Standard Time"));

            Assert.True(CellebriteDateTime.ParseOffsetString("UTC-05:30", out var negative));
            // The sign applies to the whole span, giving −5:30, not −5:00 + 0:30. Without an
            // offset the result is false and the out value is zero.
            Assert.Equal(-new TimeSpan(5, 30, 0), negative);
            Assert.False(CellebriteDateTime.ParseOffsetString("UTC", out var none));
            Assert.Equal(TimeSpan.Zero, none);
        }

        [Fact]
        public void StringHelpers_FormatAndCleanLoadFileValues()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // The invariant culture fixes the "." and "," separators. The thread's culture is
            // restored in finally so it does not carry into later tests.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                Assert.Equal("512 B", 512L.FormatFileSize());
                Assert.Equal("1.5 KB", 1536L.FormatFileSize());
                Assert.Equal("1 MB", 1048576L.FormatFileSize());
                // Units stop at GB, so 2 TB prints as 2048 GB.
                Assert.Equal("2048 GB", (2048L << 30).FormatFileSize());
                // FormatAsBytes keeps 1024 in bytes with a group separator. The double overload
                // always shows one decimal.
                Assert.Equal("1,024 Bytes", 1024L.FormatAsBytes());
                Assert.Equal("1.5 KB", 1536UL.FormatAsBytes());
                Assert.Equal("3.0 GB", (3.0 * (1 << 30)).FormatAsBytes());
                // The receiver is the total and the argument is the part: 1 of 4 is 25 %.
                Assert.Equal("25 %", 4L.FormatProgress(1L));
                Assert.Equal("   1,234,567", 1234567.FormatRightJustify(12));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            // Inner quotes become &quot; while the outer pair stays. CRLF becomes <br>, a
            // backslash is doubled and a tab becomes a space. With true, the result is
            // URL-encoded.
            Assert.Equal("\"say &quot;hi&quot;<br>a\\\\b c\"", StringEx.CleanFieldValue("\"say \"hi\"\r\na\\b\tc\"", false));
            Assert.Equal("a%3Cbr%3Eb", StringEx.CleanFieldValue("a\nb", true));
            // CRLF, LF and CR each count as one break, so CRLF does not give two.
            Assert.Equal("a<br>b<br>c<br>d", "a\r\nb\nc\rd".CleanFieldForDAT());
            Assert.Equal("abcd", "a\r\nb\nc\rd".StripCharactersForDAT());
            // A phone number keeps only its digits, including the leading 1. Text that is not a
            // phone number is returned unchanged.
            Assert.Equal("15551234567", "+1 (555) 123-4567".CleanContactIfPhoneNumber());
            Assert.Equal("alice@example.com", "alice@example.com".CleanContactIfPhoneNumber());
            Assert.Equal("12345", "12345".CleanContactIfPhoneNumber());

            Assert.Equal("photo.jpg", @"files\Image\photo.jpg".SafeFileName());
            Assert.Equal("photo.jpg", "a/b/ photo.jpg ".SafeFileName());
            // Names that are only dots, or that contain a NUL, give an empty string.
            Assert.Equal("", "..".SafeFileName());
            Assert.Equal("", "bad\0name".SafeFileName());
            Assert.Equal(".jpg", "x/photo.jpg".SafeFileExtension());
            // A leading dot or a trailing dot means there is no extension.
            Assert.Equal("", ".gitignore".SafeFileExtension());
            Assert.Equal("", "name.".SafeFileExtension());

            Assert.Equal("O''Brien", "O'Brien".EscapeForSql());
            // With true, _, % and [ ] are also escaped with a backslash for LIKE patterns.
            Assert.Equal(@"O''B\_50\%\[x\]", "O'B_50%[x]".EscapeForSql(true));
            Assert.Null(((string)null).EscapeForSql());

            // Null and whitespace are skipped by default. Passing false accepts whitespace. A null
            // array gives "".
            Assert.Equal("b", StringEx.Coalesce(null, " ", "b", "c"));
            Assert.Equal(" ", StringEx.Coalesce(new[] { null, " ", "b" }, false));
            Assert.Equal("", StringEx.Coalesce((string[])null));
            // Unlike string.GetHashCode, which .NET Core randomises per process, this value is
            // stable across runs.
            Assert.Equal(-2128831035, "".GetDeterministicHashCode());
            Assert.Equal(unchecked((int)0xE40C292C), "a".GetDeterministicHashCode());
            // Spaces are removed before comparing, so the output may contain them. Unparseable
            // input gives "" here, but FormatDate returns it unchanged.
            Assert.Equal("2021-03-04T05:06:07", StringEx.ParseTimestamp("2021-03-04T05:06:07Z").Replace(" ", ""));
            Assert.Equal("", StringEx.ParseTimestamp("nonsense"));
            Assert.Equal("nonsense", StringEx.FormatDate("nonsense", "UTC"));
        }

        [Fact]
        public void XmlHelpers_ReadReportFieldsAndDeserialize()
        {
            var model = XElement.Parse(
                "<model type=\"Chat\" id=\"c1\">" +
                "<field name=\"Body\"><value><![CDATA[  hello  ]]></value></field>" +
                "<field name=\"Plain\"><value>plain text</value></field>" +
                "<field name=\"Sig\"><value><![CDATA[___________ sig ]]></value></field>" +
                "<field name=\"Data\"><source length=\"42\" /></field>" +
                "<item name=\"IMEI\"><![CDATA[3567]]></item>" +
                "</model>");

            Assert.Equal("c1", model.SafeAttribute("id"));
            Assert.Equal("", model.SafeAttribute("missing"));
            // Only CDATA values are read: plain text gives "". Body is trimmed, and Sig loses its
            // leading underscores but keeps its spaces.
            Assert.Equal("hello", model.Elements().First("Body").SafeMultiLineValue());
            Assert.Equal("", model.Elements().First("Plain").SafeMultiLineValue("value"));
            Assert.Equal(" sig ", model.Elements().First("Sig").SafeMultiLineValue());
            Assert.Equal("plain text", model.Elements().First("Plain").ParseXmlFieldValue("value"));
            // A missing field gives "" here, but ParseXmlDataField gives null.
            Assert.Equal("", model.ParseXmlFieldValue("nothing"));
            Assert.Equal("42", model.Elements().First("Data").ParseXmlDataField("source", "length"));
            Assert.Null(model.Elements().First("Data").ParseXmlAttribute("source", "size"));
            Assert.Null(model.ParseXmlDataField("nothing", "length"));
            Assert.Equal(("IMEI", "3567"), model.Element("item").ReadCellebriteSimpleField());

            var party = XElement.Parse("<party id=\"p7\"><name>Alice</name></party>").FromXElement<PartyXml>();
            Assert.Equal("p7", party.Id);
            Assert.Equal("Alice", party.Name);
            // A root element that does not match XmlRoot makes deserialisation throw.
            Assert.Throws<InvalidOperationException>(() => XElement.Parse("<other />").FromXElement<PartyXml>());
        }

        [Fact]
        public void ConfigJson_ReadsSettingsWithDefaults()
        {
            dynamic json = JObject.Parse("{ \"name\": \"ufdr\", \"count\": 12, \"ratio\": \"0.5\", \"on\": \"TRUE\", \"bad\": \"x\" }");

            Assert.Equal("ufdr", ConfigJson.ReadString(json, "name", "d"));
            Assert.Equal("d", ConfigJson.ReadString(json, "missing", "d"));
            // A null object falls back to the default.
            Assert.Equal("d", ConfigJson.ReadString(null, "name", "d"));
            Assert.Equal(12L, ConfigJson.ReadLong(json, "count", 1L));
            Assert.Equal(7L, ConfigJson.ReadLong(json, "missing", 7L));
            // "TRUE" is read as true regardless of case.
            Assert.True(ConfigJson.ReadBool(json, "on", false));
            // Only a missing key falls back to the default. A value that is present but
            // unparseable throws.
            Assert.Throws<FormatException>(() => ConfigJson.ReadLong(json, "bad", 1L));
            Assert.Throws<FormatException>(() => ConfigJson.ReadBool(json, "bad", false));
        }
    }

    internal static class TestXml
    {
        /// <summary>
        /// Matches on the "name" attribute and throws with that name when no element matches.
        /// </summary>
        public static XElement First(this System.Collections.Generic.IEnumerable<XElement> elements, string name)
        {
            foreach (var e in elements)
                if (e.SafeAttribute("name") == name)
                    return e;
            throw new InvalidOperationException(name);
        }
    }
}
