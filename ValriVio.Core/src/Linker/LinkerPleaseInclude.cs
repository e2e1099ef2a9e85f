/*
 * Holds static references to MvvmCross types and their constructors. Each Include method builds
 * one instance and writes it into its own parameter, where it is dropped. The class-level Preserve
 * attribute with AllMembers keeps these methods, and with them the references. The arguments,
 * including null, serve only to choose which constructor overload is referenced.
 */
using MvvmCross.Commands;
using MvvmCross.Core;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.Plugin;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace ValriVio.Core.Linker
{
	[MvvmCross.PreserveAttribute(AllMembers = true)]
	public class LinkerPleaseInclude
	{
        public void Include(MvxSettings mvxSettings)
        {
            mvxSettings = new MvxSettings();
        }

        public void Include(MvxStringToTypeParser mvxStringToTypeParser)
        {
            mvxStringToTypeParser = new MvxStringToTypeParser();
        }

        public void Include(MvxPluginManager mvxPluginManager)
        {
            mvxPluginManager = new MvxPluginManager(null);
        }

        public void Include(MvxViewModelLoader mvxViewModelLoader)
		{
			mvxViewModelLoader = new MvxViewModelLoader(null);
		}

        /// <summary>
        /// Here the new service is not stored at all, and the first parameter goes unused. The
        /// other three parameters supply arguments of the right types for this constructor
        /// overload.
        /// </summary>
        public void Include(MvxNavigationService service, IMvxViewModelLoader loader, IMvxViewDispatcher viewDispatcher, IMvxIoCProvider ioCProvider)
		{
			new MvxNavigationService(loader, viewDispatcher, ioCProvider);
		}

        public void Include(MvxViewModelByNameLookup mvxViewModelByNameLookup)
		{
			mvxViewModelByNameLookup = new MvxViewModelByNameLookup();
		}

        public void Include(MvxViewModelViewTypeFinder mvxViewModelViewTypeFinder)
        {
            mvxViewModelViewTypeFinder = new MvxViewModelViewTypeFinder(null, null);
        }

        public void Include(MvxViewModelViewLookupBuilder mvxViewModelViewLookupBuilder)
        {
            mvxViewModelViewLookupBuilder = new MvxViewModelViewLookupBuilder();
        }

        public void Include(MvxCommandCollectionBuilder mvxCommandCollectionBuilder)
        {
            mvxCommandCollectionBuilder = new MvxCommandCollectionBuilder();
        }

        public void Include(MvxStringDictionaryNavigationSerializer mvxStringDictionaryNavigationSerializer)
        {
            mvxStringDictionaryNavigationSerializer = new MvxStringDictionaryNavigationSerializer();
        }

        public void Include(MvxChildViewModelCache mvxChildViewModelCache)
        {
            mvxChildViewModelCache = new MvxChildViewModelCache();
        }
    }
}
