// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// AndroidX fragments: the app only names Fragment; FragmentActivity is the base of AppCompatActivity.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace AndroidX.Fragment.App
{
    public class Fragment : Java.Lang.Object
    {
        public Fragment()
        {
        }

        protected Fragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public FragmentActivity Activity => ParentFragmentManager?.Activity;

        public Context Context => Activity;

        /// <summary>
        /// In this stub this is null until the fragment is added and again after removal, whereas
        /// AndroidX's getParentFragmentManager throws IllegalStateException for an unattached
        /// fragment.
        /// </summary>
        public FragmentManager ParentFragmentManager { get; internal set; }

        public string Tag { get; internal set; }

        public Bundle Arguments { get; set; }

        public bool IsAdded => ParentFragmentManager != null;

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual void OnDestroy()
        {
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        readonly List<Fragment> _fragments = new List<Fragment>();

        internal FragmentManager(FragmentActivity activity)
        {
            Activity = activity;
        }

        internal FragmentActivity Activity { get; }

        public IList<Fragment> Fragments => _fragments.ToList();

        public Fragment FindFragmentByTag(string tag) => _fragments.LastOrDefault(f => f.Tag == tag);

        /// <summary>
        /// Adds the fragment at once, with no FragmentTransaction and no lifecycle callback such as
        /// OnCreate, unlike AndroidX, where adding goes through a committed transaction.
        /// </summary>
        internal void Add(Fragment fragment, string tag)
        {
            fragment.ParentFragmentManager = this;
            fragment.Tag = tag;
            if (!_fragments.Contains(fragment))
            {
                _fragments.Add(fragment);
            }
        }

        internal void Remove(Fragment fragment)
        {
            _fragments.Remove(fragment);
            fragment.ParentFragmentManager = null;
        }
    }

    public class FragmentActivity : Android.App.Activity
    {
        FragmentManager _supportFragmentManager;

        public FragmentActivity()
        {
        }

        protected FragmentActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public FragmentManager SupportFragmentManager => _supportFragmentManager ?? (_supportFragmentManager = new FragmentManager(this));
    }
}
