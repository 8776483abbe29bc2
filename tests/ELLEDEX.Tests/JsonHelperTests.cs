using ELLEDEX.COMMON;
using Xunit;

namespace ELLEDEX.Tests
{
    public class JsonHelperTests
    {
        [Theory]
        [InlineData("0x1F", true, 31)]
        [InlineData("FFFFFFFF", true, -1)]
        [InlineData("zz", false, 7)]
        public void ParseIntAsHex_accepts_0x_and_keeps_the_value_on_failure(string text, bool ok, int expected)
        {
            // 7 is the value that must survive a failed parse.
            int value = 7;
            // The "0x" prefix is optional, and "FFFFFFFF" wraps to -1 as a 32-bit int.
            Assert.Equal(ok, MMJsonHelper.ParseIntAsHex(text, ref value));
            Assert.Equal(expected, value);
        }

        [Theory]
        [InlineData("1.5", "4", 2500)]
        [InlineData("4", "1.5", 0)]
        [InlineData("x", "4", 0)]
        public void PlayTimeDurationMS_is_the_span_in_ms(string start, string end, int expected)
        {
            // End minus start, in seconds, turned into ms: 4 − 1.5 gives 2500. A negative span or
            // an unparsable time gives 0.
            Assert.Equal(expected, MMJsonHelper.PlayTimeDurationMS(start, end));
        }

        [Fact]
        public void WebResponse_envelope_reads_back_and_bad_json_is_no_success()
        {
            string ok = MMJsonHelper.WebResponse(0, "done");
            Assert.True(MMJsonHelper.WebResponseSuccess(ok));
            Assert.Equal("done", MMJsonHelper.WebResponse(ok).mmMessage);
            Assert.False(MMJsonHelper.WebResponseSuccess(MMJsonHelper.WebResponse(-1, "error")));
            Assert.False(MMJsonHelper.WebResponseSuccess("{not json"));
            Assert.NotEqual(0, MMJsonHelper.WebResponse("{not json").mmStatus);
        }
    }
}
