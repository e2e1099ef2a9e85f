using System;
using MvvmCross;

namespace ValriVio.Core.Models.Enums
{
    [Preserve(AllMembers = true)]
    public static class StoreAppExtensions
    {
        /// <summary>
        /// Any StoreApp value other than Word and Excel throws NotSupportedException.
        /// </summary>
        public static string DisplayedName(this StoreApp self)
        {
            return self switch
            {
                StoreApp.Word => "Microsoft Word",
                StoreApp.Excel => "Microsoft Excel",
                _ => throw new NotSupportedException()
            };
        }
    }
}
