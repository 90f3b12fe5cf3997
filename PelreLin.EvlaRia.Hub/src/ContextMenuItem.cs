/*
 * Plain data holder for one context menu entry: an identifying name, the text shown, the command
 * it runs and whether it is enabled.
 */
using WPF.Extension.Library.Presentation;

namespace PelreLin.EvlaRia.Hub
{
    public class ContextMenuItem
    {
        public string Name { get; set; }

        public string DisplayName { get; set; }

        public RelayCommand Command { get; set; }

        public bool IsEnabled { get; set; }
    }
}
