using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Seldenor.PasswordAutofill.Core
{
    /// <summary>
    /// Marks an entry as the user name or password field of a sign-in form, so the platform's
    /// autofill service can fill it and save what was typed.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class TextContentTypeEffect : RoutingEffect
    {
        /// <summary>
        /// Read by the platform effect when it is attached; a later change is not applied.
        /// </summary>
        public TextContentType Type { get; set; }

        /// <summary>
        /// The name must match the platform effect's export for Forms to resolve it.
        /// </summary>
        public TextContentTypeEffect() : base($"Seldenor.{nameof(TextContentTypeEffect)}") { }
    }
}
