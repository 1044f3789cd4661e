/*
 * Shows one ViewHolder at a time in its grid and keeps a history of the holders it has shown, so
 * it can go back. Setting CurrentView runs on the UI thread through the dispatcher. It detaches
 * the old holder, swaps the grid's child and records the new holder.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.ComponentModel;
using SyroNo.Base;
using System.Windows;

namespace ValroRex.UI;

public partial class Region : UserControl, INotifyPropertyChanged
{
    public GridSplitter Splitter { get; set; }
    public event PropertyChangedEventHandler PropertyChanged;

    private readonly List<ViewHolder> m_ViewHistory = new();

    public Region()
    {
        InitializeComponent();
    }

    private ViewHolder m_CurrentView;
    public ViewHolder CurrentView
    {
        get => m_CurrentView;
        set
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Clearing Region stops the outgoing holder from still pointing at this region.
                if (m_CurrentView != null) m_CurrentView.Region = null;

                Grid.Children.Clear();

                if (value != null)
                {
                    Grid.Children.Add(value.View);
                    value.Region = this;
                    UpdateViewHistory(value);
                }

                m_CurrentView = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentView)));
            });
        }
    }

    private void UpdateViewHistory(ViewHolder vh)
    {
        // Repeats in a row are not added: showing A, A, B records only A, B.
        if (!m_ViewHistory.Any() || m_ViewHistory.Last() != vh)
        {
            m_ViewHistory.Add(vh);
        }

        // Keeps at most 100 entries by dropping the oldest first.
        while(m_ViewHistory.Count > 100)
        {
            m_ViewHistory.RemoveAt(0);
        }
    }

    public void RevertToPreviousView()
    {
        ViewHolder previousView = null;

        for (int i = m_ViewHistory.Count - 1;i >=0; i--)
        {
            // Searches newest first and skips the current view and any disposed holder. Example:
            // with history A, B and B current, A is chosen and appended again, giving A, B, A, so
            // the next call goes back to B.
            if (m_ViewHistory[i] != CurrentView && !m_ViewHistory[i].IsDisposed)
            {
                previousView = m_ViewHistory[i];
                break;
            }
        }

        if (previousView != null)
            CurrentView = previousView;
    }
}
