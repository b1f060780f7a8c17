using Valrivan.ZenlaLia.DM_Lite.Models;
using Xunit;

namespace DMLite.Tests
{
    [Collection("app")]
    public class StartupTests
    {
        private readonly AppFixture _app;
        public StartupTests(AppFixture app) { _app = app; }

        [Fact]
        public void StartupRunsEveryStepAndSucceeds()
        {
            Assert.Equal(SplashResultType.Success, _app.Result.ResultType);
            // A message for each of the 11 steps; every step but the updater reports progress,
            // and LoadComplete closes the splash once.
            Assert.Equal(11, _app.Messages.Count);
            Assert.Equal(10, _app.Progress);
            Assert.Equal(1, _app.Completions);
        }
    }
}
