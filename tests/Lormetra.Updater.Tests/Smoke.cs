namespace Lormetra.Updater.Tests;
public class Smoke { [Fact] public void Parses() => Assert.True(SemVer.TryParse("1.2.3", out _)); }
