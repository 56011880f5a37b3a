/*
 * Declares sending a MailBericht with a mail type and an optional user setting, returning an int.
 */
namespace DORNEFEN.Interfaces
{
    public interface IMailForm
    {
        int VerstuurMail(DORNEFEN.Core.MailBericht mailBericht, string mailType, string userSetting = null);
    }
}
