using System;
using MvvmCross;

namespace ValriVio.Core.Models.Enums
{
    [Preserve(AllMembers = true)]
    public static class StoreAppExtensions
    {
        /// <summary>
        /// The product name shown in the store prompt; a value outside StoreApp throws NotSupportedException.
        /// </summary>
        public static string DisplayedName(this StoreApp self)
        {
            return self switch
            {
                StoreApp.Word => "Microsoft Word",
                StoreApp.Excel => "Microsoft Excel",
                StoreApp.Office => "Microsoft Office",
                _ => throw new NotSupportedException()
            };
        }
    }
}
