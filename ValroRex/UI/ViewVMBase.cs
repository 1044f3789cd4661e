/*
 * Adds to VMBase a link to the owning ViewHolder, an IsChanged flag, and refresh, commit and
 * unload hooks for subclasses to override.
 */
using System;
using System.Windows;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Microsoft.Win32;

namespace ValroRex.UI;

public class ViewVMBase : VMBase
{
    private bool m_IsChanged;
    protected bool FirstLoadComplete { get; set; }
    public ViewHolder ViewHolder { get; set; }
    protected AppWindow Window { get; set; }
    public bool IsChanged { get => m_IsChanged; set => Set(ref m_IsChanged, value); }

    public void Changed()
    {
        IsChanged = true;
    }

    public async Task Refresh()
    {
        // Refresh and CommitChanges run their hooks on the UI thread through the dispatcher. A
        // thread-pool thread waits for that call, so the caller's thread is not blocked.
        await Task.Run(() =>
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                DoRefresh();
            });
        });
    }

    protected virtual void DoRefresh()
    {
        // Subclasses that override DoRefresh need to call this base method, or IsChanged stays
        // set.
        IsChanged = false;
    }

    public async Task<bool> CommitChanges()
    {
        bool success = false;
        await Task.Run(() =>
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // success is set inside the dispatcher call, and Invoke finishes before Task.Run
                // completes, so the value returned is the hook's result.
                success = DoCommitChanges();
            });
        });

        return success;
    }

    protected virtual bool DoCommitChanges()
    {
        return true;
    }
    public void Unload()
    {
        DoUnload();
    }

    protected virtual void DoUnload()
    {
    }
}
