// Stand-in for FFImageLoading: the MD5 helper, written from the app's calls (Config.MD5Helper.MD5(path)
// makes disk cache keys).
namespace FFImageLoading.Helpers
{
    public interface IMD5Helper
    {
        /// <summary>The MD5 hash of the text's UTF-8 bytes, as lower-case hex.</summary>
        string MD5(string input);
    }
}
