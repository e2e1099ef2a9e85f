/*
 * Class-only attribute that holds a single read-only boolean passed to its constructor.
 */
using System;
using MvvmCross;

namespace ValriVio.UI.Views
{
    [Preserve(AllMembers = true)]
    [AttributeUsage(AttributeTargets.Class)]
    public class PreventMasterDetailPageGestureAttribute : Attribute
    {
        public bool Prevent { get; }

        public PreventMasterDetailPageGestureAttribute(bool prevent)
        {
            Prevent = prevent;
        }
    }
}
