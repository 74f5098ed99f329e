// Stand-in for Acr.UserDialogs. No dialog is drawn: every dialog is written to Shown, and a question takes the next
// answer from Answers, which the host or a test fills (true/false for a confirm, the text for a prompt, the button
// for an action sheet). With no answer left, a question is cancelled.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public enum MaskType { Black, Gradient }

    public enum InputType { Default, Name, Number, Password }

    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "Ok";
        public string CancelText { get; set; } = "Cancel";
    }

    public class PromptTextChangedArgs
    {
        public string Value { get; set; }
        public bool IsValid { get; set; } = true;
    }

    public class PromptConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string Text { get; set; }
        public string Placeholder { get; set; }
        public string OkText { get; set; } = "Ok";
        public string CancelText { get; set; } = "Cancel";
        public InputType InputType { get; set; }
        public int? MaxLength { get; set; }
        public Action<PromptTextChangedArgs> OnTextChanged { get; set; }
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string text) { Ok = ok; Text = text; }
        public bool Ok { get; }
        public string Text { get; }
        public string Value => Text;
    }

    public interface IProgressDialog : IDisposable
    {
        string Title { get; set; }
        int PercentComplete { get; set; }
    }

    public interface IUserDialogs
    {
        void Alert(string message, string title = null, string okText = null);
        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);
        Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);
        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);
        Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null);
        Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", InputType inputType = InputType.Default, CancellationToken? cancelToken = null);
        void ShowLoading(string title = null, MaskType? maskType = null);
        void HideLoading();
        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);
        IProgressDialog Progress(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);
        IDisposable Toast(string title, TimeSpan? dismissTimer = null);
    }

    public class UserDialogs : IUserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new UserDialogs();

        /// <summary>Answers to the next questions, in order: a bool for a confirm, a string for a prompt or action sheet.</summary>
        public static ConcurrentQueue<object> Answers { get; } = new ConcurrentQueue<object>();

        /// <summary>Every dialog shown, as "Kind: title: message".</summary>
        public static ConcurrentQueue<string> Shown { get; } = new ConcurrentQueue<string>();

        /// <summary>Whether a loading or progress dialog is showing.</summary>
        public static bool IsLoading { get; private set; }

        static void Show(string kind, string title, string message) => Shown.Enqueue(kind + ": " + title + ": " + message);

        static T Next<T>(T cancelled) => Answers.TryDequeue(out var answer) && answer is T value ? value : cancelled;

        public void Alert(string message, string title = null, string okText = null) => Show("Alert", title, message);

        /// <summary>
        /// Completes at once, while in Acr.UserDialogs the task ends only when the user dismisses
        /// the alert.
        /// </summary>
        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
        {
            Show("Alert", title, message);
            return Task.CompletedTask;
        }

        public Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null)
        {
            Show("Confirm", config.Title, config.Message);
            return Task.FromResult(Next(false));
        }

        /// <summary>
        /// okText and cancelText are dropped here, unlike Acr.UserDialogs, which puts them on the
        /// buttons.
        /// </summary>
        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null) =>
            ConfirmAsync(new ConfirmConfig { Message = message, Title = title }, cancelToken);

        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
        {
            Show("ActionSheet", title, string.Join("|", buttons));
            return Task.FromResult(Next(cancel));
        }

        public Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null)
        {
            Show("Prompt", config.Title, config.Message);
            string text = Next<string>(null);
            if (text == null) return Task.FromResult(new PromptResult(false, config.Text));
            if (config.MaxLength is int max && text.Length > max) text = text.Substring(0, max);
            var args = new PromptTextChangedArgs { Value = text };
            config.OnTextChanged?.Invoke(args);
            // Ok here reports whether OnTextChanged left the text valid; in Acr.UserDialogs Ok
            // says whether the user pressed OK, and OnTextChanged runs as the text is typed.
            return Task.FromResult(new PromptResult(args.IsValid, args.Value));
        }

        public Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", InputType inputType = InputType.Default, CancellationToken? cancelToken = null) =>
            PromptAsync(new PromptConfig { Message = message, Title = title, Placeholder = placeholder, InputType = inputType }, cancelToken);

        public void ShowLoading(string title = null, MaskType? maskType = null) { Show("Loading", title, null); IsLoading = true; }

        public void HideLoading() => IsLoading = false;

        /// <summary>
        /// onCancel and cancelText are ignored, so no cancel button is offered, unlike
        /// Acr.UserDialogs.
        /// </summary>
        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null) =>
            new ProgressDialog(title, show);

        public IProgressDialog Progress(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null) =>
            new ProgressDialog(title, show);

        public IDisposable Toast(string title, TimeSpan? dismissTimer = null)
        {
            Show("Toast", title, null);
            return new ProgressDialog(null, false);
        }

        sealed class ProgressDialog : IProgressDialog
        {
            public ProgressDialog(string title, bool show) { Title = title; if (show) Show(); }
            public string Title { get; set; }
            public int PercentComplete { get; set; }
            public bool IsShowing { get; private set; }
            public void Show() { UserDialogs.Show("Loading", Title, null); IsShowing = IsLoading = true; }
            public void Hide() { if (IsShowing) IsShowing = IsLoading = false; }
            public void Dispose() => Hide();
        }
    }
}
