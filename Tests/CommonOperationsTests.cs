/*
 * Checks CommonOperations' fixed-width text, flag-byte and date conversions as xUnit facts, each a
 * set of input and expected-output pairs. The date cases also pin down how zero, numbers that are
 * no real day and two sentinel days behave in both directions.
 */
using System;
using LOGGDPR;
using Xunit;

namespace Tests
{
    public class CommonOperationsTests
    {
        [Fact]
        public void StringsAreCutPaddedAndZeroFilled()
        {
            Assert.Equal("AB  ", new string(CommonOperations.StringToCharArray("AB", 4)));
            Assert.Equal("ABCD", new string(CommonOperations.StringToCharArray("ABCDEF", 4)));
            // StringToCodeArray trims, keeps the leftmost characters up to the width, fills with
            // '0' on the left and turns inner spaces into '0': "4 2" at width 7 becomes "00004 2"
            // and then "0000402", while " 12345" at width 3 becomes "123".
            Assert.Equal("000042", new string(CommonOperations.StringToCodeArray(" 42 ", 6)));
            Assert.Equal("0000402", new string(CommonOperations.StringToCodeArray("4 2", 7)));
            Assert.Equal("123", new string(CommonOperations.StringToCodeArray(" 12345", 3)));
        }

        [Fact]
        public void BoolsAreTheBytesOneAndZero()
        {
            Assert.Equal((byte)'1', CommonOperations.BoolToByte(true));
            Assert.Equal((byte)'0', CommonOperations.BoolToByte(false));
            Assert.True(CommonOperations.ByteToBool((byte)'1'));
            Assert.False(CommonOperations.ByteToBool((byte)'0'));
            // Only the ASCII character '1' (byte 49) reads as true; the raw byte value 1 reads as
            // false.
            Assert.False(CommonOperations.ByteToBool(1));
        }

        [Fact]
        public void DatesAreYyyyMMddNumbersAndTicks()
        {
            var day = new DateTime(2026, 12, 18);
            Assert.Equal(20261218u, CommonOperations.DateTimeToUInt32(day));
            Assert.Equal(day, CommonOperations.UInt32ToDateTime(20261218));
            Assert.Equal(day.Ticks, CommonOperations.UInt32ToDateTimeTicks(20261218));
            Assert.Equal(20261218u, CommonOperations.DateTimeTicksToUInt32(day.Ticks));

            Assert.Equal(0u, CommonOperations.DateTimeToUInt32(DateTime.MinValue));
            Assert.Equal(0u, CommonOperations.DateTimeTicksToUInt32(0));
            Assert.Equal(DateTime.MinValue, CommonOperations.UInt32ToDateTime(0));
            // A yyyyMMdd number that is no real day, here month 13 and day 32, gives
            // DateTime.MinValue and zero ticks rather than throwing.
            Assert.Equal(DateTime.MinValue, CommonOperations.UInt32ToDateTime(20261332));
            Assert.Equal(0, CommonOperations.UInt32ToDateTimeTicks(20261332));
        }

        [Fact]
        public void SentinelsSurviveTheRoundTrip()
        {
            var error = DateTime.MinValue.AddDays(1);
            var unmanaged = DateTime.MinValue.AddDays(99);
            // The day after DateTime.MinValue maps to uint.MaxValue and the 99th day to 98 below
            // it, both far above any real yyyyMMdd number.
            Assert.Equal(4294967295u, CommonOperations.DateTimeToUInt32(error));
            Assert.Equal(4294967197u, CommonOperations.DateTimeToUInt32(unmanaged));
            Assert.Equal(error, CommonOperations.UInt32ToDateTime(4294967295u));
            Assert.Equal(unmanaged, CommonOperations.UInt32ToDateTime(4294967197u));

            // A sentinel number passes through as the tick value itself instead of real ticks, so
            // the ticks form still converts back to the same number.
            Assert.Equal(4294967295L, CommonOperations.UInt32ToDateTimeTicks(4294967295u));
            Assert.Equal(4294967197u, CommonOperations.DateTimeTicksToUInt32(CommonOperations.UInt32ToDateTimeTicks(4294967197u)));
        }
    }
}
