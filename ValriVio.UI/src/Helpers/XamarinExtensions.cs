/*
 * Extension helpers that choose values or answer checks from Device.RuntimePlatform and
 * Device.Idiom, and that search up the Xamarin.Forms element tree. The object receiver is ignored,
 * so any instance, typically this, can call them. OnPlatform and OnIdiom accept only iOS or
 * Android and only phone or tablet, and throw otherwise.
 */
using System;
using Xamarin.Forms;
using MvvmCross;
using MvvmCross.Forms.Views;
using MvvmCross.Navigation;
using Microsoft.Extensions.Logging;

namespace ValriVio.UI.Helpers
{
    [Preserve(AllMembers = true)]
    public static class XamarinExtensions
    {
        public static T OnPlatform<T>(this object ignored, T iOS, T Android)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    return iOS;
                case Device.Android:
                    return Android;
                // Any other platform, such as UWP, throws here instead of falling back to one of
                // the two values.
                default:
                    throw new InvalidOperationException($"Platform {Device.RuntimePlatform} is not supported");
            }
        }

        public static T OnIdiom<T>(this object ignored, T phone, T tablet)
        {
            switch (Device.Idiom)
            {
                case TargetIdiom.Phone:
                    return phone;
                case TargetIdiom.Tablet:
                    return tablet;
                // Desktop, TV, Watch and Unsupported idioms throw here.
                default:
                    throw new InvalidOperationException($"Idiom {Device.Idiom} is not supported");
            }
        }

        public static bool IsiOS(this object ignored)
            => Device.RuntimePlatform == Device.iOS;

        public static bool IsAndroid(this object ignored)
            => Device.RuntimePlatform == Device.Android;

        public static bool IsPhone(this object ignored)
            => Device.Idiom == TargetIdiom.Phone;

        public static bool IsTablet(this object ignored)
            => Device.Idiom == TargetIdiom.Tablet;

        public static T GetParentElement<T>(this Element self) where T : Element
        {
            if (self == null)
                return null;

            // Checks the direct Parent first and then recurses upward; at the root the call runs
            // on a null Parent and the guard above returns null, so no match gives null rather
            // than an exception.
            return self.Parent is T ? (T)self.Parent : self.Parent.GetParentElement<T>();
        }
    }
}
