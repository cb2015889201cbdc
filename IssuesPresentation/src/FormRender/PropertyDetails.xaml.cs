/*
 * Code-behind for the property details control, plus a one-way converter that subtracts the number
 * given as the binding parameter from a double.
 */
using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace IssuesPresentation.FormRender
{
  /// <summary>
  /// Interaction logic for PropertyDetails.xaml
  /// </summary>
  public partial class PropertyDetails : UserControl
    {
    public PropertyDetails()
        {
        InitializeComponent();
        }
    }

  public class SizeDecreaseConverter : IValueConverter
    {
    public object Convert (Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
    {
      // Value 200 with parameter "20" gives 180; the parameter is parsed with the current culture.
      return (double) value - double.Parse (parameter.ToString());
    }

    public object ConvertBack (Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
    {
      return null;
    }
    }
  }
