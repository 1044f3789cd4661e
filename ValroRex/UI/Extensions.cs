using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace ValroRex.UI;

public static class Extensions
{
    /// <summary>
    /// Loads XAML UI for the given UserControl, from the _baseUriString_.
    /// </summary>
    /// <param name="userControl"></param>
    /// <param name="baseUriString">e.g "/[Project Name];component/[Folder Name] [1-FolderIfAny]/[SubFolderIfAny]/[CurrentViewFileName].xaml"</param>
    public static void LoadViewFromUri(this UserControl userControl, string baseUriString)
    {
        // These are non-public WPF members reached by reflection; a lookup returns null when the
        // member is absent, hence each explicit check.
        try
        {
            // Get the PackagePart for the specified resource using reflection.
            var method = typeof(Application).GetMethod(
                "GetResourceOrContentPart",
                BindingFlags.NonPublic | BindingFlags.Static);
            if (method == null)
            {
                throw new Exception(
                    "Cannot locate GetResourceOrContentPart method");
            }
            // The path must be relative, in the component form shown above, or the Uri constructor
            // throws.
            var uri = new Uri(baseUriString, UriKind.Relative);
            var part = (System.IO.Packaging.PackagePart)method.Invoke(
                null, new object[] { uri });
            if (part == null)
            {
                throw new Exception("Cannot locate PackagePart for " + baseUriString);
            }
            var stream = part.GetStream();

            // Get the value of the static property BaseUriHelper.PackAppBaseUri
            var prop = typeof(System.Windows.Navigation.BaseUriHelper).GetProperty(
                "PackAppBaseUri",
                BindingFlags.Static | BindingFlags.NonPublic);
            if (prop == null)
            {
                throw new Exception(
                    "Cannot locate PackAppBaseUri property");
            }
            var packAppBaseUri = (Uri)prop.GetValue(null, null);
            if (packAppBaseUri == null)
            {
                throw new Exception("Cannot determine base Uri");
            }
            // Resolving against the pack application base lets relative references inside the BAML
            // resolve from this component's location.
            var baseUri = new Uri(packAppBaseUri, uri);

            // Call XamlReader.LoadBaml
            var context = new ParserContext
            {
                BaseUri = baseUri
            };
            method = typeof(XamlReader).GetMethod("LoadBaml",
                BindingFlags.Static | BindingFlags.NonPublic);
            if (method == null)
            {
                throw new Exception("Cannot locate LoadBaml method");
            }
            // The existing userControl is passed as the root, so the BAML fills in this instance
            // instead of creating a new one.
            method.Invoke(null, new object[] { stream, context, userControl, true });
        }
        catch (Exception ex)
        {
            // Every failure is written to the console and thrown on to the caller.
            Console.WriteLine(ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Returns the DataContext of the nearest ancestor whose DataContext is a T. obj's own
    /// DataContext is not checked. Returns default(T) when obj is null or no match is found.
    /// </summary>
    public static T FindDataAncestor<T>(this DependencyObject obj)
    {
        if (obj == null) return default(T);

        //get parent item
        DependencyObject parentObj = VisualTreeHelper.GetParent(obj);

        //we've reached the end of the tree
        if (parentObj == null) parentObj = LogicalTreeHelper.GetParent(obj); 

        while (parentObj != null)
        {
            var fe = parentObj as FrameworkElement;
            if (fe != null)
            {
                //check if the parent matches the type we're looking for
                if (fe.DataContext is T parent) return parent;
            }

            //use the visual tree per default
            if (VisualTreeHelper.GetParent(parentObj) == null)
                parentObj = LogicalTreeHelper.GetParent(parentObj);
            else parentObj = VisualTreeHelper.GetParent(parentObj);
        }

        return default(T);
    }
}
