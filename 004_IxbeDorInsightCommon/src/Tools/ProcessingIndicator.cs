/*
 * A WinForms progress dialog that a background job drives through the IProcessingCallBack
 * interface, a do-nothing callback with the same interface, and a target that wraps a delegate.
 * The worker thread calls the dialog's Set methods, and each one goes through the private Invoke
 * helper, which drops the call once the form is disposed and marshals it to the dialog's thread
 * when needed. The worker should wait on InitFormEvent before its first call. The Cancel button
 * only raises the Cancelled flag, so stopping the work is up to the code that reads it.
 * SimpleProcessingTarget runs its delegate with the callback, keeps any exception in Error and
 * rethrows it.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

namespace IxbeDor.Insight.Common.Tools
{
    /// <summary>
    /// The progress dialog a background process reports to: a title, one or two status lines with
    /// their progress bars and an optional Cancel button. Calls from the worker thread are marshalled
    /// to the dialog's thread.
    /// </summary>
    public class ProcessingIndicator : Form, IProcessingCallBack
    {
        private readonly Guid _id = Guid.NewGuid();
        /// <summary>
        /// The overall label and bar stay hidden until SetCompositeAppearence or
        /// OverallStatusVisible turns them on.
        /// </summary>
        private readonly Label _overallStatusLabel = new Label { Dock = DockStyle.Top, Visible = false };
        private readonly ProgressBar _overallProgress = new ProgressBar { Dock = DockStyle.Top, Visible = false };
        private readonly Label _statusLabel = new Label { Dock = DockStyle.Top };
        private readonly ProgressBar _progress = new ProgressBar { Dock = DockStyle.Top };
        private readonly Button _cancelButton = new Button { Text = "Cancel", Dock = DockStyle.Bottom };
        private bool _isPercent;

        public ProcessingIndicator()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ControlBox = false;
            Width = 420;
            Height = 160;
            // Top-docked controls added later are placed nearer the top, so the overall label
            // comes first, then its bar, then the step label and the step bar, with Cancel docked
            // at the bottom.
            Controls.Add(_cancelButton);
            Controls.Add(_progress);
            Controls.Add(_statusLabel);
            Controls.Add(_overallProgress);
            Controls.Add(_overallStatusLabel);
            // The click only sets the flag and leaves the dialog open; the work goes on until
            // something reads Cancelled.
            _cancelButton.Click += (sender, args) => Cancelled = true;
            // Shown fires after the window handle exists, so a worker released by this event can
            // safely marshal calls with Control.Invoke.
            Shown += (sender, args) => InitFormEvent.Set();
        }

        /// <summary>
        /// Set once the dialog is shown; the worker waits for it before it starts reporting.
        /// </summary>
        public ManualResetEvent InitFormEvent { get; } = new ManualResetEvent(false);

        public AsyncOperation AsyncOperation { get; set; }

        public bool EnableCancel
        {
            get => _cancelButton.Visible;
            set => _cancelButton.Visible = value;
        }

        public string StatusText
        {
            get => _statusLabel.Text;
            set => _statusLabel.Text = value;
        }

        public string OverallStatusText
        {
            get => _overallStatusLabel.Text;
            set => _overallStatusLabel.Text = value;
        }

        public int MaxIndicatorValue
        {
            get => _progress.Maximum;
            // A negative maximum is raised to 0, because ProgressBar rejects a negative Maximum.
            set => _progress.Maximum = Math.Max(0, value);
        }

        public int MaxOverallIndicatorValue
        {
            get => _overallProgress.Maximum;
            set => _overallProgress.Maximum = Math.Max(0, value);
        }

        public bool Cancelled { get; set; }

        public bool IsPercent
        {
            set => SetIsPercent(value);
        }

        public bool OverallStatusVisible
        {
            // Unlike SetCompositeAppearence, this does not change the dialog's height.
            set => Invoke(() => _overallStatusLabel.Visible = _overallProgress.Visible = value);
        }

        /// <summary>
        /// Percent mode fixes the step bar's maximum at 100; turning it off keeps whatever maximum
        /// is already set.
        /// </summary>
        public void SetIsPercent(bool isPercent)
        {
            _isPercent = isPercent;
            if (isPercent)
                _progress.Maximum = 100;
        }

        /// <summary>
        /// Shows the overall line and bar above the current step's.
        /// </summary>
        public void SetCompositeAppearence()
        {
            _overallStatusLabel.Visible = true;
            _overallProgress.Visible = true;
            // Each call adds 50 pixels of height to make room for the extra line and bar. The call
            // is not marshalled, so it must run on the dialog's thread.
            Height += 50;
        }

        public void DoClose()
        {
            Invoke(Close);
        }

        public void SetTitle(string title) => Invoke(() => Text = title);

        public void SetOverallStatusMessage(string overallStatus) => Invoke(() => OverallStatusText = overallStatus);

        public void SetStatusMessage(string status) => Invoke(() => StatusText = status);

        /// <summary>
        /// In percent mode the argument is ignored, so SetMaxIndicatorValue(250) still gives a
        /// maximum of 100.
        /// </summary>
        public void SetMaxIndicatorValue(int maxValue) => Invoke(() => MaxIndicatorValue = _isPercent ? 100 : maxValue);

        /// <summary>
        /// The value is clamped into the bar's range, because ProgressBar throws on values outside
        /// it; with a maximum of 100, 150 becomes 100 and -5 becomes 0.
        /// </summary>
        public void SetCurrentIndicatorValue(int current) => Invoke(() => _progress.Value = Math.Max(_progress.Minimum, Math.Min(_progress.Maximum, current)));

        public void SetOverallMaxIndicatorValue(int overallMaxValue) => Invoke(() => MaxOverallIndicatorValue = overallMaxValue);

        public void SetCurrentOverallIndicatorValue(int current) => Invoke(() => _overallProgress.Value = Math.Max(_overallProgress.Minimum, Math.Min(_overallProgress.Maximum, current)));

        public void SetErrorMessage(string errorMessage) => Invoke(() => StatusText = errorMessage);

        /// <summary>
        /// Passing false leaves the bar where it is.
        /// </summary>
        public void SetComplete(bool complete) => Invoke(() => _progress.Value = complete ? _progress.Maximum : _progress.Value);

        /// <summary>
        /// Cancelled is cleared along with both bars, so the same dialog can serve another run.
        /// </summary>
        public void Reset() => Invoke(() => { _progress.Value = 0; _overallProgress.Value = 0; Cancelled = false; });

        public Guid GetId() => _id;

        private void Invoke(Action action)
        {
            // Calls that arrive after the form is disposed are dropped instead of being invoked on
            // a dead control.
            if (IsDisposed)
                return;
            // Control.Invoke blocks the worker until the UI thread has run the action.
            if (InvokeRequired)
                base.Invoke(action);
            else
                action();
        }
    }

    /// <summary>
    /// A callback that shows nothing: used when the progress dialog is switched off.
    /// </summary>
    public class EmptyProcessingCallBack : IProcessingCallBack
    {
        private readonly Guid _id = Guid.NewGuid();

        public void SetTitle(string title) { }
        public void SetOverallStatusMessage(string overallStatus) { }
        public void SetStatusMessage(string status) { }
        public void SetMaxIndicatorValue(int maxValue) { }
        public void SetCurrentIndicatorValue(int current) { }
        public void SetOverallMaxIndicatorValue(int overallMaxValue) { }
        public void SetCurrentOverallIndicatorValue(int current) { }
        public bool IsPercent { set { } }
        public bool OverallStatusVisible { set { } }
        /// <summary>
        /// The flag is still stored, so a caller can set Cancelled and read it back even without a
        /// dialog.
        /// </summary>
        public bool Cancelled { get; set; }
        public void SetErrorMessage(string errorMessage) { }
        public void SetComplete(bool complete) { }
        public void Reset() { }
        public Guid GetId() => _id;
    }

    /// <summary>
    /// A processing target made of a title, a status text and the action to run.
    /// </summary>
    public class SimpleProcessingTarget : IProcessingTarget
    {
        private readonly string _title;
        private readonly string _status;
        private readonly Action<IProcessingCallBack> _action;

        public SimpleProcessingTarget(string title, string status, Action<IProcessingCallBack> action)
        {
            _title = title;
            _status = status;
            _action = action;
        }

        public void Execute(IProcessingCallBack callBack)
        {
            try
            {
                _action(callBack);
            }
            catch (Exception ex)
            {
                // The exception is kept for later inspection, and the bare throw keeps its
                // original stack trace.
                Error = ex;
                throw;
            }
        }

        public string GetDefaultTitle() => _title;

        public string GetDefaultStatusMessage() => _status;

        /// <summary>
        /// Together with IsPercentView, this makes the callback report progress on a fixed 0 to 100
        /// scale.
        /// </summary>
        public int GetMaxIndicatorValue() => 100;

        public bool IsPercentView => true;

        public Exception Error { get; private set; }
    }
}
