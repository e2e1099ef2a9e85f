// Stand-in for MvvmCross.Forms: the Forms application base (MvvmCross.Forms.Core), written from the app's
// calls. The app's App.xaml is rooted in it; the platform setup creates it and the page presenter places the
// pages in its MainPage.
using Xamarin.Forms;

namespace MvvmCross.Forms.Core
{
    /// <summary>The Forms Application the Mvx Forms setup creates. Start, sleep and resume reach the app's
    /// OnStart, OnSleep and OnResume through Forms' SendStart, SendSleep and SendResume.</summary>
    public class MvxFormsApplication : Application
    {
        public MvxFormsApplication()
        {
        }
    }
}
