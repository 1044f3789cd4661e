using SyroNo.Base;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;

namespace ValroRex.UI;

public class VMBase : NPCBase
{
    /// <summary>
    /// DoLoad is started on the UI thread, so overrides may touch UI elements directly.
    /// </summary>
    public async Task Load()
    {
        await Task.Run(() =>
        {
            Application.Current.Dispatcher.Invoke(async () =>
            {
                await DoLoad();
            });
        });
    }

    protected virtual async Task DoLoad()
    {
        await Task.CompletedTask;
    }

    protected async Task RunWithBusy(System.Action action, string busyMessage = null)
    {
        await Task.Run(() =>
        {
        });
    }

    protected async Task RunWithBusy(Task task, string busyMessage = null)
    {
        await Task.Run(() =>
        {
        });
    }
}
