using DranoVel.Web.Common;
using System;
using System.Threading.Tasks;

namespace PelreLin.EvlaRia.Hub.Interface
{
    /// <summary>
    /// Provides support for user login and information management in EvlaRia and DranoVel
    /// </summary>
    public interface ILogonService
    {
        event EventHandler<LoginStateChangedEventArgs> LoginStateChanged;

        User LoginUser { get; }

        bool IsLogin { get; }

        /// <summary>
        /// Interactive sign-in; false when it fails or is canceled.
        /// </summary>
        Task<bool> Login();

        void Logout();

        /// <summary>
        /// Restores a session from cached credentials without prompting.
        /// </summary>
        bool LoginByUserCache();
    }
}
