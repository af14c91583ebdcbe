/*
 * Tests of the app's checks, branches and failure paths, each driving one or more fresh phones
 * through screen commands. Each test checks the printed screen with Ordered and checks what
 * reached the service with Received from a mark taken before the run, or reads the phone's stored
 * users. PHONE_NETWORK, PHONE_LOCATION and PHONE_NUMBER settings change what the device offers. A
 * StubService replaces the shared service when a test needs particular replies, error statuses or
 * dropped connections.
 */
using System.Linq;
using Xunit;
using static ReliefCenetersApp.Tests.Phone;

namespace ReliefCenetersApp.Tests
{
    /// <summary>The rules, branches and error paths the jobs rest on.</summary>
    [Collection("phone")]
    public class RuleTests
    {
        /// <summary>
        /// The shared fixture, injected by xUnit because the class is in the "phone" collection.
        /// </summary>
        readonly Servers servers;

        public RuleTests(Servers servers)
        {
            this.servers = servers;
        }

        /// <summary>
        /// The name is checked before the mobile number, and the typed 20-digit number is shown cut
        /// to its first 15 digits; no SaveUserDetails request may follow, since both failed
        /// attempts stop before the service is called.
        /// </summary>
        [Fact]
        public void LoginChecksNameThenMobileAndCapsTheMobile()
        {
            int mark = servers.LogCount;
            string output = new Phone(servers).Run("Allow", "tap btnlogin", "OK", "type txtname Ravi", "tap btnlogin", "OK",
                "type txtphn 98470123456789012345", "screen");
            Ordered(output, "ALERT Login failed: Please enter correct login details and try again!", "ALERT Login failed: Please enter mobile no.",
                "txtphn Entry: \"984701234567890\"");
            Assert.Empty(servers.Received(mark, "SaveUserDetails"));
        }

        /// <summary>
        /// With the network off, login shows the failed alert and stays on Login; a service that
        /// answers "[]" instead of a numeric user id gives the could-not-be-performed alert and
        /// stores no user.
        /// </summary>
        [Fact]
        public void LoginReportsNoNetworkAndANonNumericReply()
        {
            Ordered(new Phone(servers, "PHONE_NETWORK", "off").Run("Allow", "type txtname Ravi", "type txtphn 9847000001", "tap btnlogin", "OK", "screen"),
                "ALERT Login failed: Please enter correct login details and try again!", "> OK", "== Login");
            using (var empty = new StubService(call => "[]"))
            {
                var phone = new Phone(servers, "RELIEF_SERVICE_URL", empty.Url);
                Ordered(phone.Run("Allow", "type txtname Ravi", "type txtphn 9847000001", "tap btnlogin", "OK", "screen"),
                    "ALERT Alert!: This action could not be performed now.Please try again.", "> OK", "== Login");
                Assert.Empty(phone.Users());
            }
        }

        /// <summary>
        /// Registering with location off sends "Null" as lat; turning location on at 10.5, 76.2 in
        /// the opened settings and returning sends exactly one ChangeUserDetails with those
        /// coordinates.
        /// </summary>
        [Fact]
        public void RegisteringWithLocationOffUpdatesTheLocationOnReturn()
        {
            int mark = servers.LogCount;
            string output = new Phone(servers, "PHONE_LOCATION", "off").Run("Allow", "type txtname Meera", "type txtphn 9847000002", "tap btnlogin",
                "OK", "location on 10.5 76.2", "back", "OK", "OK");
            Ordered(output, "CONFIRM Login: You have been successfully registered. However your location is not updated.",
                "OPEN android.settings.LOCATION_SOURCE_SETTINGS", "> back", "ALERT Login: Your location has been successfully updated.", "== MapView");
            Assert.Equal("Null", (string)servers.Received(mark, "SaveUserDetails").Single()["lat"]);
            var change = servers.Received(mark, "ChangeUserDetails").Single();
            Assert.Equal("10.5", (string)change["lat"]);
            Assert.Equal("76.2", (string)change["lon"]);
        }

