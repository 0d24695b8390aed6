// Stands in for WAF's System.Waf.Applications.Services.IMessageService (not served): the message boxes that a view model shows.
namespace System.Waf.Applications.Services
{
    public interface IMessageService
    {
        void ShowMessage(object owner, string message);

        void ShowWarning(object owner, string message);

        void ShowError(object owner, string message);
    }

    public static class MessageServiceExtensions
    {
        public static void ShowError(this IMessageService service, string message)
        {
            service.ShowError(null, message);
        }
    }
}
