/*
 * Checks two things through the app's own classes. First, that CreateAccount sets the account type
 * from the login text alone, with the password fixed at "pw". Second, that each of the three named
 * pictures from Custumisation.GetPict is a stream System.Drawing can load as an image with a
 * positive width.
 */
using System.Drawing;
using CustumisationsS;
using Xunit;

namespace BrameRo.Tests
{
    public class AccountTests
    {
        [Theory]
        [InlineData("1234", ACCOUNT_TYPE.VIRTUAL)]
        [InlineData("012x", ACCOUNT_TYPE.CHGK)]
        [InlineData("FBA1", ACCOUNT_TYPE.BUKA)]
        [InlineData("FXZ9", ACCOUNT_TYPE.BUKA)]
        [InlineData("FBa1", ACCOUNT_TYPE.REAL)]
        [InlineData("0a12", ACCOUNT_TYPE.REAL)]
        [InlineData("demo", ACCOUNT_TYPE.REAL)]
        public void LoginFormGivesAccountType(string sLogin, ACCOUNT_TYPE nType)
        {
            // Four digits give VIRTUAL and "FBA1" and "FXZ9" give BUKA, while "FBa1", "0a12" and
            // "demo" all give REAL, so case and position matter.
            CClient oClient = new CClient(LANGUAGE.RUSSIAN);
            oClient.CreateAccount(sLogin, "pw");
            Assert.Equal(nType, oClient.oAccount.nType);
        }

        [Fact]
        public void GetPictGivesTheThreeImages()
        {
            Custumisation oCustumisation = new Custumisation();
            foreach (Custumisation.PictName nPict in new[] { Custumisation.PictName.BigLogo, Custumisation.PictName.SmallLogo, Custumisation.PictName.Lightning })
                using (Image oImage = Image.FromStream(oCustumisation.GetPict(nPict)))
                    Assert.True(oImage.Width > 0);
        }
    }
}
