/*
 * Shows balloon notifications, where overloads add a title and, for tips, a tag object; HubConsts
 * defines a BalloonTipUpgradeTag string.
 */
namespace PelreLin.EvlaRia.Hub.Interface
{
    public interface INotificationService
    {
        void ShowBalloonTip(string text);

        void ShowBalloonTip(string title, string text);

        void ShowBalloonTip(string title, string text, object tag);

        void ShowBalloonError(string text);

        void ShowBalloonError(string title, string text);
    }
}
