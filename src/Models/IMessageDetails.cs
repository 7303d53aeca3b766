/*
 * Supplies context values for a log message, such as source, version, logged user and business id.
 */
namespace Melrinix.GLog.Models
{
    public interface IMessageDetails
    {
        string GetDescriminator();
        string GetSource();
        string GetVersion();
        string GetCompanyName();
        string GetLoggedUser();
        string GetBusinessId();
        bool GetIsMain();
    }
}
