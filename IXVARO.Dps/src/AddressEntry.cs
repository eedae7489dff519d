/*
 * Holds one mail address as a display name plus SMTP and X.400 forms, all starting empty, and
 * formats it for display with the SMTP form preferred.
 */
namespace IXVARO.Dps
{
    public class AddressEntry
    {
        public string DisplayName { get; set; }

        public string SmtpAdress { get; set; }

        public string X400Address { get; set; }

        public AddressEntry()
        {
            DisplayName = string.Empty;
            SmtpAdress = string.Empty;
            X400Address = string.Empty;
        }

        public override string ToString()
        {
            string user = DisplayName;
            // X.400 is used only when SMTP is blank. For example, name 'Sales' with a blank SMTP
            // and X.400 'X' gives 'Sales <X>', and a blank name gives just the address.
            string smtp = string.IsNullOrWhiteSpace(SmtpAdress) ? X400Address : SmtpAdress;

            if (!string.IsNullOrWhiteSpace(user))
            {
                if (!string.IsNullOrWhiteSpace(smtp))
                {
                    return $"{user} <{smtp}>";
                }
                return user;
            }
            return smtp;
        }
    }
}
