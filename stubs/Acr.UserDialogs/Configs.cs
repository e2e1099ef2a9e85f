// Stand-in for Acr.UserDialogs: the dialog configurations, written from the app's calls.
using System;

namespace Acr.UserDialogs
{
    /// <summary>An alert with one button.</summary>
    public class AlertConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "OK";
    }

    /// <summary>A question with OK and cancel buttons.</summary>
    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "OK";
        public string CancelText { get; set; } = "Cancel";
    }

    /// <summary>A question answered with a line of text.</summary>
    public class PromptConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "OK";
        public string CancelText { get; set; } = "Cancel";
        /// <summary>Hint shown while the text is empty.</summary>
        public string Placeholder { get; set; }
        /// <summary>Text the field starts with.</summary>
        public string Text { get; set; }
        public InputType InputType { get; set; } = InputType.Default;
        /// <summary>Longest text accepted; null for no limit.</summary>
        public int? MaxLength { get; set; }
    }

    /// <summary>A short message that goes away by itself.</summary>
    public class ToastConfig
    {
        public ToastConfig(string message)
        {
            Message = message;
        }

        public string Message { get; }
        public TimeSpan Duration { get; set; } = TimeSpan.FromSeconds(2.5);
    }

    /// <summary>What a prompt accepts.</summary>
    public enum InputType
    {
        Default,
        Number
    }

    /// <summary>How a loading indicator covers the screen behind it.</summary>
    public enum MaskType
    {
        Black,
        Clear,
        None
    }
}
