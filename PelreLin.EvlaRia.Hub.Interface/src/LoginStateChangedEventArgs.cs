/*
 * Event argument carrying the new login state, fixed at construction.
 */
using System;

namespace PelreLin.EvlaRia.Hub.Interface
{
    public class LoginStateChangedEventArgs : EventArgs
    {
        public LoginStateChangedEventArgs(bool isLogin)
        {
            IsLogin = isLogin;
        }

        public bool IsLogin { get; }
    }
}
