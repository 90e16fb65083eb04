using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Utils;
using Xunit;

namespace Dratanor.ConnectionManager.Tests.Common
{
    public class RepositoryConnectionStringBuilderTests
    {
        [Fact]
        public void ParsesAndBuildsConnectionStrings()
        {
            var parsed = new RepositoryConnectionStringBuilder("Url=https://ss.local/SecretServer;User=admin;Password='p;w=d'");

            Assert.Equal("https://ss.local/SecretServer", parsed.Url);
            Assert.Equal("admin", parsed.User);
            Assert.Equal("p;w=d", parsed.Password);

            var built = new RepositoryConnectionStringBuilder { File = "/data/vault.json", Password = "secret" };
            var reread = new RepositoryConnectionStringBuilder(built.ConnectionString);
            Assert.Equal("/data/vault.json", reread.File);
            Assert.Equal("secret", reread.Password);
        }

        [Fact]
        public void MalformedConnectionStringIsRejected()
        {
            Assert.Throws<ArgumentException>(() => new RepositoryConnectionStringBuilder("Url"));
        }
    }

    public class TimeRangeExtensionsTests
    {
        private static readonly DateTime Now = new DateTime(2024, 2, 28, 13, 45, 0, DateTimeKind.Utc);

        [Theory]
        [InlineData(TimeRange.QuickPick, 0)]
        [InlineData(TimeRange.Custom, 0)]
        [InlineData(TimeRange.OneWeek, 10080)]
        public void FixedRangesAddTheirLength(TimeRange range, int minutes)
        {
            Assert.Equal(Now.AddMinutes(minutes), range.GetExpirationDate(Now));
        }

        [Fact]
        public void EndOfDayRangesStopAtTheLastSecondOfTheDay()
        {
            Assert.Equal(new DateTime(2024, 2, 28, 23, 59, 59, DateTimeKind.Utc), TimeRange.EndOfDay.GetExpirationDate(Now));
            Assert.Equal(new DateTime(2024, 2, 29, 23, 59, 59, DateTimeKind.Utc), TimeRange.EndOfNextDay.GetExpirationDate(Now));
            Assert.Equal(new DateTime(2024, 3, 28, 13, 45, 0, DateTimeKind.Utc), TimeRange.OneMonth.GetExpirationDate(Now));
            Assert.Equal(new DateTime(2024, 2, 29, 23, 59, 59, DateTimeKind.Local).ToUniversalTime(), TimeRange.EndOfNextDayLocal.GetExpirationDate(Now));
        }
    }

    public class DesktopSizeExtensionsTests
    {
        [Fact]
        public void ResolutionsParseAndSplitIntoWidthAndHeight()
        {
            Assert.True(DesktopSizeExtensions.TryParseDesktopWidth(1920, 1080, out var size));
            Assert.Equal(DesktopSize.Size1920x1080, size);
            Assert.Equal(1920, size.GetDesktopWidth());
            Assert.Equal(1080, size.GetDesktopHeight());

            Assert.False(DesktopSizeExtensions.TryParseDesktopWidth(1921, 1080, out _));
            Assert.Equal(0, DesktopSize.FullScreen.GetDesktopWidth());
            Assert.Equal(0, DesktopSize.Custom.GetDesktopHeight());
        }

        [Fact]
        public void OrderByResolutionPutsNamedSizesFirstThenWidthThenHeight()
        {
            var ordered = new[] { DesktopSize.Size1920x1080, DesktopSize.Size1280x1024, DesktopSize.FullScreen, DesktopSize.Size1280x720, DesktopSize.Size800x600 }
                .OrderByResolution();

            Assert.Equal(new[] { DesktopSize.FullScreen, DesktopSize.Size800x600, DesktopSize.Size1280x720, DesktopSize.Size1280x1024, DesktopSize.Size1920x1080 }, ordered);
        }
    }
}

namespace Dratanor.ConnectionManager.Tests.Common
{
    using Dratanor.ConnectionManager.Common.Constants;
    using Dratanor.ConnectionManager.Common.Utils;
    using Dratanor.ConnectionManager.SecureStrings;
    using Xunit;

    public class ConverterExtensionsTests
    {
        [Fact]
        public void ImportedTextConvertsToThePropertyType()
        {
            Assert.True("TRUE ".Convert(typeof(bool), false, out var flag));
            Assert.Equal(true, flag);
            Assert.True("0".Convert(typeof(bool), false, out flag));
            Assert.Equal(false, flag);
            Assert.True("2".Convert(typeof(AudioResources), false, out var audio));
            Assert.Equal(2, audio);
            Assert.False("9".Convert(typeof(AudioResources), false, out _));
            Assert.True("hunter2".Convert(typeof(SecStr), false, out var password));
            Assert.Equal("hunter2", ((SecStr)password).GetPlainText());
            Assert.True("1".Convert(typeof(AudioResources), true, out var readable));
            Assert.Equal("Close", readable);
        }

        [Fact]
        public void AnySecretTypeIsResolvedFromItsName()
        {
            Assert.Equal(SecretType.Rdp, SecretType.Any.Convert("rdp"));
            Assert.Equal(SecretType.Ssh, SecretType.Any.Convert("ssh"));
            Assert.Equal(SecretType.Any, SecretType.Any.Convert("telnet"));
            Assert.Equal(SecretType.Web, SecretType.Web.Convert("rdp"));
        }
    }
}
