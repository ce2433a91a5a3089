/*
 * Runs an IProcessingTarget's work on a worker thread while a modal ProcessingIndicator blocks the
 * caller, then rethrows any failure on the caller's thread. The starting thread fills the dialog
 * from the target, starts the worker (either a new STA thread or a delegate BeginInvoke with an
 * AsyncOperation), and waits in ShowDialog. The worker waits on the form's InitFormEvent, runs the
 * target with the form as its progress callback, stores any exception in _exception and closes the
 * form in finally. The caller reads _exception once the dialog returns. When ShowProgressBar is
 * false, the target runs inline with no dialog.
 */
using System;
using System.ComponentModel;
using System.Threading;
using IxbeDor.Insight.Common.Exceptions;
using log4net;

namespace IxbeDor.Insight.Common.Tools
{
    public sealed class BackGroundProcess
    {
        /// <summary>
        /// Process-wide switch read at every start; false makes each start run the target on the
        /// caller's thread with an EmptyProcessingCallBack, so there is no dialog, no cancel check
        /// and no exception wrapping.
        /// </summary>
        public static bool ShowProgressBar = true;
        private static readonly ILog _logger = LogManager.GetLogger(typeof(BackGroundProcess));

        private readonly IProcessingTarget _target;
        /// <summary>
        /// Created for each start and shared with the worker thread, which passes it to the target
        /// as the callback and closes it.
        /// </summary>
        private ProcessingIndicator _indicatorForm;
        /// <summary>
        /// Written only by the worker's catch block and read by the starting thread after
        /// ShowDialog returns.
        /// </summary>
        private Exception _exception;

        /// <summary>
        /// Raised only on the non-STA path. It is posted through the AsyncOperation, so handlers
        /// run on the synchronization context captured when the start began.
        /// </summary>
        public event EventHandler ExecuteCompleted;
        private void InvokeExecuteCompleted()
        {
            // Copying to a local means a handler that unsubscribes between the null check and the
            // call cannot cause a null invocation.
            var executeCompleted = ExecuteCompleted;
            if (executeCompleted != null)
                executeCompleted(this, EventArgs.Empty);
        }

        public BackGroundProcess(IProcessingTarget target)
        {
            _target = target;
        }

        public void StartBackgorundProcess(bool enableCancel)
        {
            StartBackgorundProcess(enableCancel, false);
        }

        /// <summary>
        /// Blocks until the work finishes, because ShowDialog returns only when the worker closes
        /// the form. It throws BackgoundExecutionException if the user cancelled or if the target
        /// threw. Cancellation is checked first, so a run that was both cancelled and failed
        /// reports the cancellation.
        /// </summary>
        public void StartBackgorundProcess(bool enableCancel, bool staIsRequired)
        {
            if (!ShowProgressBar)
            {
                _target.Execute(new EmptyProcessingCallBack());
                return;
            }

            // The form must exist before any worker starts, because the worker immediately waits
            // on its InitFormEvent and then uses it as the callback.
            _indicatorForm = new ProcessingIndicator();
            _indicatorForm.SetIsPercent(_target.IsPercentView);
            _indicatorForm.EnableCancel = enableCancel;
            _indicatorForm.Text = _target.GetDefaultTitle();
            _indicatorForm.StatusText = _target.GetDefaultStatusMessage();
            _indicatorForm.MaxIndicatorValue = _target.GetMaxIndicatorValue();
            var compositeTarget = _target as ICompositeProcessingTarget;

            // Composite targets get a second, overall progress line, initialised from the target's
            // overall message and maximum.
            if (compositeTarget != null)
            {
                _indicatorForm.SetCompositeAppearence();

                var overallStatusTarget = compositeTarget;
                _indicatorForm.OverallStatusText = overallStatusTarget.GetDefaultOverallStatusMessage();
                _indicatorForm.MaxOverallIndicatorValue = overallStatusTarget.GetMaxOverallIndicatorValue();
            }
            // STA path: a dedicated thread in a single-threaded apartment, for targets whose work
            // needs one. No AsyncOperation is created, so ExecuteCompleted is not raised.
            if (staIsRequired)
            {
                var thread = new Thread(() => StartThread(null));
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
            }
            else
            {
                // Captures the current synchronization context; it is handed to the form and later
                // used to post completion back.
                var asyncOperation = AsyncOperationManager.CreateOperation(null);
                _indicatorForm.AsyncOperation = asyncOperation;
                Action<AsyncOperation> action = StartThread;
                // The delegate BeginInvoke runs StartThread on a thread-pool thread; the
                // IAsyncResult is discarded.
                action.BeginInvoke(asyncOperation, null, null);
            }

            // Runs a modal message loop here until the worker calls DoClose.
            _indicatorForm.ShowDialog();

            if (_indicatorForm != null && _indicatorForm.Cancelled)
                throw new BackgoundExecutionException("Import process is cancelled.");
            if (_exception != null)
                throw new BackgoundExecutionException("Error while executing background process", _exception);
        }

        public static void StartBackgorundProcess(string title, string status, Action<IProcessingCallBack> action, bool enableCancel = false)
        {
            var target = new SimpleProcessingTarget(title, status, action);
            var worker = new BackGroundProcess(target);
            worker.StartBackgorundProcess(enableCancel);

        }

        public static void StartBackgorundProcess(IProcessingTarget target, bool enableCancel)
        {
            var worker = new BackGroundProcess(target);
            worker.StartBackgorundProcess(enableCancel);
        }

        /// <summary>
        /// Worker body. WaitOne with no timeout blocks until the form signals that it is
        /// initialised, so the target never reports progress before the form is ready. The finally
        /// block closes the dialog in every case, which releases the caller blocked in ShowDialog
        /// even when Execute throws.
        /// </summary>
        private void StartThread(AsyncOperation asyncOperation)
        {
            try
            {
                if (_indicatorForm.InitFormEvent.WaitOne())
                    _target.Execute(_indicatorForm);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // Other exceptions are logged and stored rather than rethrown, because nothing on
                // this worker thread would observe them; the starting thread wraps and rethrows
                // them. A ThreadAbortException is swallowed without being stored, so an aborted
                // run does not count as a failure.
                _logger.Error("Error while executing background process", ex);
                _exception = ex;
            }
            finally
            {
                _indicatorForm.DoClose();
                // The target's own Error is shown in a message box from this worker thread,
                // whether or not Execute threw, and is not passed to the caller.
                if (_target.Error != null)
                {
                    System.Windows.Forms.MessageBox.Show(_target.Error.Message,
                        "Schema getting error", System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Error);
                }
                // Null on the STA path. PostOperationCompleted both ends the operation and runs
                // the completion on the captured context.
                if (asyncOperation != null)
                {
                    asyncOperation.PostOperationCompleted(s => InvokeExecuteCompleted(), null);
                }
            }
        }
    }
}
