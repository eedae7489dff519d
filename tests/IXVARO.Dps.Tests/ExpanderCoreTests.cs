using System;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Xunit;

namespace IXVARO.Dps.Tests
{
    public class ExpanderCoreTests
    {
        [Fact]
        public void ListingException_KeepsListerAndStageThroughSerialization()
        {
            var formatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                // Only the expander is passed in, yet Expand must come back, so the constructor
                // sets the stage and serialization keeps it.
                formatter.Serialize(stream, new ListingException(Expanders.ZExpander, "failed"));
                stream.Position = 0;
                var received = (ListingException)formatter.Deserialize(stream);

                Assert.Equal((Expanders.ZExpander, SubProcessFlags.Expand), (received.Lister, received.AssociatedProcess));
            }
        }

        private class BackgroundExpander : ExpanderBase
        {
            public override Expanders ExpanderType => Expanders.None;
            public override void ExpandAll(DpsDocument parentDoc, byte[] parentBuffer) { }
            public override void ExtractFile(string parentFileName, byte[] parentBuffer, UriNavigator navigator) { }
            public void Run(Action action, long size) => RunAction(action, size);
        }

        /// <summary>
        /// The expander's constructor stops at the Aspose licence here, so the instance is made
        /// without it; RunAction reads only the two limits set below.
        /// </summary>
        [Fact]
        public void RunAction_RethrowsTheActionsOwnExceptionForALargeFile()
        {
            // GetUninitializedObject runs no constructor, so every field stays at its default
            // except the two set below.
            var expander = (BackgroundExpander)FormatterServices.GetUninitializedObject(typeof(BackgroundExpander));
            // A size of 10 is above the limit of 1, so the action takes the background path. Its
            // exception must still surface as its own type.
            expander.MaxForegroundActionSize = 1;
            expander.BackgroundActionTimeout = 60;

            Assert.Throws<EncryptedFileException>(() => expander.Run(() => throw new EncryptedFileException("encrypted"), 10));
        }

        [Fact]
        public void MessageClassMapping_DoesNotDependOnTheThreadCulture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // Under tr-TR, "i" and "I" do not case-map as they do in English, so the mapping must
            // not use culture-sensitive casing.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("tr-TR");
            try
            {
                Assert.Equal(MessageClassMappings.Appointment, DpsEmail.GetMessageClassMapping("IPM.Appointment"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
