/*
 * A ListView with a bindable YOffset value, which this class stores but does not act on.
 */
using MvvmCross;
using Xamarin.Forms;

namespace ValriVio.UI.Views
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class ExtendedListView : Xamarin.Forms.ListView
    {
        /// <summary>
        /// The default is cast to double because BindableProperty.Create rejects a default whose
        /// type differs from returnType; a plain int 0 would throw.
        /// </summary>
        public static readonly BindableProperty YOffsetProperty = BindableProperty.Create(
          propertyName: nameof(YOffset),
          returnType: typeof(double),
          declaringType: typeof(ExtendedListView),
          defaultValue: (double)0);

        public double YOffset
        {
            get { return (double)GetValue(YOffsetProperty); }
            set { SetValue(YOffsetProperty, value); }
        }

        /// <summary>
        /// This is the only constructor, so every instance must be created with an explicit caching
        /// strategy, which goes to the base ListView unchanged.
        /// </summary>
        public ExtendedListView(ListViewCachingStrategy cachingStrategy)
          : base(cachingStrategy)
        {
        }
    }
}
