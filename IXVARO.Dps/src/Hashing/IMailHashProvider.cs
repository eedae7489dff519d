/*
 * Email hashing, with fields chosen by MailHashFlags, a settable HashVersion and the shared
 * algorithm settings.
 */
namespace IXVARO.Dps.Hashing
{
    public interface IMailHashProvider : IHashProviderConfig
    {
        MailHashFlags Flags { get; set; }

        void HashEmail(DpsEmail item);

        void HashEmailContent(DpsEmail item);

        int HashVersion { get; set; }

        bool AnalysisPerformsEmailHashing { get; set; }
    }
}
