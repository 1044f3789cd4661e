/*
 * Wraps one view together with its view model. Create builds the holder, the view and the view
 * model from a ViewTypeInfo by reflection. It links the view model back to the holder and sets it
 * as the view's DataContext. When the holder is loaded into the visual tree, it starts the view
 * model's Load. SetBusy and SetModal disable the hosted view. Dispose clears the stored
 * references; after that IsDisposed is true, and Region skips the holder when going back.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace ValroRex.UI;

public partial class ViewHolder : UserControl, INotifyPropertyChanged
{
    private string m_ViewId;
    public string ViewId => m_ViewId;

    private AppWindow m_Window;
    public AppWindow Window => m_Window;

    private UserControl m_View;
    public UserControl View => m_View;

    private ViewVMBase m_ViewModel;
    public ViewVMBase ViewModel => m_ViewModel;

    private object[] m_Arguments;
    public object[] Arguments => m_Arguments;
    /// <summary>
    /// Returns the first argument, or null when there are no arguments.
    /// </summary>
    public object Argument => Arguments?.FirstOrDefault();

    public Region Region { get; set; }
    /// <summary>
    /// A holder counts as disposed only by looking at the view reference.
    /// </summary>
    public bool IsDisposed => m_View == null;

    public static ViewHolder Create(string id, ViewTypeInfo viewTypeInfo, params string[] arguments)
    {
        // The holder type needs a public parameterless constructor. That constructor loads
        // ViewHolder.xaml before the view exists.
        var vh = (ViewHolder)Activator.CreateInstance(viewTypeInfo.ViewHolderType);
        if (vh == null) throw new Exception("Unable to create view holder of type " +  viewTypeInfo.ViewHolderType.Name);

        vh.m_View = (UserControl)Activator.CreateInstance(viewTypeInfo.ViewType);
        if (vh.m_View == null) throw new Exception("Unable to create view of type " + viewTypeInfo.ViewType.Name);

        vh.m_ViewModel = (ViewVMBase)Activator.CreateInstance(viewTypeInfo.ViewModelType);
        if (vh.m_ViewModel == null) throw new Exception("Unable to create view model of type " + viewTypeInfo.ViewModelType.Name);

        vh.m_ViewId = id;
        vh.m_Arguments = arguments;
        vh.ViewModel.ViewHolder = vh;
        vh.View.DataContext = vh.ViewModel;
        // ViewHolder.xaml presents the View once it is set.
        vh.RaisePropertyChanged(nameof(View));

        return vh;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public ViewHolder()
    {
        this.LoadViewFromUri("/ValroRex;component/UI/ViewHolder.xaml");
        Loaded += ViewHolder_Loaded;
    }

    public void RaisePropertyChanged(string propName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
    }
    protected bool Set<T>(ref T oldValue, T newValue, [CallerMemberName] string propName = "NoProperty")
    {
        // Null values are compared by reference only; otherwise Equals decides, so setting an
        // equal value raises no notification.
        if (newValue == null)
        {
            if (oldValue != null)
            {
                oldValue = newValue;
                RaisePropertyChanged(propName);
                return true;
            }
        }
        else if (!newValue.Equals(oldValue))
        {
            oldValue = newValue;
            RaisePropertyChanged(propName);
            return true;
        }

        return false;
    }

    private async void ViewHolder_Loaded(object sender, RoutedEventArgs e)
    {
        // A disposed holder has no view model left to load.
        if (ViewModel != null) await ViewModel.Load();
    }

    /// <summary>
    /// While busy the hosted view is disabled and the busy message is shown over it.
    /// </summary>
    public void SetBusy(bool isBusy, string busyMessage = null)
    {
        // Dispatcher.Invoke allows SetBusy to be called from the thread-pool threads that
        // RunWithBusy uses.
        Dispatcher.Invoke(() =>
        {
            View.IsEnabled = !isBusy;
            BusyText.Text = busyMessage;
            BusyText.Visibility = isBusy ? Visibility.Visible : Visibility.Collapsed;
        });
    }

    public void SetModal(bool isModal)
    {
        // Unlike SetBusy, this sets the view directly, so it must be called on the UI thread.
        View.IsEnabled = !isModal;
    }

    public void Unload()
    {
        ViewModel?.Unload();
    }

    public void Dispose()
    {
        // Clearing m_View makes IsDisposed true, and a later Loaded event skips Load because
        // ViewModel is then null.
        m_View = null;
        m_ViewModel = null;
        m_Window = null;
    }
}
