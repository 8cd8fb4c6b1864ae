using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Trowl;
using Xunit;

namespace Trowl.Tests
{
    public class ParsingTests
    {
        [Theory]
        [InlineData("Sun Jun 29 00:16:26 +0000 2008")]
        [InlineData("Sun Jun 29 00:16:26 UTC 2008")]
        public void ParseDateTime_ReadsTwittersDateForms(string date)
        {
            DateTime parsed = date.ParseDateTime().ToUniversalTime();
            Assert.Equal(new DateTime(2008, 6, 29, 0, 16, 26), new DateTime(parsed.Ticks));
        }

        [Fact]
        public void ParseDateTime_RejectsOtherText()
        {
            Assert.Throws<FormatException>(() => "Sun Jun 29 xx:16:26 +0000 2008".ParseDateTime());
        }
    }
}
