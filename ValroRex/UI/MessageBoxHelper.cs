/*
 * Shows a Yes/No question box, owned by the main window unless an owner is given.
 */
using System.Windows;

namespace ValroRex.UI;

public static class MessageBoxHelper
{
    public static MessageBoxResult PromptYesNo(string caption, string message, Window owner = null)
    {
        if (owner == null) owner = Application.Current.MainWindow;

        MessageBoxResult result = MessageBox.Show(owner, message, caption, MessageBoxButton.YesNo, MessageBoxImage.Question);

        return result;
    }
}
