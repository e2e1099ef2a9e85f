/*
 * Extends the MvvmCross Forms Android presenter so that its Forms page presenter is an
 * ExtendedMvxFormsPagePresenter, created on first use and registered in the IoC container.
 */
using System.Collections.Generic;
using System.Reflection;
using ValriVio.UI;
using MvvmCross;
using MvvmCross.Core;
using MvvmCross.Forms.Presenters;
using Xamarin.Forms;

namespace ValriVio.Droid.Views
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class ExtendedMvxFormsAndroidViewPresenter : MvvmCross.Forms.Platforms.Android.Presenters.MvxFormsAndroidViewPresenter
    {
        IMvxFormsPagePresenter _formsPagePresenter;

        public ExtendedMvxFormsAndroidViewPresenter(IEnumerable<Assembly> androidViewAssemblies, Application formsApplication)
            : base(androidViewAssemblies, formsApplication)
        {
        }

        public override IMvxFormsPagePresenter FormsPagePresenter
        {
            get
            {
                // The first get builds and registers the page presenter, and later gets return the
                // cached one. The setter replaces the cached value but leaves the earlier instance
                // registered in the container.
                if (_formsPagePresenter == null)
                {
                    _formsPagePresenter = new ExtendedMvxFormsPagePresenter(this);
                    Mvx.IoCProvider.RegisterSingleton<IMvxFormsPagePresenter>(_formsPagePresenter);
                }

                return _formsPagePresenter;
            }
            set
            {
                _formsPagePresenter = value;
            }
        }

    }
}
