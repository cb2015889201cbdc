using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PwdiProject;
using PwdiProjectPresentation.Converters;
using PwdiProjectPresentation.Messages;
using PwdiProjectPresentationDocument;

namespace PwdiProjectPresentation.ProjectPresentation
{
    /// <summary>
    /// Interaction logic for PropertyPanel.xaml
    /// </summary>
    public partial class PropertyPanel : UserControl
    {
        private static readonly BoolToYesNoConverter boolValConv = new BoolToYesNoConverter();

        public  PropertyPanel()
        {
            InitializeComponent();
            DataContextChanged += PropertyPanel_DataContextChanged;
        }

        private void PropertyPanel_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            itemsControl.ItemsSource = GetObjectVm(DataContext);
        }

        /// <summary>
        /// Uses Reflection engine to analyze properties and custom attributes and produces instances of NameValue class with properties that should be displayed in PropertyPanel
        /// </summary>
        /// <param name="obj">Object to process with Reflection</param>
        /// <returns>List of NameValue instances with proper order to display in PropertyPanel</returns>
        private static List<NameValue> GetObjectVm(object obj)
        {
            // Null clears the panel. Items are display rows of readable public instance
            // properties.
            if (obj == null) return null;
            // get the list of properties available for object
            var properties = obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(pi => pi.CanRead).ToList();

            NameValue firstItem = null;
            var list = new List<NameValue>();

            foreach (var propertyInfo in properties)
            {
                var displayName = propertyInfo.Name;
                var isVisible = true;
                // check custom attributes for each property
                foreach (var attr in propertyInfo.GetCustomAttributes(true))
                {
                    // A non-browsable attribute stops the scan and hides the property. A
                    // DisplayAttribute that appears after it is never applied.
                    if (attr is BrowsableAttribute)
                    {
                        isVisible = ((BrowsableAttribute) attr).Browsable;
                        if (isVisible) continue;
                        break;
                    }
                    if (attr is DisplayAttribute) // use DisplayAttribute instead of DisplayName, because DisplayName requires Resource file name
                    {
                        var da = (DisplayAttribute)attr;
                        displayName = da.GetName();
                    }
                }
                if (!isVisible) continue;
                var value = propertyInfo.GetValue(obj);
                // Null, empty string and NaN values are omitted rather than shown blank.
                if (value == null) continue;
                if (value is string && (string)value == "") continue;
                if (value is double && double.IsNaN((double)value)) continue;

                var strval = value != null ? value.ToString() : "";
                // asjust text representation for special types
                if (propertyInfo.PropertyType.IsEnum) strval = value.GetEnumDisplayValue();
                if (propertyInfo.PropertyType == typeof(bool) || propertyInfo.PropertyType == typeof(bool?))
                {
                    strval = boolValConv.Convert(value, typeof(string), null, null) as string;
                }
                // if IList<Role> => concatenate string representation
                if (propertyInfo.PropertyType.IsGenericType && value is IList 
                    && propertyInfo.PropertyType.GenericTypeArguments.Length == 1 && propertyInfo.PropertyType.GenericTypeArguments[0] == typeof(Role))
                {
                    var roles = (IList<Role>) value;
                    // Roles are joined with ", ", for example "Admin, Viewer". An empty list
                    // yields "".
                    strval = roles.Any() ? roles.Select(v => EnumRoleToStringConverter.GetName(v)).Aggregate((current, next) => current + ", " + next) : "";
                }
                // check for special case when Mapped Project is stored under ProjectShare local path and we need to get remote URL
                if (propertyInfo.Name == "LinkedPath")
                {
                    var pi = obj as ILinkedItem;
                    // ProjectShare-mapped items show the remote path in place of the local one.
                    if (obj is ILinkedItem && pi != null && pi.IsProjectShareMapped)
                    {
                        strval = strval.GetProjectSharePath();
                    }
                }
                // Values starting with pw:\ are styled as links. The click handler opens anything
                // starting with "pw:".
                var newItem = new NameValue { Name = displayName, Value = strval, IsHyperlink = strval.StartsWith("pw:\\")};
                // The Name row is pinned first and the remaining rows are sorted by display name.
                // If several rows match, only the last one is kept.
                if (newItem.Name == LocalizedStrings.PropertyPanel_GetObjectVm_Name)
                    firstItem = newItem;
                else
                    list.Add(newItem);
            }
            list = list.OrderBy(itm => itm.Name).ToList();
            if (firstItem != null)
                list.Insert(0, firstItem);
            return list;
        }

        // Hyperlink processing helpers
        private void TextBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Links open only with Ctrl held alone, so a plain click still lets the user select
            // the text.
            if (Keyboard.Modifiers != ModifierKeys.Control) return;
            var tb = sender as TextBox;
            if (tb == null) return;
            try
            {
                if (tb.Text.StartsWith("pw:"))
                {
                    // Failures are logged but never shown as a dialog.
                    Process.Start(tb.Text);
                }
            }
            catch
            {
                Ump.Provider.WriteError("Cannot open the location:" + (string.IsNullOrEmpty(tb.Text) ? "" : tb.Text), false);
            }
        }
    }

    /// <summary>
    /// Used by PropertyPanel.
    /// </summary>
    public class NameValue
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public bool IsHyperlink { get; set; }
    }
}
