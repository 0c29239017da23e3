using System;
using System.Linq;
using System.Net;
using Stubs;
using TallaTec.Database;
using TallaTec.Models;
using TallaTec.Models.Totp;
using TallaTec.Ui.Models;
using Xunit;
using static TallaTec.Tests.ProgramFixture;

namespace TallaTec.Tests
{
    /// <summary>The model rules under the card and label screens.</summary>
    [Collection("Program")]
    public class CardScreenTests
    {
        [Fact]
        public void ACardAddedFromATemplateIsEditedAndSavedAsANewCard()
        {
            var db = DatabaseManager.MainDatabaseModel;
            db.DeleteDatabase();
            db.CreateDatabase(Password("secret"));
            Flush(db.Name);
            LabelListModel.Instance.SetCurrentLabelId(MLabel.FAVORITES_ID);

            var editor = EditCardModel.Instance;
            editor.EditNewCard(102);
            var card = editor.Adapter;
            card.Title = "Mail";
            card.Fields.Single(f => f.Type == "login").Value = "ann";
            card.AddField("PIN", "1234", "pin");
            card.MoveField(card.Fields.Count - 1, 0);
            Assert.True(card.IsModified());
            var id = editor.SaveCard();

            var saved = new Model(db).GetCard(id);
            Assert.NotEqual(102, id);
            Assert.False(saved.IsTemplate);
            Assert.Equal("Mail", saved.Title);
            Assert.Equal("ann", saved.Login);
            Assert.Equal("PIN", saved.Fields[0].Name);
            // Cards added while Favorites is shown get the star.
            Assert.True(saved.HasStar);
            Assert.False(new Model(db).GetCard(102).HasStar);
        }

        [Fact]
        public void RecentIdsAreKeptPerCategoryNewestLast()
        {
            var recent = RecentModel.Instance;
            recent.ClearRecent("cards");
            recent.ClearRecent("templates");
            foreach (var id in new[] {1, 2, 3, 4})
            {
                recent.AddRecent(id, "cards", 3);
            }
            recent.AddRecent(2, "cards", 3);
            recent.AddRecent(1, "templates", 5);

            Assert.Equal(new[] {-1, 2, 0, 1}, new[] {1, 2, 3, 4}.Select(id => recent.GetIndex(id, "cards")));
            Assert.True(recent.IsRecent(1, "templates"));
        }

        [Fact]
        public void OneTimeCodesAreThoseOfRfc6238()
        {
            var otp = OneTimePasswordModel.Instance;
            var time = new DateTime(1970, 1, 1, 0, 0, 59, DateTimeKind.Utc);

            Assert.Equal("287082", otp.GetPasscode(otp.GetSecretKey("gezd gnbv gy3t qojq gezd gnbv gy3t qojq"), time));
            Assert.Equal("46119246", otp.GetPasscode(otp.GetSecretKey(
                "otpauth://totp/Example:alice?secret=GEZDGNBVGY3TQOJQGEZDGNBVGY3TQOJQGEZDGNBVGY3TQOJQGEZA&digits=8&algorithm=SHA256"), time));
            Assert.Null(otp.GetSecretKey("not a key!"));
            Assert.Null(otp.GetSecretKey("otpauth://hotp/Example:alice?secret=GEZDGNBV&counter=1"));
        }

        private class Site : LocalServer
        {
            public static readonly byte[] ICON = {0x89, 0x50, 0x4e, 0x47, 1, 2, 3};

            protected override void Handle(HttpListenerContext context)
            {
                switch (context.Request.Url.AbsolutePath)
                {
                    case "/":
                        Reply(context, 200, "<html><head><meta name='theme-color' content='#112233'><link rel='icon' href='/small.ico' sizes='16x16'>" +
                                            "<link rel='apple-touch-icon' href='/img/touch.png'></head></html>", "text/html");
                        break;
                    case "/img/touch.png":
                        Reply(context, 200, ICON, "image/png");
                        break;
                    default:
                        Reply(context, 404, "", "text/plain");
                        break;
                }
            }
        }

        [Fact]
        public void AWebsiteIconIsFetchedFromTheSiteAndKept()
        {
            string website;
            using (var site = new Site())
            {
                website = site.Url + "login";
                var icon = WebsiteIconModel.Instance.LoadIcon(website);
                // The largest icon the home page links, with the site's colour.
                Assert.Equal(Site.ICON, icon.Data);
                Assert.Equal(".png", icon.Ext);
                Assert.Equal("#112233", icon.Color);
            }

            Assert.Equal(Site.ICON, WebsiteIconModel.Instance.LoadIcon(website).Data);
            WebsiteIconModel.Instance.DeleteIcon(website);
            Assert.Null(WebsiteIconModel.Instance.LoadIcon(website));
        }
    }
}
