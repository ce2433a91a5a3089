/*
 * A WPF control that shows a text value and lets the user switch between a read-only view panel,
 * an edit panel and a processing panel. The Text dependency property drives the displayed text
 * through its change callback. The edit button copies Text into the edit box. OK either returns to
 * view when nothing changed, or stores the new text, shows the processing panel and raises the
 * bubbling Changed event. The host then calls FinishProcessingAnimation to return to view mode,
 * and until that call the processing panel stays visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ixbedor.Insight.InstallManager.Resources;
using log4net;

namespace Ixbedor.Insight.InstallManager.Controls
{
    public partial class EditBox
    {
        private static readonly ILog Logger =
           LogManager.GetLogger(typeof(EditBox));

        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        /// <summary>
        /// Defaults to an empty string, and ChangeText keeps ViewText in step whenever Text
        /// changes, whether set by code, a binding or the OK button.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
                             DependencyProperty.Register("Text",
                             typeof(string), typeof(EditBox),
                             new FrameworkPropertyMetadata(string.Empty, ChangeText));

        private static void ChangeText(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            // A null new value leaves ViewText showing its previous text.
            if (e.NewValue != null)
            {
                (source as EditBox).UpdateText(e.NewValue.ToString());
            }
        }
        private void UpdateText(string NewText)
        {
            // Assigning the value Text already holds does not fire the callback again, because WPF
            // calls it only on an actual change, so this does not recurse.
            Text = NewText;
            ViewText.Text = NewText;
        }

        public int MaxLength
        {
            get
            {
                // The stored value is read back through its string form and parsed again.
                return Int32.Parse(this.GetValue(MaxLengthProperty).ToString());
            }
            set
            {
                this.SetValue(MaxLengthProperty, value);
            }
        }

        /// <summary>
        /// The default of int.MaxValue never reaches ChangeMaxLength, since the callback runs only
        /// when the value changes, so EditText keeps its own limit until MaxLength is set.
        /// </summary>
        public static readonly DependencyProperty MaxLengthProperty =
                             DependencyProperty.Register("MaxLength",
                             typeof(int), typeof(EditBox),
                             new FrameworkPropertyMetadata(int.MaxValue, ChangeMaxLength));

        private static void ChangeMaxLength(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as EditBox).UpdateMaxLength(e.NewValue.ToString());
        }

        private void UpdateMaxLength(string NewLength)
        {
            int maxLength = 0;
            // Negative values are flipped, so -20 gives a limit of 20. Zero leaves EditText's
            // current limit untouched.
            if (int.TryParse(NewLength, out maxLength))
            {
                maxLength = Math.Abs(maxLength);
                if (maxLength != 0)
                {
                    EditText.MaxLength = maxLength;
                }
            }
            else
            {
                Logger.Error("MaxLength should be Int32. The current value is " + NewLength);
            }
        }

        public event RoutedEventHandler Changed
        {
            add
            {
                AddHandler(ChangedEvent, value);
            }
            remove
            {
                RemoveHandler(ChangedEvent, value);
            }
        }
        /// <summary>
        /// Bubbling, so any ancestor element can handle a confirmed rename.
        /// </summary>
        public static readonly RoutedEvent ChangedEvent =
                            EventManager.RegisterRoutedEvent("Changed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EditBox));
        private void RaiseChangedEvent()
        {
            Logger.Debug("RaiseChangedEvent");

            RoutedEventArgs newEventArgs = new RoutedEventArgs(ChangedEvent);
            RaiseEvent(newEventArgs);
        }

        public bool IsProjectOwner { get; set; }

        public EditBox()
        {
            try
            {
                Logger.Debug("Start");

                InitializeComponent();

                // The control always starts in view mode, with only the view panel visible.
                ViewPanel.Visibility = Visibility.Visible;
                EditPanel.Visibility = Visibility.Collapsed;
                ProcessPanel.Visibility = Visibility.Collapsed;

                btnEdit.Click += new RoutedEventHandler(btnEdit_Click);
                btnOK.Click += new RoutedEventHandler(btnOK_Click);
                btnCancel.Click += BtnCancelClick;

                btnEdit.Content = Resource.BtnRename;

                ViewText.Foreground = new SolidColorBrush(Color.FromRgb(0, 51, 153));
                ViewText.FontSize = 16;
            }
            catch(Exception exp)
            {
                // Failures are logged and not rethrown, so the control can end up partly
                // initialised.
                Logger.Error("General Error", exp);
            }
        }

        private void BtnCancelClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Logger.Debug("btnCancel_Click");
                // Cancel drops whatever is in EditText and leaves Text unchanged.
                ViewPanel.Visibility = Visibility.Visible;
                EditPanel.Visibility = Visibility.Collapsed;
                ProcessPanel.Visibility = Visibility.Collapsed;
            }
            catch (Exception exp)
            {
                Logger.Error("btnCancel_Click Error", exp);
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Logger.Debug("btnOK_Click");
                ProcessPanel.Background = Brushes.White;
                //if BOX text similar 
                if (EditText.Text.Equals(Text))
                {
                    // An unchanged value goes straight back to view mode without raising Changed.
                    // The comparison is case-sensitive, so "abc" versus "ABC" counts as a change.
                    ViewPanel.Visibility = Visibility.Visible;
                    EditPanel.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // Setting Text fires ChangeText, which also updates ViewText right away.
                    Text = EditText.Text;
                    ProcessText.Text = EditText.Text;

                    EditPanel.Visibility = Visibility.Collapsed;
                    // The processing panel stays visible until the host calls
                    // FinishProcessingAnimation.
                    ProcessPanel.Visibility = Visibility.Visible;

                    // Raised after Text is updated, so handlers read the new value.
                    RaiseChangedEvent();
                }
            }
            catch (Exception exp)
            {
                Logger.Error("btnOK_Click Error", exp);
            }
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Logger.Debug("btnEdit_Click");

                ViewPanel.Visibility = Visibility.Collapsed;
                EditPanel.Visibility = Visibility.Visible;
                // Every edit starts from the current Text, discarding any earlier unconfirmed
                // input.
                EditText.Text = Text;
                EditText.Focus();
            }
            catch (Exception exp)
            {
                Logger.Error("btnEdit_Click Error", exp);
            }
        }

        /// <summary>
        /// Copies Text into the view and switches from the processing panel back to view mode.
        /// </summary>
        public void FinishProcessingAnimation()
        {
            Logger.Debug("FinishProcessingAnimation");
            try
            {
                ViewText.Text = Text;
                ProcessPanel.Visibility = Visibility.Collapsed;
                ViewPanel.Visibility = Visibility.Visible;
            }
            catch(Exception exp)
            {
                Logger.Error("FinishProcessingAnimation Error", exp);
            }
        }
    }
}
