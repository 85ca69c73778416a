namespace Game.Tests;

/// <summary>The save-function rules: what a save records, what a load accepts, and the session gate.</summary>
public class SecurityHelperTests : IDisposable
{
    public void Dispose() { SecurityHelper.Session = null; }

    [Fact]
    public void SaveRecordsTheBuildFunctionsAndTheSavesOwnOnce()
    {
        // As SaveGamePlay does for scenario 1 at a difficulty of 13.
        Assert.Equal("1,14,101,102,103,104,105,106,107,108,109,13",
            SecurityHelper.FunctionAdd("101,13", SecurityHelper.FuncString));
    }

    [Fact]
    public void LoadAcceptsOnlyFunctionsThisBuildHas()
    {
        Assert.True(SecurityHelper.FuncStringOK("1, 101,109,x"));
        Assert.False(SecurityHelper.FuncStringOK("101,13"));
    }

    [Fact]
    public void FunctionsNeedASession()
    {
        Assert.False(SecurityHelper.InFunctions(1));

        SecurityHelper.Session = new GameSession();
        Assert.True(SecurityHelper.InFunctions(1));
        Assert.True(SecurityHelper.InFunctions(14));
        Assert.False(SecurityHelper.InFunctions(10));
    }
}
