/*
 * Checks FidelioParser on framed command strings: each body is wrapped by Create, parsed, and its
 * command, reply code and fields are compared. xUnit builds a new instance for each test, so
 * TestEnv.Init runs before every one.
 */
using System;
using System.Linq;
using SydeLix.MultiFamily.LocalServer;
using Xunit;

namespace SydeLix.MultiFamily.Tests
{
    public class FidelioParserTests
    {
        public FidelioParserTests() => TestEnv.Init();

        /// <summary>
        /// Create adds the \x02 start and \x03 end bytes the parser needs to accept a frame.
        /// </summary>
        static FidelioParser Parse(string body) => new FidelioParser(FidelioParser.Create(body));

        /// <summary>
        /// A KR becomes KM when it carries a CT# field and KP when A5, A6 and A7 have values; with
        /// A6 and A7 empty it stays KR. An unknown XX still parses as valid, maps to ER and echoes
        /// XX as its reply.
        /// </summary>
        [Theory]
        [InlineData("KZ|WS01|KC1|", "KZ", "KA")]
        [InlineData("KD|WS01|KC1|G#77|RTb|", "KD", "KA")]
        [InlineData("KR|WS01|KC1|RN101|GA2026-12-14 15:00:00|GD2026-12-15 11:00:00|", "KR", "KA")]
        [InlineData("KR|WS01|KC1|RN101|CT#AB12|", "KM", "KA")]
        [InlineData("KR|WS01|KC1|RN101|A51|A62026-12-14 15:00:00|A72026-12-15 11:00:00|", "KP", "KA")]
        [InlineData("KR|WS01|KC1|RN101|A51|A6|A7|", "KR", "KA")]
        [InlineData("RE|WS01|KC1|RN101|", "RE", "RA")]
        [InlineData("LA|DA261214|TI101010|", "LA", "LA")]
        [InlineData("XX|WS01|", "ER", "XX")]
        public void Each_command_string_maps_to_its_command_and_reply(string body, string command, string reply)
        {
            var parser = Parse(body);
            Assert.True(parser.IsValid());
            Assert.Equal(command, parser.GetFidelioCommand().ToString());
            Assert.Equal(reply, parser.GetResponseCommand());
        }

        [Fact]
        public void Fields_are_read_by_their_two_letter_codes()
        {
            // Each field is found by its two-letter code and the rest of the field is returned:
            // WS07 gives 07, RTd gives D in upper case, and CD1, 3,x gives 1, 3 and -1 for the
            // part that isn't a number.
            var parser = Parse("KR|WS07|KCK1|G#b-1|RTd|RN305|GA2026-12-14 15:00:00|GD2026-12-16 11:00:00|GNKim|ID+821012345678|CD1, 3,x|A4n|");
            Assert.Equal("07", parser.GetWorkStationID());
            Assert.Equal("K1", parser.GetKeyCode());
            Assert.Equal("b-1", parser.GetBookingId());
            Assert.Equal("D", parser.GetRequestType());
            Assert.Equal("305", parser.GetRoomName());
            Assert.Equal("Kim", parser.GetGuestName());
            Assert.Equal("+821012345678", parser.GetPhoneNumber());
            Assert.True(parser.GetRequestQr());
            Assert.Equal(new[] { 1, 3, -1 }, parser.GetCommonDoorIndexList().ToArray());
            Assert.Equal(new DateTime(2026, 12, 14, 15, 0, 0), FidelioParser.GetTime(parser.GetGuestArrivalDate()));
            // A date with no time part doesn't parse and gives null.
            Assert.Null(FidelioParser.GetTime("2026-12-14"));
            Assert.Null(parser.GetKeyOption());
        }

        [Fact]
        public void A_frame_without_its_end_is_invalid()
        {
            // A start byte with no end byte fails validation.
            var parser = new FidelioParser("\x02KR|WS01|");
            Assert.False(parser.IsValid());
            Assert.Equal("\x02LA|\x03", FidelioParser.Create("LA|"));
        }
    }
}
