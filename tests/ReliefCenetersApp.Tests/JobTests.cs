/*
 * End-to-end tests of the app's jobs. Each test builds a Phone against the shared Servers and
 * plays a script of lines through Run, getting the printed output back as one string. A line is
 * either a command such as tap, type, pick, select or back, or the answer to an open dialog.
 * Ordered, which the static using brings in from Phone, receives that output with the fragments
 * expected in sequence. Most tests also check what the service received after a log mark, the
 * users stored on the phone, or the files uploaded.
 */
using System.IO;
using System.Linq;
using SkiaSharp;
using Xunit;
using static ReliefCenetersApp.Tests.Phone;

namespace ReliefCenetersApp.Tests
{
    /// <summary>One test a job, each run from MainActivity on the stand-in phone.</summary>
    [Collection("phone")]
    public class JobTests
    {
        /// <summary>
        /// xUnit supplies this from the phone collection's fixture, so every test here shares one
        /// Servers and its request log. That is why a test takes LogCount as a mark before running
        /// and asks Received only for requests after it.
        /// </summary>
        readonly Servers servers;

        public JobTests(Servers servers)
        {
            this.servers = servers;
        }

        [Fact]
        public void StartShowsLoginToNewUserAndTheMapToAStoredOne()
        {
            // With no stored user, the phone stops at the Login page once the permission prompt
            // gets Allow. A user stored through WithUser goes straight to the map, and the
            // relief-centre prompt must not appear.
            Ordered(new Phone(servers).Run("Allow"), "PERMISSION", "== Login", "txtname Entry");
            string output = new Phone(servers).WithUser(7).Run("Allow");
            Ordered(output, "== MapView", "MyMap Map: 3 pins");
            Assert.DoesNotContain("Please click relief center button", output);
        }

        [Fact]
        public void RegisterStoresTheUserAndOpensTheMap()
        {
            var phone = new Phone(servers, "PHONE_NUMBER", "9847012345");
            int mark = servers.LogCount;
            // Execute splits a command into at most three words, so in "type txtname Asha Menon"
            // the name keeps its space as the text. The OK lines answer the alerts that follow the
            // login tap.
            string output = phone.Run("Allow", "type txtname Asha Menon", "tap btnlogin", "OK", "OK", "pin 0", "tap imgbtncall", "location off", "back",
                "tap imgbtncancel");
            Ordered(output, "txtphn Entry: \"9847012345\"", "ALERT Login: You have been successfully registered", "== MapView", "> back",
                "> tap imgbtncancel", "== MapView");
            var sent = servers.Received(mark, "SaveUserDetails").Single();
            Assert.Equal("Asha Menon", (string)sent["name"]);
            Assert.Equal("9847012345", (string)sent["mobile"]);
            Assert.Equal("9.9312", (string)sent["lat"]);
            var user = phone.Users().Single();
            Assert.Equal("Asha Menon", user.m_Name);
            Assert.Equal(1, user.loginStatus);
        }

        [Fact]
        public void MapShowsCentresAndTheOneTimePromptThenBackClosesTheApp()
        {
            var first = new Phone(servers);
            first.Store(new Model.UserInfoModel { m_userId = 10, m_Name = "Anu", loginStatus = 1, RCAlert = 0 });
            // Back on the map asks to close the app: No keeps it open, the second back asks again,
            // and Yes ends it with APP CLOSED.
            string output = first.Run("Allow", "OK", "back", "No", "back", "Yes");
            Ordered(output, "ALERT Relief Center: Please click relief center button to register.", "== MapView",
                "0: Ernakulam Town Hall | 04842371234 04842375678 \n", "bannerfooter Image: https://reliefservice.example/banners/kerala-floods.png",
                "CONFIRM Relief Center: Do you want to close app ?", "> No", "CONFIRM", "> Yes", "APP CLOSED");
            var user = first.Users().Single();
            Assert.Equal(1, user.RCAlert);
            // A second run of the same phone keeps the stored RCAlert of 1, so the one-time prompt
            // does not come back.
            Assert.DoesNotContain("Please click relief center button", first.Run("Allow"));
        }

        [Fact]
        public void CentreDetailsCallRouteAndClose()
        {
            // A German locale writes decimals with a comma, yet the route link is expected with
            // points, as in saddr=9.9312,76.2673. Each back after the call or route link returns
            // from the opened screen to the popup.
            string output = new Phone(servers, "LANG", "de_DE.UTF-8").WithUser(11).Run("Allow", "pin 0", "tap imgbtncall", "back", "tap imgbtnroute", "back", "tap imgbtncancel");
            Ordered(output, "== PopupMapDetailsView", "lblname Label: \"Ernakulam Town Hall\"", "lbladdr Label: \"Town Hall Road, Ernakulam\"",
                "lblphn Label: \"04842371234\"", "OPEN tel:04842371234", "OPEN http://maps.google.com/maps?saddr=9.9312,76.2673&daddr=9.9816,76.2999",
                "> tap imgbtncancel", "== MapView");
        }

