// Stand-in for MvvmCross.Forms: the presentation attributes of Forms pages (MvvmCross.Forms.Presenters.Attributes),
// written from the app's calls. MvxFormsPagePresenter reads them to decide where a page goes.
using System;
using MvvmCross.Presenters.Attributes;

namespace MvvmCross.Forms.Presenters.Attributes
{
    /// <summary>Base of the Forms page attributes.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class MvxPagePresentationAttribute : MvxBasePresentationAttribute
    {
        // A field, not the virtual setter, so a derived attribute that refuses a value is not asked at
        // construction.
        private bool _wrapInNavigationPage = true;

        /// <summary>Put the page in a new NavigationPage where it is placed (default true).</summary>
        public virtual bool WrapInNavigationPage
        {
            get => _wrapInNavigationPage;
            set => _wrapInNavigationPage = value;
        }

        /// <summary>The page replaces what stands where it goes instead of being stacked on it.</summary>
        public bool NoHistory { get; set; }

        public bool Animated { get; set; } = true;

        /// <summary>When set, the page's Title.</summary>
        public string Title { get; set; }
    }

    /// <summary>Pushed on the current navigation page; the root when nothing is shown yet or with NoHistory.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class MvxContentPagePresentationAttribute : MvxPagePresentationAttribute
    {
    }

    /// <summary>Pushed on the modal stack.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class MvxModalPresentationAttribute : MvxPagePresentationAttribute
    {
    }

    public enum MasterDetailPosition
    {
        /// <summary>The master/detail page itself, as the application's MainPage.</summary>
        Root,
        /// <summary>The flyout of the master/detail page.</summary>
        Master,
        /// <summary>The detail of the master/detail page.</summary>
        Detail
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class MvxMasterDetailPagePresentationAttribute : MvxPagePresentationAttribute
    {
        public MvxMasterDetailPagePresentationAttribute()
        {
        }

        public MvxMasterDetailPagePresentationAttribute(MasterDetailPosition position)
        {
            Position = position;
        }

        public MasterDetailPosition Position { get; set; } = MasterDetailPosition.Detail;
    }
}
