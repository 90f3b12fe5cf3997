using System.Windows;
using System.Windows.Controls;

namespace PelreLin.EvlaRia.Hub
{
    /// <summary>
    /// Contains attached dependency properties and associates event handlers for <see cref="TextBlock"/> controls.
    /// Need to know whether the text rendered in a TextBlock has been clipped because the text does not fit
    /// within the constraints applied to it.
    /// From: https://stackoverflow.com/questions/2207252/capture-event-when-text-is-trimmed-in-combination-with-textwrapping.
    /// </summary>
    public static class TextBlockService
    {
        /// <summary>
        /// The property is read-only outside this class; only holders of this key can set it.
        /// </summary>
        public static readonly DependencyPropertyKey IsTextTrimmedKey = DependencyProperty.RegisterAttachedReadOnly("IsTextTrimmed",
            typeof(bool),
            typeof(TextBlockService), new PropertyMetadata(false));

        public static readonly DependencyProperty IsTextTrimmedProperty = IsTextTrimmedKey.DependencyProperty;

        static TextBlockService()
        {
            // handledEventsToo is true, so every TextBlock recomputes the flag even when another
            // handler has already handled SizeChanged.
            EventManager.RegisterClassHandler(typeof(TextBlock), FrameworkElement.SizeChangedEvent, new SizeChangedEventHandler(OnTextBlockSizeChanged), true);
        }

        [AttachedPropertyBrowsableForType(typeof(TextBlock))]
        public static bool GetIsTextTrimmed(TextBlock target)
        {
            // A null target reads as not trimmed instead of throwing.
            return target != null && (bool)target.GetValue(IsTextTrimmedProperty);
        }

        public static void OnTextBlockSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!(sender is TextBlock textBlock))
            {
                return;
            }

            textBlock.SetValue(IsTextTrimmedKey, CalculateIsTextTrimmed(textBlock));
        }

        private static bool CalculateIsTextTrimmed(TextBlock textBlock)
        {
            if (textBlock.TextWrapping == TextWrapping.NoWrap)
            {
                // For unwrapped text, width is unlimited at the current height; text is trimmed
                // when the width it needs exceeds its actual width.
                textBlock.Measure(new Size(double.MaxValue, textBlock.ActualHeight));
                return textBlock.DesiredSize.Width > textBlock.ActualWidth;
            }

            // For wrapped text, width is fixed and height unlimited; text is clipped when the
            // height it needs exceeds its actual height.
            textBlock.Measure(new Size(textBlock.ActualWidth, double.MaxValue));
            return textBlock.DesiredSize.Height > textBlock.ActualHeight;
        }
    }
}
