/*
 * Code-behind for a control that shows application categories as cards. On its first Loaded event
 * it builds an ApplicationViewModel, waits for it to initialize, binds it as DataContext and
 * refreshes it. Clicking a card toggles its ApplicationCategory.IsExpanded flag and runs a 240 ms
 * storyboard. The storyboard resizes the description label and rotates the expander image. When an
 * open card's description changes size, the expand animation runs again so the card follows the
 * new text height.
 */
namespace PelreLin.EvlaRia.Hub
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using WPF.Extension.Library.Media;

    /// <summary>
    /// Interaction logic for ApplicationView.xaml
    /// </summary>
    public partial class ApplicationView : UserControl
    {
        /// <summary>
        /// The is loaded
        /// </summary>
        private bool isLoaded;

        /// <summary>
        /// Element names looked up inside a list item's visual tree to reach the description label
        /// and the expander image.
        /// </summary>
        const string DescriptionName = "txtDescription";
        const string ExpanderImageName = "imgExpander";
        /// <summary>
        /// Added to the measured text height when expanding; for example, 60 units of text gives a
        /// target label height of 80.
        /// </summary>
        const int LabelPadding = 20;
        /// <summary>
        /// Degrees the expander image turns to when a card opens; collapsing turns it back to 0.
        /// </summary>
        const int RotateAngle = 90;
        /// <summary>
        /// Milliseconds, shared by each storyboard and by the animations added to it.
        /// </summary>
        const double ExpanderAnimationDuration = 240;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationView"/> class.
        /// </summary>
        public ApplicationView()
        {
            this.InitializeComponent();
            this.Loaded += this.ApplicationView_Loaded;
        }

        /// <summary>
        /// Handles the Loaded event of the ApplicationView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private async void ApplicationView_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control re-enters the visual tree. The flag is set
            // before the await, so a second Loaded during initialization cannot create another
            // view model.
            if (!this.isLoaded)
            {
                this.isLoaded = true;
                var viewModel = new ApplicationViewModel();
                // Waits while the product manager is synchronizing, at most about ten seconds,
                // before the list is bound and built.
                await viewModel.InitializeAsync();
                this.DataContext = viewModel;
                viewModel.Refresh();
            }
        }

        private void OnComponentDescriptionSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var label = sender as Label;
            // Size changes raised before the label is loaded are ignored.
            if (label == null || !label.IsLoaded)
            {
                return;
            }

            var animation = new DoubleAnimation();
            animation.From = 0;
            animation.To = label.ActualHeight;
            animation.Duration = TimeSpan.FromSeconds(1);

            label.BeginAnimation(HeightProperty, animation);
        }

        private void txtDescription_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var label = sender as Label;
            if (label == null || !label.IsLoaded)
            {
                return;
            }

            var animation = new DoubleAnimation();
            // With only From set, the height animates from 50 back to the property's non-animated
            // value.
            animation.From = 50;
            animation.Duration = TimeSpan.FromSeconds(1);

            label.BeginAnimation(HeightProperty, animation);
        }

        /// <summary>
        /// Handles the MouseLeftButtonDown event of the Card control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs" /> instance containing the event data.</param>
        private void OnCardMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var source = sender as DependencyObject;
            var listItem = source != null ? VisualTreeHelperEx.FindAncestor<ListBoxItem>(source) : null;
            // Walks up from the clicked element to its ListBoxItem; clicks whose item is not bound
            // to an ApplicationCategory do nothing.
            if (!(listItem?.DataContext is ApplicationCategory category))
            {
                return;
            }

            // The animation is chosen from the state before the toggle, so the flag has to be
            // flipped afterwards.
            if (category.IsExpanded)
            {
                this.CollapseCard(listItem);
            }
            else
            {
                this.ExpandCard(listItem);
            }

            category.IsExpanded = !category.IsExpanded;
        }

        private void OnDescriptionSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var source = sender as DependencyObject;
            var listItem = source != null ? VisualTreeHelperEx.FindAncestor<ListBoxItem>(source) : null;
            if (!(listItem?.DataContext is ApplicationCategory category))
            {
                return;
            }

            // Only open cards are re-expanded, which measures the text again; closed cards stay at
            // height 0.
            if (category.IsExpanded)
            {
                this.ExpandCard(listItem);
            }
        }

        private void ExpandCard(ListBoxItem listItem)
        {
            var storyboard = new Storyboard() { Duration = new Duration(TimeSpan.FromMilliseconds(ExpanderAnimationDuration)), };

            var description = listItem?.FindChild<Label>(DescriptionName);
            // Without the label or its TextBlock there is no target height, so neither the label
            // nor the expander is animated.
            if (description == null)
            {
                return;
            }

            var text = description.FindChild<TextBlock>(string.Empty);
            if (text == null)
            {
                return;
            }

            // Measured from the inner TextBlock because the label's own Height is the value being
            // animated.
            var height = text.ActualHeight + LabelPadding;

            this.CreateDescriptionAnimation(storyboard, description, height);
            this.CreateExpanderAnimation(storyboard, listItem.FindChild<Image>(ExpanderImageName), RotateAngle);
            storyboard.Begin();
        }

        private void CollapseCard(ListBoxItem listItem)
        {
            var storyboard = new Storyboard() { Duration = new Duration(TimeSpan.FromMilliseconds(ExpanderAnimationDuration)), };

            this.CreateDescriptionAnimation(storyboard, listItem?.FindChild<Label>(DescriptionName), 0);
            this.CreateExpanderAnimation(storyboard, listItem?.FindChild<Image>(ExpanderImageName), 0);
            storyboard.Begin();
        }

        private void CreateDescriptionAnimation(Storyboard storyboard, DependencyObject description, double to)
        {
            // Without From, the animation starts at the current value, so a card clicked
            // mid-animation reverses from where it is. EaseOut slows the end of the motion.
            var animation = new DoubleAnimation()
            {
                To = to,
                Duration = new Duration(TimeSpan.FromMilliseconds(ExpanderAnimationDuration)),
                EasingFunction = new CircleEase() { EasingMode = EasingMode.EaseOut },
            };

            Storyboard.SetTarget(animation, description);
            Storyboard.SetTargetProperty(animation, new PropertyPath("Height"));
            storyboard?.Children.Add(animation);
        }

        private void CreateExpanderAnimation(Storyboard storyboard, DependencyObject image, double to)
        {
            var animation = new DoubleAnimation()
            {
                To = to,
                Duration = new Duration(TimeSpan.FromMilliseconds(ExpanderAnimationDuration)),
            };

            Storyboard.SetTarget(animation, image);
            // This path resolves only if the image's RenderTransform is a RotateTransform.
            Storyboard.SetTargetProperty(animation, new PropertyPath("(UIElement.RenderTransform).(RotateTransform.Angle)"));
            storyboard?.Children.Add(animation);
        }
    }
}
