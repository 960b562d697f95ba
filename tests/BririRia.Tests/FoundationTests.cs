/*
 * Checks shared helpers that need no setup: input cleaning in InputCheck, code lookups in
 * PayModeEnum and DocumentTypeEnum, and millisecond timestamps in DateTimeUtils. The last test
 * scans the source tree and matches each XAML event attribute against the code-behind of its
 * class. That scan depends on running from a directory below the folder that holds BririRia.sln.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BririRia.common;
using BririRia.common.byenum;
using BririRia.common.utils;
using Xunit;

namespace BririRia.Tests
{
    public class FoundationTests
    {
        /// <summary>
        /// Null, blank and letter-only input all give an empty string. Digits are kept along with
        /// only the first point, so 1a2.3.4 gives 12.34. A leading point gets a 0 in front of it,
        /// and a minus sign is dropped.
        /// </summary>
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
            // FromCode returns the shared instance for a known code, which is why Assert.Same is
            // used, and returns null for an unknown or null code.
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
            // Start and end of the same day differ by 86,399,999 ms, so the end is the last
            // millisecond of that day, not the next midnight. Converting back keeps the full time
            // of day, and a null date converts to 0.
            var start = DateTimeUtils.GetDateStartTimestamp(day);
            var end = DateTimeUtils.GetDateEndTimestamp(day);
            Assert.Equal(24L * 3600 * 1000 - 1, end - start);
            Assert.Equal(day.Date, DateTimeUtils.ConvertToDateTimeFromMillisecond(start));
            Assert.Equal(day, DateTimeUtils.ConvertToDateTimeFromMillisecond(DateTimeUtils.ConvertDateTimeToInt(day)));
            Assert.Equal(0, DateTimeUtils.ConvertDateTimeToInt(null));
        }

        [Fact]
        public void EveryHandlerNamedInTheXamlExists()
        {
            // WPF binds the handlers by name when a window loads, so a wrong name builds and
            // only fails then. The repeats kept out of the build are skipped.
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Climbs parent directories from the test output folder until the one holding the
            // solution file is found.
            while (!File.Exists(Path.Combine(dir.FullName, "BririRia.sln")))
            {
                dir = dir.Parent;
            }
            // Group 1 is an attribute name ending in one of the listed event suffixes, optionally
            // after a capitalised word, and group 2 is the handler name. The lookahead rejects
            // names starting with Is, so properties such as IsChecked are not taken as events.
            var events = new Regex(@"\s((?!Is)(?:[A-Z]\w*)?(?:Click|Changed|Change|Down|Up|Loaded|Closing|Input|Focus|Execute|Executed|Handler|Checked))=""([A-Za-z_]\w*)""");
            var missing = Directory.GetFiles(Path.Combine(dir.FullName, "src"), "*.xaml", SearchOption.AllDirectories)
                .Where(x => !x.EndsWith(".2.xaml"))
                .SelectMany(xaml =>
                {
                    var text = File.ReadAllText(xaml);
                    // The last segment of x:Class names the partial class. Only .cs files in the
                    // same folder that declare that partial class are joined, so a handler defined
                    // anywhere else counts as missing.
                    var cls = Regex.Match(text, @"x:Class=""[\w.]*\.(\w+)""").Groups[1].Value;
                    var code = string.Concat(Directory.GetFiles(Path.GetDirectoryName(xaml), "*.cs").Select(File.ReadAllText)
                        .Where(c => Regex.IsMatch(c, @"partial\s+class\s+" + cls + @"\b")));
                    // A handler counts as present when the joined code contains void, its name and
                    // an opening parenthesis. Each missing one is reported as file name plus
                    // handler, so a single failing assertion lists them all.
                    return events.Matches(text).Cast<Match>().Select(m => m.Groups[2].Value)
                        .Where(h => !Regex.IsMatch(code, @"void\s+" + h + @"\s*\("))
                        .Select(h => Path.GetFileName(xaml) + ": " + h);
                })
                .ToList();
            Assert.Empty(missing);
        }
    }
}
