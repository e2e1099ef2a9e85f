/*
 * Code-behind for a document browser view that sets up its item templates, drag-and-drop and tap
 * handling against the bound AddressDocumentsBrowserViewModel. The constructor stores a swipe-menu
 * template and two size-specific template selectors in Resources, then routes drop-effect events
 * to the view model's loading dialog and drop command. Tap handlers find the enclosing
 * SideContextMenuView: a cell tap either opens the document or closes an open menu, and each
 * action tap runs its command and then closes the menu. When a document image finishes loading,
 * the image is shown and its placeholder icon is hidden.
 */
using FFImageLoading.Forms;
using ValriVio.Core.Models.Documents;
using ValriVio.Core.ViewModels.Addresses.Documents;
using ValriVio.UI.Helpers;
using ValriVio.UI.Views;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValriVio.UI.Pages.Addresses.Documents
{
    [XamlCompilation(XamlCompilationOptions.Compile), Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public partial class AddressesDocumentsBrowserView : ContentView
    {
        /// <summary>
        /// Casts BindingContext on every read instead of caching it, so it always reflects the
        /// current context and is null when no context is set.
        /// </summary>
        AddressDocumentsBrowserViewModel ViewModel => (AddressDocumentsBrowserViewModel)BindingContext;       

        public AddressesDocumentsBrowserView()
        {
            InitializeComponent();

            // The item templates are built in code, so they are added to the resources here and
            // the lists pick them up through DynamicResource.
            Resources["TemplateSwipeMenu"] = CellItemActionsTemplate;
            // The small layout builds its document cells from the LoadDocumentCellTemplate factory
            // and its directory cells from a template made in code.
            Resources["DataTemplateSmallSelector"] = new AddressDocumentItemViewDataTemplateSelector
            {
                Document = new DataTemplate(LoadDocumentCellTemplate),
                Directory = CreateSmallDirectoryItemTemplate()
            };
            // The large layout reuses the TemplateDirectoryLarge resource from XAML, so
            // InitializeComponent must run before this line for the lookup to find it.
            Resources["DataTemplateLargeSelector"] = new AddressDocumentItemViewDataTemplateSelector
            {
                Document = CreateLargeDocumentItemTemplate(),
                Directory = (DataTemplate)Resources["TemplateDirectoryLarge"]
            };

            // The flag is true when drop processing starts and false when it ends, so the loading
            // dialog stays up for the whole drop.
            dropEffect.Working += (object sender, bool e) => {
                if (e)
                {
                    ViewModel.Dialogs.ShowLoading();
                }
                else
                {
                    ViewModel.Dialogs.HideLoading();
                }
            };

            // The dropped local documents are passed unchanged as the parameter of the view
            // model's drop command.
            dropEffect.Drop += (object sender, IEnumerable<ILocalDocumentModel> e) =>
            {
                ViewModel.HandleDropCommand.Execute(e);
            };
        }

        void CellItemView_Tapped(object sender, EventArgs e)
        {
            // Null when the cell is not inside a side context menu; in that case a tap opens the
            // document right away.
            var contextMenu = (sender as Element)?.GetParentElement<ContextMenu.Views.SideContextMenuView>();

            if(contextMenu == null)
            {
                if ((sender as BindableObject)?.BindingContext is AddressDocumentViewModel document)
                {
                    ViewModel?.OpenDocumentCommand.Execute(document);
                }

                return;
            }

            // Any state other than Closed or Open falls through without action, so a tap during a
            // menu transition does nothing.
            switch (contextMenu.GetCurrentState())
            {
                case ContextMenu.ScrollState.Closed:
                    if ((sender as BindableObject)?.BindingContext is AddressDocumentViewModel document)
                    {
                        ViewModel?.OpenDocumentCommand.Execute(document);
                    }
                    break;

                case ContextMenu.ScrollState.Open:
                    contextMenu.ForceClose(true);
                    break;
            }
        }

        void CellItemActionDelete_Tapped(object sender, EventArgs e)
        {
            // The command runs first, and the menu is closed afterwards even when the binding
            // context is not a document.
            if ((sender as BindableObject).BindingContext is AddressDocumentViewModel document)
            {
                ViewModel.DeleteDocumentCommand.Execute(document);
            }

            (sender as Element).GetParentElement<ContextMenu.Views.SideContextMenuView>().ForceClose(true);
        }

        void CellItemActionRename_Tapped(object sender, EventArgs e)
        {
            // Same order as delete: rename runs, then the menu closes.
            if ((sender as BindableObject).BindingContext is AddressDocumentViewModel document)
            {
                ViewModel.RenameDocumentCommand.Execute(document);
            }

            (sender as Element).GetParentElement<ContextMenu.Views.SideContextMenuView>().ForceClose(true);
        }

        void CellItemActionDownload_Tapped(object sender, EventArgs e)
        {
            // Same order as delete: download runs, then the menu closes.
            if ((sender as BindableObject).BindingContext is AddressDocumentViewModel document)
            {
                ViewModel.DownloadDocumentCommand.Execute(document);
            }

            (sender as Element).GetParentElement<ContextMenu.Views.SideContextMenuView>().ForceClose(true);
        }

        void CellItemActionMenu_Tapped(object sender, EventArgs e)
        {
            var contextMenu = (sender as Element).GetParentElement<ContextMenu.Views.SideContextMenuView>();

            // Toggles the menu: a closed menu opens and an open menu closes, both animated.
            switch (contextMenu.GetCurrentState())
            {
                case ContextMenu.ScrollState.Closed:
                    contextMenu.ForceOpen(true);
                    break;
                case ContextMenu.ScrollState.Open:
                    contextMenu.ForceClose(true);
                    break;
            }
        }

        void Handle_DocumentImageLoadedSuccessfully(object sender, CachedImageEvents.SuccessEventArgs e)
        {
            // Posted to the main thread so that the visibility changes run on the UI thread
            // whichever thread raised the event.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (sender is VisualElement image)
                {
                    image.IsVisible = true;
                    var parent = image.Parent;
                    if (parent != null)
                    {
                        // Finds the sibling named labelIcon through the image's parent and hides
                        // it, so the loaded image replaces the placeholder icon.
                        parent.FindByName<VisualElement>("labelIcon").IsVisible = false;
                    }
                }
            });
        }
    }
}
