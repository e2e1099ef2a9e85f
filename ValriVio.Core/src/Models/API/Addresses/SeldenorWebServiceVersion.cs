/*
 * Backend API generations, with explicit values 0 through 2.
 */
using MvvmCross;

namespace ValriVio.Core.Models.API.Addresses
{
    [Preserve(AllMembers = true)]
    public enum SeldenorWebServiceVersion
    {
        RestAPI = 0,

        WebAPIv1 = 1,

        WebAPIv2 = 2,
    }
}
