/*
 * A single HasError flag, marked JsonIgnore, that response models expose.
 */
using MvvmCross;
using Newtonsoft.Json;

namespace ValriVio.Core.Models.API
{
    [Preserve(AllMembers = true)]
    public interface IApiResponseModel
    {
        [JsonIgnore]
        bool HasError { get; }
    }
}
