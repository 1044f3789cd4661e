using SyroNo.Base;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;

namespace ValroRex.UI;

public class VMBase : NPCBase
{
    /// <summary>
    /// DoLoad is started on the UI thread, so overrides may touch UI elements directly. Load ends
    /// when DoLoad's task ends.
    /// </summary>
    public async Task Load()
    {
        await Task.Run(() =>
        {
            return Application.Current.Dispatcher.Invoke(async () =>
            {
                await DoLoad();
            });
        });
    }

    protected virtual async Task DoLoad()
    {
        await Task.CompletedTask;
    }

    /// <summary>
    /// The action runs on a thread-pool thread.
    /// </summary>
    protected async Task RunWithBusy(System.Action action, string busyMessage = null)
    {
        await RunWithBusy(Task.Run(action), busyMessage);
    }

    /// <summary>
    /// The view model's holder, where it has one, shows busy until the task ends.
    /// </summary>
    protected async Task RunWithBusy(Task task, string busyMessage = null)
    {
        var viewHolder = (this as ViewVMBase)?.ViewHolder;
        viewHolder?.SetBusy(true, busyMessage);
        try
        {
            await task;
        }
        finally
        {
            viewHolder?.SetBusy(false);
        }
    }
}
