/*
 * References Android widget, MvvmCross and console members from code, so the linker keeps them
 * when they are reached only through reflection, as in data binding. Each method subscribes to the
 * events and reads or writes the properties that a binding to that type would use. The class-level
 * Preserve attribute keeps these methods from being removed in turn.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using System.Windows.Input;
using System.Collections.Specialized;
using System.ComponentModel;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using Xamarin.Essentials;

namespace ValriVio.Droid.Linker
{
    [Android.Runtime.Preserve(AllMembers = true)]
    public class LinkerPleaseInclude
    {
        /// <summary>
        /// Keeps Click and both Text accessors for buttons.
        /// </summary>
        public void Include(Button button)
        {
            button.Click += (s, e) => button.Text = button.Text + "";
        }

        public void Include(View view)
        {
            view.Click += (s, e) => view.ContentDescription = view.ContentDescription + "";
        }

        /// <summary>
        /// AfterTextChanged, Text and Hint are touched so that text bindings keep them.
        /// </summary>
        public void Include(TextView text)
        {
            text.AfterTextChanged += (sender, args) => text.Text = text.Text + "";
            text.Hint = text.Hint + "";
        }

        /// <summary>
        /// Keeps CheckedChange and both accessors of Checked.
        /// </summary>
        public void Include(CompoundButton cb)
        {
            cb.CheckedChange += (sender, args) => cb.Checked = !cb.Checked;
        }

        /// <summary>
        /// Keeps ProgressChanged and both accessors of Progress.
        /// </summary>
        public void Include(SeekBar sb)
        {
            sb.ProgressChanged += (sender, args) => sb.Progress = sb.Progress + 1;
        }

        public void Include(RadioGroup radioGroup)
        {
            radioGroup.CheckedChange += (sender, args) => radioGroup.Check(args.CheckedId);
        }

        public void Include(RatingBar ratingBar)
        {
            ratingBar.RatingBarChange += (sender, args) => ratingBar.Rating = 0 + ratingBar.Rating;
        }

        /// <summary>
        /// Keeps both accessors of the Activity Title.
        /// </summary>
        public void Include(Activity act)
        {
            act.Title = act.Title + "";
        }

        #region MvvmCross

        /// <summary>
        /// Keeps CanExecuteChanged, CanExecute and Execute, which command bindings call.
        /// </summary>
        public void Include(ICommand command)
        {
            command.CanExecuteChanged +=
                (s, e) => { if (command.CanExecute(null)) command.Execute(null); };
        }

        /// <summary>
        /// Formatting the event arguments references each property that a collection change handler
        /// reads.
        /// </summary>
        public void Include(INotifyCollectionChanged changed)
        {
            changed.CollectionChanged +=
                (s, e) => string.Format("{0}{1}{2}{3}{4}", e.Action, e.NewItems, e.NewStartingIndex, e.OldItems,
                    e.OldStartingIndex);
        }

        public void Include(INotifyPropertyChanged changed)
        {
            changed.PropertyChanged += (sender, e) => { var t = e.PropertyName; };
        }

        /// <summary>
        /// Each constructor call keeps that constructor; the arguments do not matter, because only
        /// the reference counts.
        /// </summary>
        public void Include(MvxPropertyInjector injector)
        {
            new MvxPropertyInjector();
        }

        public void Include(MvxTaskBasedBindingContext context)
        {
            context.Dispose();
            new MvxTaskBasedBindingContext().Dispose();
        }

        public void Include(MvxViewModelViewTypeFinder viewModelViewTypeFinder)
        {
            new MvxViewModelViewTypeFinder(null, null);
        }

        /// <summary>
        /// Keeps the navigation service constructor and MvxAppStart closed over MvxNullViewModel.
        /// </summary>
        public void Include(MvxNavigationService service, IMvxViewModelLoader loader, IMvxViewDispatcher viewDispatcher, IMvxIoCProvider ioCProvider)
        {
            new MvxNavigationService(loader, viewDispatcher, ioCProvider);
            new MvxAppStart<MvxNullViewModel>(null, null);
        }

        #endregion

        /// <summary>
        /// Keeps Console.Write, WriteLine and both ForegroundColor accessors, along with the listed
        /// ConsoleColor values.
        /// </summary>
        public void Include(ConsoleColor color)
        {
            Console.Write("");
            Console.WriteLine("");
            var t = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Red;
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.ForegroundColor = ConsoleColor.Magenta;
            Console.ForegroundColor = ConsoleColor.White;
            Console.ForegroundColor = ConsoleColor.Gray;
            Console.ForegroundColor = ConsoleColor.DarkGray;  
        }
    }
}
