// Part of the headless phone (stand-in for what the system draws over the app): the alerts,
// action sheets and prompts Xamarin.Forms asks for, which stay pending until the person answers;
// the toasts shown; and the addresses handed to the system to open (Device.OpenUri).
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Headless
{
    public enum DialogKind { Alert, ActionSheet, Prompt }

    public sealed class Dialog
    {
        readonly AlertArguments alert;
        readonly ActionSheetArguments sheet;
        readonly PromptArguments prompt;

        internal Dialog(Page page, AlertArguments args)
        {
            Page = page;
            Kind = DialogKind.Alert;
            alert = args;
            Title = args.Title;
            Message = args.Message;
            Buttons = new[] { args.Accept, args.Cancel }.Where(b => b != null).ToList();
        }

        internal Dialog(Page page, ActionSheetArguments args)
        {
            Page = page;
            Kind = DialogKind.ActionSheet;
            sheet = args;
            Title = args.Title;
            var buttons = new List<string>();
            if (args.Destruction != null)
                buttons.Add(args.Destruction);
            if (args.Buttons != null)
                buttons.AddRange(args.Buttons.Where(b => b != null));
            if (args.Cancel != null)
                buttons.Add(args.Cancel);
            Buttons = buttons;
        }

        internal Dialog(Page page, PromptArguments args)
        {
            Page = page;
            Kind = DialogKind.Prompt;
            prompt = args;
            Title = args.Title;
            Message = args.Message;
            Buttons = new[] { args.Accept, args.Cancel }.Where(b => b != null).ToList();
        }

        public DialogKind Kind { get; }
        public Page Page { get; }
        public string Title { get; }
        public string Message { get; }
        public IReadOnlyList<string> Buttons { get; }

        /// <summary>The line the screen shows, e.g. `ALERT title | message | [OK] [Cancel]`.</summary>
        public string Text
        {
            get
            {
                string buttons = string.Join(" ", Buttons.Select(b => "[" + b + "]"));
                switch (Kind)
                {
                    case DialogKind.Alert:
                        return "ALERT " + Title + " | " + Message + " | " + buttons;
                    case DialogKind.ActionSheet:
                        return "ACTION SHEET " + Title + " | " + buttons;
                    default:
                        string value = !string.IsNullOrEmpty(prompt.InitialValue) ? prompt.InitialValue
                            : prompt.Placeholder != null ? "(" + prompt.Placeholder + ")" : "";
                        return "PROMPT " + Title + " | " + Message + " | " + value + " | " + buttons;
                }
            }
        }

        /// <summary>
        /// Presses the button with that text (alert, action sheet) or answers a prompt with the text
        /// typed; false when an alert or action sheet has no such button.
        /// </summary>
        public bool Answer(string text)
        {
            switch (Kind)
            {
                case DialogKind.Alert:
                    if (text == alert.Accept) { Close(); alert.SetResult(true); return true; }
                    if (text == alert.Cancel) { Close(); alert.SetResult(false); return true; }
                    return false;
                case DialogKind.ActionSheet:
                    if (!Buttons.Contains(text))
                        return false;
                    Close();
                    sheet.SetResult(text);
                    return true;
                default:
                    Close();
                    prompt.SetResult(text);
                    return true;
            }
        }

        /// <summary>Back key or a tap outside: the dialog is cancelled.</summary>
        public void Cancel()
        {
            Close();
            switch (Kind)
            {
                case DialogKind.Alert: alert.SetResult(false); break;
                case DialogKind.ActionSheet: sheet.SetResult(null); break;
                default: prompt.SetResult(null); break;
            }
        }

        void Close() => Display.Remove(this);
    }

    public static class Display
    {
        static readonly object gate = new object();
        static readonly List<Dialog> dialogs = new List<Dialog>();
        static readonly List<string> toasts = new List<string>();
        static readonly List<string> opened = new List<string>();
        static readonly object subscriber = new object();
        static bool subscribed;

        /// <summary>The dialogs on screen, the top one last.</summary>
        public static IReadOnlyList<Dialog> Dialogs
        {
            get { lock (gate) return dialogs.ToList(); }
        }

        /// <summary>Every toast shown since the last Reset.</summary>
        public static IReadOnlyList<string> Toasts
        {
            get { lock (gate) return toasts.ToList(); }
        }

        /// <summary>Every address handed to the system since the last Reset.</summary>
        public static IReadOnlyList<string> Opened
        {
            get { lock (gate) return opened.ToList(); }
        }

        public static void ShowToast(string text)
        {
            lock (gate) toasts.Add(text);
        }

        public static void Open(Uri uri)
        {
            lock (gate) opened.Add(uri.ToString());
        }

        /// <summary>Clears the screen of dialogs, toasts and opened addresses (the pending dialogs are dropped unanswered).</summary>
        public static void Reset()
        {
            lock (gate)
            {
                dialogs.Clear();
                toasts.Clear();
                opened.Clear();
            }
        }

        internal static void Remove(Dialog dialog)
        {
            lock (gate) dialogs.Remove(dialog);
        }

        static void Add(Dialog dialog)
        {
            lock (gate) dialogs.Add(dialog);
        }

        /// <summary>Takes the dialog requests Xamarin.Forms sends (once per process: MessagingCenter is process-wide).</summary>
        internal static void Subscribe()
        {
            if (subscribed)
                return;
            subscribed = true;
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, args) => Add(new Dialog(page, args)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, args) => Add(new Dialog(page, args)));
            MessagingCenter.Subscribe<Page, PromptArguments>(subscriber, Page.PromptSignalName, (page, args) => Add(new Dialog(page, args)));
        }
    }
}