        [Fact]
        public void HelpSendsMembersAndAResizedGalleryPhoto()
        {
            var phone = new Phone(servers).WithUser(12);
            int mark = servers.LogCount;
            // The longer side of a photo comes down to 300 and the other side keeps the ratio:
            // 800x600 gives 600 × 300 / 800 = 225, so 300x225, and the next test's 600x900 gives
            // 200x300. Typing txtname with nothing after it sets empty text, and members is still
            // expected to be 1.
            string output = phone.Run("Allow", "tap btnhelp", "OK", "tap imgclick", "Allow", "screen", "tap imgclick", "Gallery", phone.Photo(800, 600),
                "screen", "type txtname", "tap imgbtnsave", "Yes", "OK");
            Ordered(output, "ALERT Help !!: Your help request has been registered.", "== HelpSaveView", "PERMISSION", "> screen", "== HelpSaveView",
                "imgrc Image: image 300x225 JPEG", "ALERT Help Request Sent", "== MapView");
            int helpId = int.Parse((string)servers.Received(mark, "SaveHelpDetails").Single()["createdBy"]);
            Assert.Equal(12, helpId);
            var change = servers.Received(mark, "ChangeHelpDetails").Single();
            Assert.Equal("1", (string)change["members"]);
            // The upload name is fourteen digits ending in .png, while the decoded file is checked
            // to be JPEG.
            Assert.Matches("^[0-9]{14}\\.png$", (string)change["imagepath"]);
            using (var codec = SKCodec.Create(servers.Uploaded("help", (string)change["imagepath"])))
            {
                Assert.Equal(SKEncodedImageFormat.Jpeg, codec.EncodedFormat);
                Assert.Equal(new SKSizeI(300, 225), codec.Info.Size);
            }
        }

        [Fact]
        public void SafeSendsACameraPhotoUnderItsOwnName()
        {
            var phone = new Phone(servers).WithUser(13);
            int mark = servers.LogCount;
            string output = phone.Run("Allow", "tap btnsafe", "OK", "tap imgclick", "Allow", "tap imgclick", "Camera", phone.Photo(600, 900),
                "type txtname 4", "tap imgbtnsave", "Yes", "OK");
            Ordered(output, "ALERT Safe !!: You have been marked Safe.", "== SafeSaveView", "ALERT Marked Safe", "== MapView");
            var change = servers.Received(mark, "ChangeSafeDetails").Single();
            // The camera photo stays on the phone under Pictures/MServiceTicketing, and the change
            // request must carry that file's own name.
            string photo = Directory.GetFiles(Path.Combine(phone.Home, "Pictures", "MServiceTicketing")).Single();
            Assert.Equal(Path.GetFileName(photo), (string)change["imagepath"]);
            Assert.Equal("4", (string)change["members"]);
            using (var codec = SKCodec.Create(servers.Uploaded("safe", Path.GetFileName(photo))))
            {
                Assert.Equal(new SKSizeI(200, 300), codec.Info.Size);
            }
        }

        [Fact]
        public void RegisterACentreStoresItsIdForLaterRequests()
        {
            var phone = new Phone(servers).WithUser(14);
            int mark = servers.LogCount;
            // pick districtpicker 2 chooses index 2, expected to be Ernakulam under the
            // preselected state 18, Kerala. tap imgrc opens an ImageView modal, which back closes.
            // The final tap btnhelp checks that the stored centre id is reused.
            string output = phone.Run("Allow", "tap btnrc", "screen", "pick districtpicker 2", "type txtname Camp A", "type txtc1 0484 2222",
                "tap imgclick", "Allow", "tap imgclick", "Camera", phone.Photo(400, 300), "tap imgrc", "back", "tap imgbtnsave", "Yes", "OK", "tap btnhelp", "OK");
            Ordered(output, "== AddReliefCenterView", "statepicker Picker: selected 18 of [-- Select State --", "> tap imgrc", "MODAL ImageView",
                "> back", "== AddReliefCenterView", "ALERT Registered", "== MapView");
            var centre = servers.Received(mark, "SaveReliefCenter").Single();
            Assert.Equal("18", (string)centre["state_Id"]);
            Assert.Equal("Kerala", (string)centre["state_Name"]);
            Assert.Equal("Ernakulam", (string)centre["district_Name"]);
            // Fields left empty are expected as the text Null, and the capacity as 0.
            Assert.Equal("Null", (string)centre["reliefCenter_Address"]);
            Assert.Equal("Null", (string)centre["rcContactPersonSecoundPhone_No"]);
            Assert.Equal("0", (string)centre["reliefCenter_Capacity"]);
            Assert.True(File.Exists(servers.Uploaded("center", (string)centre["reliefCenterImage_Path"])));
            // The centre id stored on the user is expected in the later help request as
            // reliefcenterId.
            int rcid = phone.Users().Single().RCID;
            Assert.True(rcid > 0);
            Assert.Equal(rcid.ToString(), (string)servers.Received(mark, "SaveHelpDetails").Single()["reliefcenterId"]);
        }

        [Fact]
        public void HelplinesListDistrictsAndDialTheTappedOne()
        {
            // select picks row 1, which dials its number. The first back leaves the dialler for
            // the helpline page, and the second returns to the map.
            string output = new Phone(servers).WithUser(15).Run("Allow", "tap btnhelpline", "select custListView 1", "back", "back");
            Ordered(output, "== HelplineView", "custListView ListView: 14 rows", "1: Ernakulam | 04712101077", "OPEN tel:04712101077",
                "== HelplineView", "> back", "== MapView");
        }
    }
}
