/*
 * Wraps a value with a list of validation rules and exposes the error messages and validity as
 * change-notifying properties. Validate runs every rule against the current value, collects the
 * messages of the failing rules, and updates Errors and IsValid.
 */
using System.Collections.Generic;
using System.Linq;
using MvvmCross;
using MvvmCross.ViewModels;

namespace ValriVio.Core.Models.Validations.Base
{
    [Preserve(AllMembers = true)]
	public class ValidatableObject<T> : MvxNotifyPropertyChanged, IValidity
    {
        private List<string> _errors;
        private T _value;
        private bool _isValid;

        public List<IValidationRule<T>> Validations { get; }

        public List<string> Errors
        {
            get => _errors;
            set => SetProperty(ref _errors, value);
        }

        public T Value
        {
            get => _value;
            set => SetProperty(ref _value, value);
        }

        public bool IsValid
        {
            get => _isValid;
            set => SetProperty(ref _isValid, value);
        }

        public ValidatableObject()
        {
            // Starts out valid with no errors, so nothing shows as failing before the first
            // Validate call.
            _isValid = true;
            _errors = new List<string>();
            Validations = new List<IValidationRule<T>>();
        }

        public bool Validate()
        {
            Errors.Clear();

            var errors = Validations
                .Where(v => !v.Check(Value))
                .Select(v => v.ValidationMessage);

            // A new list is assigned so SetProperty raises a change for Errors; two failing rules
            // give two messages, in rule order.
            Errors = errors.ToList();
            IsValid = !Errors.Any();

            return IsValid;
        }
    }
}
