/*
 * Checks that the logon service signs in while dranovel/user.json in the Hub fixture's folder
 * holds a user, and that a fresh service built on the same services picks that sign-in up from its
 * cache. It also checks that signing out clears both the live state and the cache. The test writes
 * the user file itself and deletes it afterwards, so the last sign-in attempt runs with no file
 * and must fail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using DranoVel.Web.Common;
using Newtonsoft.Json;
using PelreLin.EvlaRia.Hub;
using PelreLin.EvlaRia.Hub.Interface;
using Xunit;

namespace PelreLin.EvlaRia.Tests.Hub
{
    [Collection("Hub")]
    public class LogonServiceTests
    {
        private readonly HubFixture hub;

        public LogonServiceTests(HubFixture hub)
        {
            this.hub = hub;
        }

        /// <summary>
        /// A sign-in keeps the user for the next start (the cached sign-in of MainViewModel.AutoLogin); a sign-out
        /// forgets it; the service refusing gives no user.
        /// </summary>
        [Fact]
        public async Task Sign_in_is_kept_for_the_next_start_until_sign_out()
        {
            var logon = hub.Get<ILogonService>();
            var states = new List<bool>();
            // The handler is attached only to the first service, so the services built later for
            // the next start add nothing here; the final check expects exactly one sign-in
            // followed by one sign-out.
            logon.LoginStateChanged += (s, e) => states.Add(e.IsLogin);
            var user = new User { UserId = Guid.NewGuid(), FirstName = "Ada", LastName = "Byron", Email = "ada@example.com" };
            hub.Write("dranovel/user.json", JsonConvert.SerializeObject(user));
            try
            {
                Assert.True(await logon.Login());
                Assert.True(logon.IsLogin);
                Assert.Equal(user.UserId, logon.LoginUser.UserId);

                // A second service over the same services models the next start: it has no live
                // sign-in and can only succeed through the cached user.
                var nextStart = new LogonService(hub.Services);
                Assert.True(nextStart.LoginByUserCache());
                Assert.Equal("ada@example.com", nextStart.LoginUser.Email);

                logon.Logout();
                Assert.False(logon.IsLogin);
                // After Logout a fresh service finds no cached user, which shows that sign-out
                // clears the cache and not only the in-memory state.
                Assert.False(new LogonService(hub.Services).LoginByUserCache());
                Assert.Equal(new[] { true, false }, states);
            }
            finally
            {
                // Deleting the file in finally keeps it from reaching other tests of the Hub
                // collection, even when an assertion above fails.
                File.Delete(Path.Combine(hub.Folder, "dranovel", "user.json"));
            }

            // With the file gone, Login returns false and leaves LoginUser null.
            Assert.False(await logon.Login());
            Assert.Null(logon.LoginUser);
        }
    }
}
