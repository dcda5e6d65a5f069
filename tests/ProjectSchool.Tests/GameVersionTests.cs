/*
 * Checks TryConvert2Version on both string forms. A plain dotted version parses as given, while a
 * V-prefixed one becomes a 1.0-based version that ignores any suffix and drops a zero last part.
 * Too-short or empty input fails.
 */
using System;
using ProjectSchoolNs;
using Xunit;

namespace ProjectSchool.Tests
{
    public class GameVersionTests
    {
        [Fact]
        public void OldVersionStringsConvertToVersions()
        {
            Assert.True(GameVersionUtil.TryConvert2Version("1.2.3", out var plain));
            Assert.Equal(new Version(1, 2, 3), plain);
            Assert.True(GameVersionUtil.TryConvert2Version("V03.02.05.hotfix", out var old));
            Assert.Equal(new Version(1, 0, 2, 5), old);
            Assert.True(GameVersionUtil.TryConvert2Version("V03.07.00", out var noUpdate));
            Assert.Equal(new Version(1, 0, 7), noUpdate);
            Assert.False(GameVersionUtil.TryConvert2Version("V03", out _));
            Assert.False(GameVersionUtil.TryConvert2Version("", out _));
        }
    }
}
