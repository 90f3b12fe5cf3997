using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using WPF.Extension.Library;

namespace PelreLin.EvlaRia.Hub
{
    /// <summary>
    /// Represents a FAQ menu item that can have child sub-menus and a URL.
    /// </summary>
    public class FaqMenuItem : ViewModelBase
    {
        // 定义一个字段来存储展开状态
        protected bool isExpanded;

        /// <summary>
        /// Gets or sets the name of the FAQ menu item.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the URL associated with the FAQ menu item.
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Gets or sets the display order of the FAQ menu item.
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// Gets or sets the collection of sub-menus within this FAQ menu item.
        /// </summary>
        public ObservableCollection<FaqMenuItem> SubMenus { get; set; }

        /// <summary>
        /// 在反序列化时排除
        /// </summary>
        [JsonIgnore]
        public FaqMenuItem Parent { get; set; }

        /// <summary>
        /// 是否展开
        /// </summary>
        /// <remarks>
        /// json数据中有这个属性字段，导致没有反序列化成功, 此属性不可省略
        /// </remarks>
        public bool IsExpanded
        {
            get => isExpanded;
            set
            {
                // The value is stored and PropertyChanged raised only on a real change, so
                // collapsing an already collapsed item sends no notification.
                if (isExpanded != value)
                {
                    isExpanded = value;
                    OnPropertyChanged(nameof(IsExpanded));
                }
            }
        }

        /// <summary>
        /// Determines whether the FAQ menu item has any sub-menus.
        /// </summary>
        public bool HasSubMenu => SubMenus != null && SubMenus.Any();

        /// <summary>
        /// 递归收起所有子菜单
        /// </summary>
        public void CollapseAllSubMenus()
        {
            // Collapses this item first, then every descendant depth-first.
            IsExpanded = false;
            // SubMenus may be null, for example when the JSON omits it; HasSubMenu treats null and
            // empty alike.
            if (SubMenus != null)
            {
                foreach (var subMenu in SubMenus)
                {
                    subMenu.CollapseAllSubMenus();
                }
            }
        }
    }
}
