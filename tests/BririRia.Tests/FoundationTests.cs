using System;
using BririRia.common;
using BririRia.common.byenum;
using BririRia.common.utils;
using Xunit;

namespace BririRia.Tests
{
    public class FoundationTests
    {
        [Theory]
        [InlineData(null, "")]
        [InlineData("  ", "")]
        [InlineData("abc", "")]
        [InlineData("1a2.3.4", "12.34")]
        [InlineData(".5", "0.5")]
        [InlineData("-12.50", "12.50")]
        public void MakeDoubleValueKeepsDigitsAndTheFirstPoint(string input, string expected)
        {
            Assert.Equal(expected, InputCheck.MakeDoubleValue(input));
        }

        [Fact]
        public void PayModeAndDocumentTypeLookUpByCode()
        {
            Assert.Equal("现金", PayModeEnum.FromCode("XJ").Name);
            Assert.Same(PayModeEnum.YH, PayModeEnum.FromCode("YH"));
            Assert.Null(PayModeEnum.FromCode("NOPE"));
            Assert.Same(DocumentTypeEnum.HYTK, DocumentTypeEnum.FromCode("HYTK"));
            Assert.Null(DocumentTypeEnum.FromCode(null));
        }

        [Fact]
        public void DayBoundsCoverTheWholeDayInMilliseconds()
        {
            var day = new DateTime(2026, 3, 5, 13, 45, 10);
            var start = DateTimeUtils.GetDateStartTimestamp(day);
            var end = DateTimeUtils.GetDateEndTimestamp(day);
            Assert.Equal(24L * 3600 * 1000 - 1, end - start);
            Assert.Equal(day.Date, DateTimeUtils.ConvertToDateTimeFromMillisecond(start));
            Assert.Equal(day, DateTimeUtils.ConvertToDateTimeFromMillisecond(DateTimeUtils.ConvertDateTimeToInt(day)));
            Assert.Equal(0, DateTimeUtils.ConvertDateTimeToInt(null));
        }
    }
}
