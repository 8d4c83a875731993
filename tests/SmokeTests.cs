using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SmokeTests : Play
{
    [Fact]
    public void OpeningEndsWithTimeRunning()
    {
        StartAndSkipOpening();
        Assert.Equal("GameScene", SceneManager.GetActiveScene().name);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(TutorialManager.IsInventoryLocked);
        NoExceptions();
    }
}
