// Stand-in for FFImageLoading: the MD5 helper, written from the app's calls (Config.MD5Helper.MD5(path)).
using System;
using System.Text;

namespace FFImageLoading.Helpers
{
    public class MD5Helper : IMD5Helper
    {
        public string MD5(string input)
        {
            var hash = System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(input ?? string.Empty));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }
    }
}
