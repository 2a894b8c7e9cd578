// Stand-in for the suite's styled message box: a plain WPF message box with the same text.
using System.Windows;

namespace CleanMyPC.Common
{
    public static class MessageManager
    {
        public static void ShowMessage(string message, Alvario.Infrastructure.MessageManager.MessageTypes messageType, Window owner)
        {
            if (owner == null)
            {
                MessageBox.Show(message, string.Empty, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            MessageBox.Show(owner, message, string.Empty, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