        /// <summary>
        /// The first run turns location on before logging in and still expects the
        /// couldn't-get-location alert. The second run registers with id 1 but has its
        /// ChangeUserDetails reply dropped, and that failed update gives the same alert instead of
        /// a success.
        /// </summary>
        [Fact]
        public void RegisteringWithoutAFixOrAFailedUpdateSaysSoAndOpensTheMap()
        {
            Ordered(new Phone(servers, "PHONE_LOCATION", "off").Run("Allow", "location on 10.5 76.2", "type txtname Meera", "type txtphn 9847000005",
                "tap btnlogin", "OK", "OK"), "ALERT Login: Sorry we couldn’t get your location.", "> OK", "== MapView");
            using (var service = new StubService(call => call == "SaveUserDetails" ? "1" : call == "ChangeUserDetails" ? StubService.Drop : "[]"))
            {
                string output = new Phone(servers, "PHONE_LOCATION", "off", "RELIEF_SERVICE_URL", service.Url).Run("Allow", "type txtname Meera",
                    "type txtphn 9847000006", "tap btnlogin", "OK", "location on 10.5 76.2", "back", "OK", "OK");
                Ordered(output, "> back", "ALERT Login: Sorry we couldn’t get your location.", "== MapView");
                Assert.DoesNotContain("successfully updated", output);
            }
        }

        /// <summary>
        /// Help and safe saves are each tried twice, with a 500 and then a "0" reply, and the
        /// relief-centre save gets a 500; each screen stays open and shows no success text. A
        /// second phone's uploads go to an FTP port where nothing listens, so both its saves alert.
        /// </summary>
        [Fact]
        public void FailedSavesSayNothingSavedAndCanBeRetried()
        {
            var answers = new System.Collections.Generic.Dictionary<string, string>
            {
                ["SaveHelpDetails"] = "5", ["ChangeHelpDetails"] = null, ["SaveSafeUserDetails"] = "6", ["ChangeSafeDetails"] = "0", ["SaveReliefCenter"] = null,
                ["GetStateList"] = "[{\"stateId\":18,\"stateName\":\"Kerala\"}]", ["DistrictList"] = "[{\"districtId\":2,\"districtName\":\"Ernakulam\",\"stateId\":18}]",
            };
            // Calls not in the table get "[]"; the ones mapped to null get a 500.
            using (var service = new StubService(call => answers.TryGetValue(call, out string answer) ? answer : "[]"))
            {
                var phone = new Phone(servers, "RELIEF_SERVICE_URL", service.Url).WithUser(23);
                string photo = phone.Photo(400, 300);
                string output = phone.Run("Allow", "tap btnhelp", "OK", "tap imgclick", "Allow", "tap imgclick", "Camera", photo, "tap imgbtnsave", "Yes",
                    "tap imgbtnsave", "Yes", "screen", "back", "tap btnsafe", "OK", "tap imgbtnsave", "Yes", "tap imgbtnsave", "Yes", "screen", "back",
                    "tap btnrc", "pick districtpicker 1", "type txtname Camp C", "type txtc1 0484", "tap imgclick", "Camera", photo,
                    "tap imgbtnsave", "Yes", "tap imgbtnsave", "Yes", "screen");
                Ordered(output, "> screen", "== HelpSaveView", "> screen", "== SafeSaveView", "> screen", "== AddReliefCenterView");
                Assert.DoesNotContain("Help Request Sent", output);
                Assert.DoesNotContain("Marked Safe", output);
                // A port from FreePort has nothing bound to it once the call returns, so the
                // upload connection fails.
                output = new Phone(servers, "RELIEF_SERVICE_URL", service.Url, "RELIEF_FTP_URL", "ftp://127.0.0.1:" + Servers.FreePort() + "/").WithUser(24)
                    .Run("Allow", "tap btnrc", "pick districtpicker 1", "type txtname Camp D", "type txtc1 0484", "tap imgclick", "Allow", "tap imgclick",
                    "Gallery", photo, "tap imgbtnsave", "Yes", "OK", "screen", "back", "tap btnhelp", "OK", "tap imgclick", "Gallery", photo, "tap imgbtnsave", "Yes", "OK");
                Ordered(output, "ALERT Alert!: This action could not be performed now.", "> screen", "== AddReliefCenterView",
                    "ALERT Alert!: This action could not be performed now.", "== HelpSaveView");
            }
        }

