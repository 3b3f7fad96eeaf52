/*
 * Checks the shared helpers these tests call: UTC text formatting, bit-list text, role
 * descriptions, phone and email checks, digit-aware name sorting and DateRange overlap. Each test
 * stands alone, with only TestEnv.Init run first.
 */
using System;
using System.Collections.Generic;
using SydeLix.MultiFamily.Commons;
using Xunit;

namespace SydeLix.MultiFamily.Tests
{
    public class RulesTests
    {
        public RulesTests() => TestEnv.Init();

        [Fact]
        public void Toiso8601_sends_utc_with_a_Z()
        {
            var utc = new DateTime(2026, 12, 14, 6, 30, 5, DateTimeKind.Utc);
            Assert.Equal("2026-12-14T06:30:05Z", utc.Toiso8601());
            // A local time is turned into UTC before formatting, so both give the same string.
            Assert.Equal("2026-12-14T06:30:05Z", utc.ToLocalTime().Toiso8601());
        }

        [Fact]
        public void Bit_lists_round_trip_and_bad_text_gives_null()
        {
            var text = new List<int> { 0, 3, 12 }.BitListToString();
            // The text form is List [ … ] with comma-separated items, and StringToBitList reads it
            // back; a null list gives an empty string, and any item that isn't a number makes the
            // whole result null.
            Assert.Equal("List [ 0, 3, 12 ]", text);
            Assert.Equal(new List<int> { 0, 3, 12 }, text.StringToBitList<int>());
            Assert.Equal("List [ 7 ]", new List<int> { 7 }.BitListToString());
            Assert.Equal(string.Empty, ((List<int>)null).BitListToString());
            Assert.Null("List [ 1, x ]".StringToBitList<int>());
        }

        [Fact]
        public void Roles_are_found_by_their_description_and_unknown_ones_are_none()
        {
            // Roles are matched by description: the one-argument call takes Master, while with
            // false the same text gives NONE. A text that matches no role also gives NONE.
            Assert.Equal(Enums.RoleType.MASTER, "Master".GetEnum<Enums.RoleType>());
            Assert.Equal(Enums.RoleType.NONE, "Master".GetEnum<Enums.RoleType>(false));
            Assert.Equal(Enums.RoleType.NONE, "owner".GetEnum<Enums.RoleType>());
            Assert.Equal("manager_mobilekey", Enums.RoleType.MANAGER_MOBILEKEY.GetDescription());
            Assert.Equal("NONE", Enums.RoleType.NONE.GetDescription());
            Assert.Equal(Properties.Resources.Admin, Enums.RoleType.MASTER.ToDisplay());
            Assert.False(string.IsNullOrEmpty(Enums.RoleType.MASTER.ToDisplay()));
        }

        [Fact]
        public void Phone_numbers_parse_to_e164_digits_and_invalid_ones_fail()
        {
            // The Korean mobile number becomes country code plus national number, without the
            // leading 0 or a plus sign: 010-1234-5678 gives 821012345678.
            Assert.True(Util.PhoneNumberParse("KR", "010-1234-5678", out var kr));
            Assert.Equal("821012345678", kr);
            // A number too short to be valid returns false and leaves the output null.
            Assert.False(Util.PhoneNumberParse("KR", "12", out var bad));
            Assert.Null(bad);
            // Passing false lets the too-short 12 through.
            Assert.True(Util.PhoneNumberParse("KR", "12", out var unchecked_, false));
            Assert.False(Util.EmailValid("not an address"));
        }

        [Fact]
        public void Names_sort_by_the_value_of_their_digit_runs_of_any_length()
        {
            var names = new[] { "Room 100000000000", "Room 99999999999", "Room 10", "Room 2" };
            // Digit runs compare by numeric value, so Room 2 comes before Room 10; the
            // twelve-digit run is larger than Int32.MaxValue and still sorts after the
            // eleven-digit one.
            Assert.Equal(new[] { "Room 2", "Room 10", "Room 99999999999", "Room 100000000000" },
                System.Linq.Enumerable.OrderBy(names, n => n, new AlphanumComparator()));
        }

        [Fact]
        public void Date_ranges_include_both_ends_and_touching_ranges_do_not_collide()
        {
            var day = new DateTime(2026, 12, 14, 10, 0, 0);
            var range = new DateRange(day, day.AddHours(1));
            // Both ends are included: the start and end instants are in, one second past the end
            // is out.
            Assert.True(range.Includes(day));
            Assert.True(range.Includes(day.AddHours(1)));
            Assert.False(range.Includes(day.AddHours(1).AddSeconds(1)));
            Assert.True(range.Includes(new DateRange(day.AddMinutes(10), day.AddMinutes(20))));

            // Ranges that only share an end point don't collide; any overlap, even one minute,
            // does, and so does a range that covers this one.
            Assert.False(range.Collision(new DateRange(day.AddHours(1), day.AddHours(2))));
            Assert.False(range.Collision(new DateRange(day.AddHours(-1), day)));
            Assert.True(range.Collision(new DateRange(day.AddMinutes(59), day.AddHours(2))));
            Assert.True(range.Collision(new DateRange(day.AddHours(-1), day.AddMinutes(1))));
            Assert.True(range.Collision(new DateRange(day.AddHours(-1), day.AddHours(2))));
        }
    }
}
