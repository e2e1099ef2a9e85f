// Stand-in for Acr.UserDialogs: dialog results, written from the app's calls.
namespace Acr.UserDialogs
{
    /// <summary>An answer: whether OK was chosen, and the value given.</summary>
    public abstract class AbstractStandardDialogResult<T>
    {
        protected AbstractStandardDialogResult(bool ok, T value)
        {
            Ok = ok;
            Value = value;
        }

        /// <summary>True when the dialog was answered with OK, false when cancelled.</summary>
        public bool Ok { get; }
        public T Value { get; }
    }

    /// <summary>The answer to a prompt.</summary>
    public class PromptResult : AbstractStandardDialogResult<string>
    {
        public PromptResult(bool ok, string text) : base(ok, text)
        {
        }

        /// <summary>The text entered.</summary>
        public string Text => Value;
    }
}
