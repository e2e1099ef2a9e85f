/*
 * Status codes with fixed int values: 0 is OK and 1 is InvalidRequestValues.
 */
using MvvmCross;

namespace ValriVio.Core.Models.API
{
    [Preserve(AllMembers = true)]
    public enum ApiStatusCode : int
    {
        OK = 0,
        InvalidRequestValues = 1,
    }
}
