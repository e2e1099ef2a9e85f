namespace ValriVio.UI.Pages.Addresses.Documents;

using System;
using ValriVio.Core.ViewModels.Addresses.Documents;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

/// <summary>
/// Address document item view data template selector.
/// </summary>
[Preserve( AllMembers = true )]
public class AddressDocumentItemViewDataTemplateSelector
    : DataTemplateSelector
{
    /// <summary>
    /// Gets or sets the document.
    /// </summary>
    public DataTemplate Document { get; set; }

    /// <summary>
    /// Gets or sets the directory.
    /// </summary>
    public DataTemplate Directory { get; set; }

    /// <summary>
    /// Called when [select template].
    /// </summary>
    /// <param name="item">The item.</param>
    /// <param name="container">The container.</param>
    /// <returns>A <see cref="DataTemplate"/>.</returns>
    /// <exception cref="NotSupportedException">Thrown when the item is not an address document.</exception>
    protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
    {
        // Only address document view models are accepted; a null item also throws, with an empty
        // type name in the message.
        if( item is not AddressDocumentViewModel v )
        {
            throw new NotSupportedException(
                $"Type {item?.GetType()} is not supported" );
        }
        
        // Anything not marked as a directory gets the document template, so the directory template
        // is used only when IsDirectory is true.
        if( false == v.IsDirectory )
        {
            return this.Document;
        }

        return this.Directory;
    }
}