        /// <summary>
        /// A stored user with loginStatus 0 is not treated as logged in, so the app shows Login,
        /// and after registering only the new user is stored.
        /// </summary>
        [Fact]
        public void OnlyALoggedInUserIsKeptAndRegisteringReplacesStoredUsers()
        {
            var phone = new Phone(servers);
            phone.Store(new Model.UserInfoModel { m_userId = 5000, m_Name = "Old", loginStatus = 0 });
            string output = phone.Run("Allow", "type txtname Ravi", "type txtphn 9847000003", "tap btnlogin", "OK", "OK");
            Ordered(output, "== Login", "ALERT Login: You have been successfully registered", "== MapView");
            var user = phone.Users().Single();
            Assert.Equal("Ravi", user.m_Name);
            // The service counts user ids from 1, so this one's is the number of registrations it has had.
            Assert.Equal(servers.Received(0, "SaveUserDetails").Count, user.m_userId);
        }

        /// <summary>
        /// Saving checks the name, then the state, then the district and then the contact number.
        /// State index 0 counts as no state, and choosing state 17 refills the district list and
        /// resets its selection to -1.
        /// </summary>
        [Fact]
        public void CentreChecksComeInOrderAndDistrictsFollowTheState()
        {
            int mark = servers.LogCount;
            string output = new Phone(servers).WithUser(20).Run("Allow", "tap btnrc", "tap imgbtnsave", "OK", "type txtname Camp B",
                "pick statepicker 0", "tap imgbtnsave", "OK", "pick statepicker 17", "tap imgbtnsave", "OK", "screen",
                "pick districtpicker 2", "tap imgbtnsave", "OK");
            Ordered(output, "ALERT Alert!: Please enter relief center name.", "ALERT Alert!: Please select state.",
                "ALERT Alert!: Please select district.", "districtpicker Picker: selected -1 of [-- Select District --, Dakshina Kannada, Kodagu, Udupi]",
                "ALERT Alert!: Please enter contact number.");
            Assert.Empty(servers.Received(mark, "SaveReliefCenter"));
        }

        /// <summary>
        /// After Deny the app neither fills in the number set in PHONE_NUMBER nor sends an IMEI
        /// ("0"). On the next launch it shows a permissions rationale, and Cancel leaves the
        /// registered user on the map.
        /// </summary>
        [Fact]
        public void DeniedPermissionsGiveNoPhoneNumberAndARationaleNextTime()
        {
            var phone = new Phone(servers, "PHONE_NUMBER", "9847012345");
            int mark = servers.LogCount;
            string output = phone.Run("Deny", "type txtname Ravi", "type txtphn 9847000004", "tap btnlogin", "OK", "OK");
            Ordered(output, "== Login", "txtphn Entry: \"\"", "ALERT Login: You have been successfully registered");
            Assert.Equal("0", (string)servers.Received(mark, "SaveUserDetails").Single()["IMEIno"]);
            output = phone.Run("Cancel");
            Ordered(output, "DIALOG Permissions Needed: The application need special permissions to continue", "TOAST Cancelled!", "== MapView");
        }

        /// <summary>
        /// An empty helpline list hides the list and shows "No record found." beside a Refresh
        /// button, and refreshing keeps it; with the network off, opening helplines alerts.
        /// </summary>
        [Fact]
        public void HelplinesShowNoRecordWhenEmptyAndAlertOffline()
        {
            using (var empty = new StubService(call => "[]"))
            {
                string output = new Phone(servers, "RELIEF_SERVICE_URL", empty.Url).WithUser(21).Run("Allow", "tap btnhelpline", "tap btnreshresh", "screen");
                Ordered(output, "== HelplineView", "custListView ListView: 0 rows (hidden)", "lblrecord Label: \"No record found.\"\n",
                    "btnreshresh Button: \"Refresh\"\n", "> screen", "lblrecord Label: \"No record found.\"\n");
            }
            string offline = new Phone(servers, "PHONE_NETWORK", "off").WithUser(22).Run("Allow", "tap btnhelpline", "OK");
            Ordered(offline, "ALERT Alert!: Please Check Internet Connection and try again!!!", "== HelplineView");
        }
    }
}
