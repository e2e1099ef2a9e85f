namespace Seldenor.PasswordAutofill.Core
{
    /// <summary>
    /// What a text field holds, as told to the autofill service.
    /// </summary>
    public enum TextContentType
    {
        Username,
        Password,
    }
}
