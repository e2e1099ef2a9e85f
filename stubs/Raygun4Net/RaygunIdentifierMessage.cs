// Stand-in for Raygun4Net: the user a report is about, written from the app's calls
// (new RaygunIdentifierMessage(userId) { IsAnonymous, FullName }).
namespace Mindscape.Raygun4Net.Messages
{
    public class RaygunIdentifierMessage
    {
        public RaygunIdentifierMessage(string user)
        {
            Identifier = user;
        }

        public string Identifier { get; set; }

        public bool IsAnonymous { get; set; }

        public string FullName { get; set; }
    }
}
