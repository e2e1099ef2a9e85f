/*
 * Contract for objects that receive the app's start, resume and sleep callbacks.
 */
using MvvmCross;

namespace ValriVio.UI.Views
{
    [Preserve(AllMembers = true)]
    public interface IAppLifecycleObserver
    {
        void OnStart();

        void OnResume();

        void OnSleep();
    }
}
