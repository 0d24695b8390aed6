// Stands in for WAF's System.Waf.Presentation.Services.MessageService (not served): the IMessageService the framework exports, over WPF's message box.
using System.ComponentModel.Composition;
using System.Waf.Applications;
using System.Waf.Applications.Services;
using System.Windows;

namespace System.Waf.Presentation.Services
{
    [Export(typeof(IMessageService))]
    public class MessageService : IMessageService
    {
        public void ShowMessage(object owner, string message)
        {
            Show(owner, message, MessageBoxImage.Information);
        }

        public void ShowWarning(object owner, string message)
        {
            Show(owner, message, MessageBoxImage.Warning);
        }

        public void ShowError(object owner, string message)
        {
            Show(owner, message, MessageBoxImage.Error);
        }

        private static void Show(object owner, string message, MessageBoxImage image)
        {
            Window ownerWindow = owner as Window;
            if (ownerWindow != null)
            {
                MessageBox.Show(ownerWindow, message, ApplicationInfo.ProductName, MessageBoxButton.OK, image);
            }
            else
            {
                MessageBox.Show(message, ApplicationInfo.ProductName, MessageBoxButton.OK, image);
            }
        }
    }
}
