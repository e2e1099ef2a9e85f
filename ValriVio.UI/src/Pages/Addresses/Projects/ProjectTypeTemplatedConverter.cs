namespace ValriVio.UI.Pages.Addresses.Projects;

using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

/// <summary>
/// Project type templated converter.
/// </summary>
[Preserve(AllMembers = true)]
public class ProjectTypeTemplatedConverter<T>: IValueConverter
{
    /// <summary>
    /// Gets default value.
    /// </summary>
    private T Default => this.DQ;

    /// <summary>
    /// Gets or sets the value for the DQ project type.
    /// </summary>
    public T DQ { get; set; }

    /// <summary>
    /// Gets or sets the value for the RQ project type.
    /// </summary>
    public T RQ { get; set; }

    /// <summary>
    /// Gets or sets the value for the PQ project type.
    /// </summary>
    public T PQ { get; set; }

    /// <summary>
    /// An implementation of the IValueConverter interface.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="targetType">The target type.</param>
    /// <param name="parameter">The parameter.</param>
    /// <param name="culture">The culture.</param>
    /// <returns>
    /// An object.
    /// </returns>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Any value that is not a string, including null, falls back to the DQ value, so a missing
        // project type still renders as DQ.
        if (value is not string cvalue)
        {
            return this.Default;
        }

        // Each type matches both its coded form, such as "2::RQ", and its bare name, since nameof
        // yields "RQ"; matching is exact and case-sensitive.
        switch (cvalue)
        {
            case "1::DQ":
            case nameof(this.DQ): return this.DQ;
            case "2::RQ":
            case nameof(this.RQ): return this.RQ;
            case "3::PQ":
            case nameof(this.PQ): return this.PQ;
            // Unknown codes also fall back to the DQ value rather than throwing.
            default:
                return this.Default;
        }
    }
    
    /// <summary>
    /// The not supported.
    /// </summary>
    public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
        => throw new NotSupportedException();
}
