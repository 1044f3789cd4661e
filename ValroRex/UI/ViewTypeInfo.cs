/*
 * Describes a view: its type, its view model type (found by naming convention in the same
 * assembly), the holder type to create, a region name and a URL string.
 */
using System;

namespace ValroRex.UI;
public class ViewTypeInfo
{
    public Type ViewType { get; } = null;
    public Type ViewModelType { get; } = null;
    public Type ViewHolderType { get; } = null;
    public string RegionName { get; } = null;
    public string AssistantURL { get; } = null;

    public ViewTypeInfo(Type viewType, string regionName, 
        string assistantURL = null, Type viewHolderType = null)
    {
        ViewType = viewType;

        // Example: the view type Ns.OrderView gives Ns.OrderViewViewModel. If no type has that
        // name, the constructor throws.
        var viewModelTypeName = viewType.FullName + "ViewModel";

        var viewModelType = viewType.Assembly.GetType(viewModelTypeName);
        if (viewModelType == null) throw new Exception("ViewModel type not found: " + viewModelTypeName);

        ViewModelType = viewModelType;
        // When no holder type is given, the plain ViewHolder is used.
        ViewHolderType = viewHolderType ?? typeof(ViewHolder);

        RegionName = regionName;
        AssistantURL = assistantURL;
    }
}
