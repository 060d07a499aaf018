using Player;
using Xunit;

namespace Tests
{
    public class SmokeTests
    {
        [Fact]
        public void LoginLoadsMain()
        {
            App.Start();
            App.Login();
            Assert.Equal("UI_Main", Game.Scene());
        }
    }
}
