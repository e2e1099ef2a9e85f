namespace Seldenor.PasswordAutofill.Core
{
    /// <summary>
    /// The platform's password autofill service.
    /// </summary>
    public interface IPasswordAutofillAdapter
    {
        /// <summary>
        /// Tells the autofill service that the entered credentials were accepted, so it can offer
        /// to remember them.
        /// </summary>
        void Commit();
    }
}
