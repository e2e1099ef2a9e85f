// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// Text change events of TextView/EditText and the input types an entry can ask for.
using System;
using System.Collections.Generic;
using Java.Lang;

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 0x1,
        ClassNumber = 0x2,
        ClassPhone = 0x3,
        ClassDatetime = 0x4,
        TextVariationUri = 0x10,
        TextVariationEmailAddress = 0x20,
        TextVariationPassword = 0x80,
        TextVariationVisiblePassword = 0x90,
        NumberFlagSigned = 0x1000,
        NumberFlagDecimal = 0x2000,
        NumberVariationPassword = 0x10,
        TextFlagCapCharacters = 0x1000,
        TextFlagCapWords = 0x2000,
        TextFlagCapSentences = 0x4000,
        TextFlagAutoCorrect = 0x8000,
        TextFlagMultiLine = 0x20000,
        TextFlagNoSuggestions = 0x80000,
    }

    /// <summary>
    /// This IEditable adds no members to ICharSequence, unlike Android's Editable, which declares
    /// Append, Insert, Replace, Delete and Clear, so text handed over this way can only be read.
    /// </summary>
    public interface IEditable : ICharSequence
    {
    }

    /// <summary>The text after a change, as AfterTextChanged hands it over.</summary>
    sealed class EditableText : Java.Lang.Object, IEditable
    {
        readonly string _text;

        public EditableText(string text)
        {
            _text = text ?? string.Empty;
        }

        public int Length() => _text.Length;

        public char CharAt(int index) => _text[index];

        public IEnumerator<char> GetEnumerator() => _text.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => _text;
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int beforeCount, int afterCount)
        {
            Text = text;
            Start = start;
            BeforeCount = beforeCount;
            AfterCount = afterCount;
        }

        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable)
        {
            Editable = editable;
        }

        public IEditable Editable { get; }
    }
}
