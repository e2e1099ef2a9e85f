// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// The app's Application: the first one created is the device's (Device.Application) and the context
// behind Application.Context; activity lifecycle callbacks are told of every activity's lifecycle.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.StandIn;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        readonly List<IActivityLifecycleCallbacks> _callbacks = new List<IActivityLifecycleCallbacks>();

        public Application() : base((Context)null)
        {
            Device.RegisterApplication(this);
        }

        protected internal Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Device.RegisterApplication(this);
        }

        /// <summary>The application context of the device's app.</summary>
        public static Context Context => Device.Application;

        public override Context ApplicationContext => this;

        public virtual void OnCreate()
        {
        }

        public virtual void OnLowMemory()
        {
        }

        public virtual void OnTerminate()
        {
        }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            lock (_callbacks)
            {
                _callbacks.Add(callback);
            }
        }

        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            lock (_callbacks)
            {
                _callbacks.Remove(callback);
            }
        }

        internal void Dispatch(Action<IActivityLifecycleCallbacks> call)
        {
            List<IActivityLifecycleCallbacks> callbacks;
            lock (_callbacks)
            {
                callbacks = _callbacks.ToList();
            }

            foreach (var callback in callbacks)
            {
                call(callback);
            }
        }

        public interface IActivityLifecycleCallbacks : IJavaObject, Java.Interop.IJavaPeerable
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityStarted(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityStopped(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityDestroyed(Activity activity);
        }
    }
}
