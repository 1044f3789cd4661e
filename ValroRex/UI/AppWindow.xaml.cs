/*
 * Hosts a ViewHolder in a WPF window and controls how the window closes. Any window can ask the
 * user to confirm exit when it is the application's main window and BypassClose is false. A window
 * built with isMain set raises ShutdownRequested after it closes and then ends the process. Create
 * sets the holder through the property so bindings are notified.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Threading.Tasks;

namespace ValroRex.UI;

public sealed partial class AppWindow : Window, INotifyPropertyChanged
{
    public event EventHandler<EventArgs> ShutdownRequested;

    /// <summary>
    /// Starts as true, so no exit prompt appears until a caller sets it to false.
    /// </summary>
    private bool m_BypassClose = true;
    public bool BypassClose
    {
        get => m_BypassClose;
        set
        {
            if (value != m_BypassClose)
            {
                m_BypassClose = value;
                RaisePropertyChanged(nameof(BypassClose));
            }
        }
    }

    private ViewHolder m_ViewHolder;
    public ViewHolder ViewHolder
    {
        get => m_ViewHolder;
        set
        {
            if (value != m_ViewHolder)
            {
                m_ViewHolder = value;
                RaisePropertyChanged(nameof(ViewHolder));
            }
        }
    }

    public AppWindow(bool isMain) : this() 
    {
        if (isMain)
        {
            Closed += AppWindow_Closed;
        }
    }

    public AppWindow()
    {
        InitializeComponent();
        Closing += AppWindow_Closing;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public static AppWindow Create(ViewHolder viewHolder, bool isMain = false)
    {
        return new AppWindow(isMain)
        {
            ViewHolder = viewHolder
        };
    }

    private void RaisePropertyChanged(string propName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
    }

    private void AppWindow_Closing(object sender, CancelEventArgs e)
    {
        if (!BypassClose && Application.Current.MainWindow == this)
        {
            // Only a No answer cancels the close; Yes lets it go ahead.
            e.Cancel = MessageBoxHelper.PromptYesNo("Confirm Exit", "Are you sure you want to exit?") == MessageBoxResult.No;
        }
    }

    private void AppWindow_Closed(object sender, EventArgs e)
    {
        // Request shutdown.
        try
        {
            // Exceptions from handlers are swallowed so that Environment.Exit still runs.
            ShutdownRequested?.Invoke(this, EventArgs.Empty);
        }
        catch { /* doesn't matter */ }

        // Ends the whole process, even if other windows are still open.
        Environment.Exit(0);
    }
}
