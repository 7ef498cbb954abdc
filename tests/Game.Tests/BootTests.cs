using UnityEngine.SceneManagement;
using Xunit;

public class BootTests : GameTest
{
    [Fact]
    public void BootOpensTheMainMenu()
    {
        GameHost.Boot();

        Assert.True(GameHost.RunUntilScene("MainMenu"));
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
    }
}
