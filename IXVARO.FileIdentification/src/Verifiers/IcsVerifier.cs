/*
 * Accepts content as a calendar file when Aspose.Email can load an Appointment from the stream
 * that fileName.OpenRead(buffer) returns, with encoding detection on and the SMTP address check
 * off.
 */
using Aspose.Email.Calendar;
using VELMELIA.GenUtils.Windows;

namespace IXVARO.FileIdentification.Verifiers
{
    public class IcsVerifier : IFileTypeVerifier
    {
        public FileCategory AssociatedCategory => FileCategory.Ics;

        public bool Verify(string fileName, byte[] buffer = null)
        {
            var load = new AppointmentLoadOptions
            {
                DetectEncoding = true,
                IgnoreSmtpAddressCheck = true
            };

            Appointment appointment = null;

            try
            {
                using (var s = fileName.OpenRead(buffer))
                    appointment = Appointment.Load(s, load);
            }
            catch { /* ignored */ }

            // Any exception while opening or loading is swallowed and leaves appointment null, so
            // a failure gives false instead of an error.
            return appointment != null;
        }
    }
}
