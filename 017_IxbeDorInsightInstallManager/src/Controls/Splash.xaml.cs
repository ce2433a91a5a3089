/*
 * A WPF splash control shows a fixed title and a bindable subtitle, and signals when its intro
 * animation ends. Setting AppPartName goes through the dependency-property callback into the
 * subtitle text. When SubTitleStory completes, the control clears the rectangle's stroke and
 * raises the bubbling AnimationFinished event, at most once because of the animationCompleted
 * flag. SkipAnimation sets that flag first, so a later completion raises nothing. It then removes
 * the storyboards and sets the logo, title and subtitle to fixed final values.
 */
using log4net;
using System;
using System.Windows;

namespace Ixbedor.Insight.InstallManager.Controls
{
    /// <summary>
    /// Interaction logic for Splash.xaml
    /// </summary>
    public partial class Splash : System.Windows.Controls.UserControl
    {
        private const string APP_NAME ="Insight Installation Manager";

        private static readonly ILog _logger = LogManager.GetLogger(typeof(Splash));
        public static readonly DependencyProperty AppPartNameProperty =
            DependencyProperty.Register("AppPartName", typeof(string), typeof(Splash),
            new FrameworkPropertyMetadata(ChangeAppPartName));

        public string AppPartName
        {
            get { return (string)GetValue(AppPartNameProperty); }
            set { SetValue(AppPartNameProperty, value); }
        }
        /// <summary>
        /// The metadata calls this on each change of AppPartName and passes the new value on as the
        /// subtitle's text.
        /// </summary>
        private static void ChangeAppPartName(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as Splash).UpdatePartName(e.NewValue.ToString());
        }
        private void UpdatePartName(string NewText)
        {
            SubTitleText.Text = NewText;
        }

        public static readonly RoutedEvent AnimationFinishedEvent =
        EventManager.RegisterRoutedEvent("AnimationFinished", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(Splash));

        public event RoutedEventHandler AnimationFinished
        {
            add { AddHandler(AnimationFinishedEvent, value); }
            remove { RemoveHandler(AnimationFinishedEvent, value); }
        }

        private void RaiseAnimationFinishedEvent()
        {
            _logger.Debug("RaiseAnimationFinishedEvent");
            
            RoutedEventArgs args = new RoutedEventArgs(AnimationFinishedEvent);
            // The event bubbles, so handlers on parent elements can react without holding a
            // reference to this control.
            this.RaiseEvent(args);
        }

        public Splash()
        {
            _logger.Debug("Start");
            InitializeComponent();
            TitleText.Text = APP_NAME;
            SubTitleStory.Completed += SubTitleStory_Completed;
        }

        /// <summary>
        /// Set by the completion handler or by SkipAnimation, whichever runs first, so
        /// AnimationFinished fires at most once.
        /// </summary>
        bool animationCompleted = false;

        private void SubTitleStory_Completed(object sender, EventArgs e)
        {
            _logger.Debug("SubTitleStory_Completed");
            if (!animationCompleted)
            {
                BlockRectangle.Stroke = null;
                RaiseAnimationFinishedEvent();
                animationCompleted = true;
            }
        }

        public void SkipAnimation()
        {
            _logger.Debug("SkipAnimation");
            animationCompleted = true;
            ImageStory.Remove(LogoImage);//clear Animaton properties Margin, Opacity, Width, Height
            // Clearing the triggers means they no longer start animations on the logo after it has
            // been placed by hand.
            LogoImage.Triggers.Clear();
            LogoImage.Margin = new Thickness(-434, -174, 0, 0);
            LogoImage.Opacity = 1;
            LogoImage.Width = 132;
            LogoImage.Height = 58;
            LogoShadow.Visibility = Visibility.Hidden;

            TitleText.Triggers.Clear();
            TitleText.FontSize = 16;
            TitleStory.Remove(TitleText);
            TitleText.Margin = new Thickness(-38, -230, 0, 0);
            TitleText.Opacity = 1;
            BlockRectangle.Visibility = Visibility.Hidden;


            SubTitleText.Triggers.Clear();
            SubTitleStory.Remove(SubTitleText);
            SubTitleText.Opacity = 1;
            SubTitleText.Margin = new Thickness(20, 0, 0, 0);
        }
    }
}
