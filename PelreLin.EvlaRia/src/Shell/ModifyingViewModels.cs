namespace PelreLin.EvlaRia.Shell
{
    /// <summary>
    /// The modify page's model: the installing view model that adds the chosen components and
    /// removes the deselected ones (their Action), from local files or downloads.
    /// </summary>
    public abstract class ModifyingViewModelBase : ViewModelBase
    {
        protected ModifyingViewModelBase(BaseInstallingViewModel installing)
        {
            Installing = installing;
        }

        public BaseInstallingViewModel Installing { get; }
    }

    public class OfflineModifyingViewModel : ModifyingViewModelBase
    {
        public OfflineModifyingViewModel() : base(new OfflineInstallingViewModel())
        {
        }
    }

    public class OnlineModifyingViewModel : ModifyingViewModelBase
    {
        public OnlineModifyingViewModel() : base(new OnlineInstallingViewModel())
        {
        }
    }
}
