namespace SyroNo.Base;

/// <summary>
/// A record to link to a view located in the main project with its ID, its type name
/// and optional arguments needed to create the view instance.
/// </summary>
public class ViewLink
{
    /// <summary>
    /// The ID of this view, e.g. "SteeringView"
    /// </summary>
    public string? ViewId { get; set; }
    
    /// <summary>
    /// The type name for this view, e.g. "SteeringView"
    /// </summary>
    public string? ViewTypeName { get; set; }

    /// <summary>
    /// Optional arguments needed to create the view, these are passed as arguments to a single-line constructor.
    /// If arguments in addition to those from the ViewLink are also required, a custom ViewArgsProvider must
    /// be registered with the created view.
    /// </summary>
    public string[]? Arguments { get; set; }
    
    /// <summary>
    /// This returns the first argument, or null when there are no arguments.
    /// </summary>
    public string? Argument => Arguments?.FirstOrDefault();

    public static ViewLink Create(string viewId, string? viewTypeName = null, params string[] arguments)
    {
        var lnk = new ViewLink();
        // The type name defaults to the view ID.
        viewTypeName ??= viewId;
        lnk.ViewId = viewId;
        lnk.ViewTypeName = viewTypeName;
        lnk.Arguments = arguments;
        return lnk;
    }
    
    /// <summary>
    /// Parse the given source string as a ViewLink, source has to be of the format ViewId,typeName,optionalarguments
    /// where everything after the second comma is passed as a single argument.
    /// </summary>
    /// <param name="str">String to parse, supposed to be &lt;ViewId&gt;,&lt;TypeName&gt;,arguments.</param>
    /// <returns>A new ViewLink object.</returns>
    /// <exception cref="ArgumentException"></exception>
    public static ViewLink Parse(string str)
    {
        // With a limit of 3, later commas stay inside the argument. For example,
        // "Main,MainView,a,b" gives ID "Main", type "MainView" and arguments ["a,b"].
        string[] parts = str.Split(',', 3, StringSplitOptions.None);

        string? typeName = null;
        string[]? arguments = null;
        
        if (parts.Length == 0 || parts[0] == string.Empty)
        {
            throw new ArgumentException("No view ID provided in ViewLink.Parse");
        }

        string viewId = parts[0];
        
        // An empty type name, as in "Main,", is left null so Create defaults it to the view ID.
        if (parts.Length > 1 && parts[1] != string.Empty)
        {
            typeName = parts[1];
        }

        // With fewer than three parts, arguments stays null and Create stores null rather than an
        // empty array.
        if (parts.Length > 2)
        {
            arguments = parts.Skip(2).ToArray();
        }

        return Create(viewId, typeName, arguments);
    }
}
