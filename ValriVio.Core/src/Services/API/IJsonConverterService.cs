/*
 * Serializes a value to text and reads values back from either a string or a stream.
 */
using MvvmCross;
using System.IO;

namespace ValriVio.Core.Services.API
{
    [Preserve(AllMembers = true)]
    public interface IJsonConverterService
    {
        string Serialize<T>(T value);

        T Deserialize<T>(string value);

        T Deserialize<T>(Stream stream);
    }
}
