/*
 * Contract for FAQ content: synchronize it asynchronously, check whether it exists, open it and
 * get menus for a language.
 */
using System;
using System.Threading.Tasks;

namespace PelreLin.EvlaRia.Hub.Interface
{
    public interface IFAQManager
    {
        event EventHandler SynchronizeCompleted;

        Task OpenAsync();
        Task SynchronizeAsync();
        bool HasFAQ();
        string GetFAQMenus(string language);

    }
}
