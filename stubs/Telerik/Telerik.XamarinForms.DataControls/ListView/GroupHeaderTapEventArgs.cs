// Stand-in for Telerik UI for Xamarin: the arguments of RadListView.GroupHeaderTapped, written from the
// app's calls (the app's handlers take GroupHeaderTapEventArgs).
using System;
using Telerik.XamarinForms.Common.Data;

namespace Telerik.XamarinForms.DataControls.ListView
{
    public class GroupHeaderTapEventArgs : EventArgs
    {
        public GroupHeaderTapEventArgs(IDataGroup group)
        {
            Group = group;
        }

        /// <summary>The group whose header was tapped; it has already been expanded or collapsed.</summary>
        public IDataGroup Group { get; }
    }
}
