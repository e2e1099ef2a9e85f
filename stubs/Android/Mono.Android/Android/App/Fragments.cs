// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// Framework fragments, as far as a DialogFragment needs them: Show(FragmentManager, tag) adds the
// fragment to its activity and shows the dialog OnCreateDialog makes.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
    /// <summary>
    /// Keeps an activity's fragments in a list, where a tag lookup finds the most recently added
    /// match. A DialogFragment adds itself to the list, shows its dialog, and leaves the list when
    /// that dialog is dismissed.
    /// </summary>
    public class FragmentManager : Java.Lang.Object
    {
        readonly List<Fragment> _fragments = new List<Fragment>();

        internal FragmentManager(Activity activity)
        {
            Activity = activity;
        }

        internal Activity Activity { get; }

        public IList<Fragment> Fragments => _fragments.ToList();

        public Fragment FindFragmentByTag(string tag) => _fragments.LastOrDefault(f => f.Tag == tag);

        internal void Add(Fragment fragment)
        {
            if (!_fragments.Contains(fragment))
            {
                _fragments.Add(fragment);
            }
        }

        internal void Remove(Fragment fragment) => _fragments.Remove(fragment);
    }

    public class Fragment : Java.Lang.Object
    {
        public Fragment()
        {
        }

        protected Fragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Activity Activity => FragmentManager?.Activity;

        public Context Context => Activity;

        public FragmentManager FragmentManager { get; internal set; }

        public string Tag { get; internal set; }

        public Bundle Arguments { get; set; }

        public bool IsAdded => FragmentManager != null;

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnDestroy()
        {
        }
    }

    public class DialogFragment : Fragment
    {
        public DialogFragment()
        {
        }

        protected DialogFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Dialog Dialog { get; private set; }

        public bool Cancelable { get; set; } = true;

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);

        /// <summary>
        /// Runs the whole sequence inside this call; Android commits a fragment transaction, then
        /// creates and shows the dialog later on the main thread.
        /// </summary>
        public virtual void Show(FragmentManager manager, string tag)
        {
            FragmentManager = manager ?? throw new ArgumentNullException(nameof(manager));
            Tag = tag;
            manager.Add(this);
            OnCreate(null);
            Dialog = OnCreateDialog(null);
            if (Dialog != null)
            {
                Dialog.SetCancelable(Cancelable);
                Dialog.CancelEvent += (s, e) => OnCancel(Dialog);
                Dialog.DismissEvent += (s, e) =>
                {
                    manager.Remove(this);
                    OnDismiss(Dialog);
                };
                OnStart();
                Dialog.Show();
            }
        }

        public virtual void Dismiss()
        {
            if (Dialog != null)
            {
                Dialog.Dismiss();
            }
            else
            {
                FragmentManager?.Remove(this);
            }
        }

        public virtual void OnCancel(IDialogInterface dialog)
        {
        }

        public virtual void OnDismiss(IDialogInterface dialog)
        {
        }
    }
}
