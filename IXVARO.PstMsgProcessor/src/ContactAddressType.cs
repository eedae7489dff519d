/*
 * Index values 0 to 6 written in binary. None sits at 3, between the fax entries and the email
 * entries.
 */
namespace IXVARO.PstMsgProcessor
{
    public enum ContactAddressType
    {
        BusinessFax = 0b_0000,
        HomeFax = 0b_0001,
        PrimaryFax = 0b_0010,
        None = 0b_0011,
        Email1 = 0b_0100,
        Email2 = 0b_0101,
        Email3 = 0b_0110
    }
}
