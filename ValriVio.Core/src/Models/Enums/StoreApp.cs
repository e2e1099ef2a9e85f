/*
 * Store apps that IAppStoreAdapter can check or open, with fixed codes 0 to 2.
 */
using MvvmCross;

namespace ValriVio.Core.Models.Enums
{
    [Preserve(AllMembers = true)]
    public enum StoreApp : int
    {
        Word = 0,

        Excel = 1,

        Office = 2
    }
}
