using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SyroNo.Base;

public class NPCBase : INotifyPropertyChanged
{
    /// <summary>
    /// Event to signal a change of any property of any object of this type.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;
    
    /// <summary>
    /// Raise the <see cref="PropertyChanged"/> event for the given property name.
    /// </summary>
    /// <param name="propName">Name of the property to be used for the event.</param>
    public void RaisePropertyChanged(string propName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
    }

    /// <summary>
    /// Set the value of the variable that has the <paramref name="propName"/> using the <paramref name="newValue"/>. 
    /// If the value of the variable differs from the given <paramref name="newValue"/>, it is updated 
    /// and the <see cref="PropertyChanged"/> event is raised.
    /// </summary>
    /// <typeparam name="T">Type of the variable and the new value parameter.</typeparam>
    /// <param name="oldValue">Variable holding the old value (should be a member variable, not a property!)</param>
    /// <param name="newValue">(opt.) New value for the variable.</param>
    /// <param name="propName">Name of the variable.</param>
    /// <returns>True, if the value has changed, false otherwise.</returns>
    protected bool Set<T>(ref T oldValue, T newValue, [CallerMemberName] string propName = "NoProperty")
    {
        // Null is handled first because calling Equals on a null newValue would throw.
        if (newValue == null)
        {
            if (oldValue == null)
            {
                return false;
            }
            oldValue = newValue;
            // The field is assigned before the event is raised, so handlers read the new value.
            RaisePropertyChanged(propName);
            return true;
        }
       
        // Equals on newValue decides the change, using the type's own equality and boxing value
        // types.
        if (false == newValue.Equals(oldValue))
        {
            oldValue = newValue;
            RaisePropertyChanged(propName);
            return true;
        }
        return false;
    }
}
