using System;

namespace Elvilia.Office.Helpers
{
    /// <summary>
    /// Utility class to easily manager a new progress window.
    /// </summary>
    public class ProgressWindowHelper:
        Presentation.IProgressWindow, IDisposable
    {
        /// <summary>
        /// Record if the Dispose method has been called.
        /// </summary>
        internal bool IsDisposed { get; set; }

        /// <summary>
        /// Record if the window has been cancelled.
        /// </summary>
        internal bool IsCancelled { get; set; }

        /// <summary>
        /// Gets or sets the WPF Dispatcher.
        /// </summary>
        /// <remarks>
        /// Usually this shouldn't be set as the Dispatcher will be automatically derived from the UI
        /// thread but the facility is provided just in case.
        /// 
        /// <para>
        /// This must be set before the first instance is created.
        /// </para>
        /// </remarks>
        static public System.Windows.Threading.Dispatcher Dispatcher { get; set; }

        /// <summary>
        /// Forwards to the static property, so setting it through the interface changes it for
        /// every instance.
        /// </summary>
        System.Windows.Threading.Dispatcher Presentation.IProgressWindow.Dispatcher {
            get { return Dispatcher; }
            set { Dispatcher = value; }
        }

        Presentation.ProgressWindow _window;

        /// <summary>
        /// Gets or sets the progress window's title.
        /// </summary>
        public string Title {
            get {
                return _window.Invoke(() => _window.Title);
            }
            set {
                _window.Invoke(() => _window.Title = value);
            }
        }

        /// <summary>
        /// Gets or sets the progress window's message.
        /// </summary>
        public string Message {
            get {
                return _window.Invoke(() => _window.Message);
            }
            set {
                _window.Invoke(() => _window.Message = value);
            }
        }

        /// <summary>
        /// Gets or sets the progress value.
        /// </summary>
        /// <remarks>
        /// If this is equal to 0 or 1 the window will be indeterminate otherwise the value
        /// must be above 0 and up to 1.
        /// </remarks>
        public double Value {
            get {
                return _window.Invoke(() => _window.Value);
            }
            set {
                _window.Invoke(() => _window.Value = value);
            }
        }

        /// <summary>
        /// Gets or sets the window's owner.
        /// </summary>
        public System.Windows.Window Owner {
            get {
                return _window.Invoke(() => _window.Owner);
            }
            set {
                _window.Invoke(() => _window.Owner = value);
            }
        }

        /// <summary>
        /// Disables the window's title bar controls.
        /// </summary>
        /// <remarks>
        /// Once this is done it cannot be undone.
        /// </remarks>
        public void DisableTitleBarControls()
        {
            // Nothing in this class sets either value back, which is why the change is permanent.
            _window.Invoke(() => _window.ResizeMode = System.Windows.ResizeMode.NoResize);
            _window.Invoke(() => _window.CloseButtonHidden = true);
        }

        /// <summary>
        /// Clears the inlines in the progress message.
        /// </summary>
        public void ClearMessageInlines()
        {
            _window.Invoke(() => _window.MessageInlines.Clear());
        }

        /// <summary>
        /// Add the given inline to the progress message.
        /// </summary>
        /// <param name="item">Item to add to the inline collection.</param>
        public void AddMessageInline(System.Windows.Documents.Inline item)
        {
            _window.Invoke(() => _window.MessageInlines.Add(item));
        }

        /// <summary>
        /// Event fired if the user cancels the progress window.
        /// </summary>
        public event EventHandler Cancelled;

        /// <summary>
        /// Help class constructor.
        /// </summary>
        public ProgressWindowHelper()
        {
            // Uses the static Dispatcher, so any custom value must be set before this constructor
            // runs.
            global::Elvilia.Helpers.Safe.Invoke(Dispatcher, () => {
                // NOTE: Should always be on the UI thread.
                _window = new Presentation.ProgressWindow();
                // The window's Cancelled event reaches callers only through OnWindowCancelled,
                // which also records IsCancelled.
                _window.Cancelled += global::Elvilia.Helpers.Safe.Wrap(new EventHandler(OnWindowCancelled));
            });
        }

        /// <summary>
        /// Shows the WPF window as a dialog. Same as <see cref="System.Windows.Window.Show"/> but a
        /// name change to indicate what the function does.
        /// </summary>
        public void ShowDialog()
        {
            // Don't want to show if a race condition exists and we are disposing.
            if(_isDisposing || IsDisposed || IsCancelled)
            {
                // A cancelled or disposed helper never shows again, and the caller gets no error.
                return;
            }

            // VerifyAccess throws InvalidOperationException off the window's thread, so call this
            // on the UI thread or go through BeginShowDialog, which queues it there.
            _window.VerifyAccess();
            // If there is a cancel event handler then user can cancel.
            if(Cancelled != null)
            {
                // The cancel button appears only if a Cancelled handler is subscribed when this
                // runs. Handlers added after the window is shown do not make it visible.
                _window.CancelButton.Visibility = System.Windows.Visibility.Visible;
            }
            // Blocks the calling thread until the window is closed.
            _window.ShowDialog();
        }

        /// <summary>
        /// Shows the WPF window modelessly. Will wait until process has started before returning
        /// control back to the UI thread but will then leave the window open.
        /// </summary>
        /// <remarks>
        /// This function is useful when used in a mode where in the main UI thread the main dispatcher
        /// is kept free so that a later call to <see ref="ShowDialog"/> will display the dialog and
        /// pump messages accordingly.
        /// </remarks>
        public void BeginShowDialog()
        {
            // Don't want to show if a race condition exists and we are disposing.
            if(_isDisposing || IsDisposed || IsCancelled)
            {
                // ShowDialog checks these flags again when the queued call runs, because they may
                // change before it gets there.
                return;
            }

            // Cannot execute on the UI thread.
            global::Elvilia.Helpers.Safe.BeginInvoke(Dispatcher, new Action(this.ShowDialog));
        }

        /// <summary>
        /// Generate the Cancelled event whenever the user clicks the special cancel button on the LHS of
        /// the window.
        /// </summary>
        /// <param name="sender"><see cref="Presentation.ProgressWindow"/> instance that triggered the cancel event.</param>
        /// <param name="eventArgs">Event argument information.</param>
        private void OnWindowCancelled(object sender, EventArgs eventArgs)
        {
            // Set before raising the event so later show calls do nothing, even when no handler is
            // subscribed.
            IsCancelled = true;

            if(Cancelled != null)
            {
                // The sender passed on is the window, not this helper.
                Cancelled(sender, eventArgs);
            }
        }

        #region IDisposable implementation
        /// <summary>
        /// Implement the IDisposable Dispose function.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        bool _isDisposing = false;

        /// <summary>
        /// Implementation of the IDisposable pattern.
        /// </summary>
        /// <param name="isDisposing">Flag to indicate this is being disposed locally (true) or
        /// remotely via finalization (false).</param>
        protected virtual void Dispose(bool isDisposing)
        {
            // A second Dispose does nothing.
            if(IsDisposed)
            {
                return;
            }

            // Only want to dispose the window, if we are disposing everything.
            if(isDisposing && _window != null)
            {
                // Set before Close so that a ShowDialog already queued by BeginShowDialog returns
                // without showing the window.
                _isDisposing = true;
                // This function must execute on the UI thread.
                _window.Invoke(() => {
                    _window.Close();
                });
                _window = null;
            }

            // Set even when called with false, in which case the window is left open.
            IsDisposed = true;
        }
        #endregion
    }
}
