/*
 * Tests the rules behind login and the shell through LoginModel and static helpers: the login-mode
 * flags, the input checks, MD5 hashing, permission lookup, and turning amounts into Chinese
 * capital numerals. Each test calls one helper directly and compares the result with fixed
 * expectations, and no state is shared between tests.
 */
using BririRia.common;
using BririRia.common.byenum;
using BririRia.common.utils;
using BririRia.login.model;
using Xunit;

namespace BririRia.Tests
{
    /// <summary>
    /// Rules beneath the start and shell: the login modes, the login and registration input
    /// checks, the password hash sent to the server, employee permissions and amounts in capitals.
    /// </summary>
    public class ShellTests
    {
        [Fact]
        public void LoginModesAreExclusiveAndTenantLoginCoversCaptchaAndUsername()
        {
            var model = new LoginModel();
            // Setting one mode flag to true clears the one set before it. IsTenantLogin is true
            // for captcha and username modes and false for QR and employee modes. Of the modes
            // checked, IsShowPassword is false only for captcha.
            model.IsCaptchaLogin = true;
            Assert.True(model.IsTenantLogin);
            Assert.False(model.IsShowPassword);

            model.IsUsernameLogin = true;
            Assert.False(model.IsCaptchaLogin);
            Assert.True(model.IsTenantLogin);
            Assert.True(model.IsShowPassword);

            model.IsQrLogin = true;
            Assert.False(model.IsUsernameLogin);
            Assert.False(model.IsTenantLogin);

            model.IsEmployeeLogin = true;
            Assert.False(model.IsQrLogin);
            Assert.False(model.IsTenantLogin);
            Assert.True(model.IsShowPassword);
        }

        /// <summary>
        /// A mobile number must have 11 digits and start with 1. A username must start with a
        /// letter and hold only letters and digits. An empty string fails the digits check.
        /// </summary>
        [Theory]
        [InlineData("mobile", "13800138000", true)]
        [InlineData("mobile", "23800138000", false)]
        [InlineData("mobile", "1380013800", false)]
        [InlineData("mobile", null, false)]
        [InlineData("username", "abc123", true)]
        [InlineData("username", "1abc23", false)]
        [InlineData("username", "abc_123", false)]
        [InlineData("digits", "0123", true)]
        [InlineData("digits", "12a", false)]
        [InlineData("digits", "", false)]
        [InlineData("digitsAndLetters", "aZ9", true)]
        [InlineData("digitsAndLetters", "a-9", false)]
        public void LoginAndRegisterInputChecks(string check, string text, bool expected)
        {
            bool actual;
            // The check name picks which InputCheck method runs. Any name other than the first
            // three falls through to NatureNumberAndLetterCheck.
            switch (check)
            {
                case "mobile":
                    actual = InputCheck.MobilePhoneCheck(text);
                    break;
                case "username":
                    actual = InputCheck.UserNameCheck(text);
                    break;
                case "digits":
                    actual = InputCheck.NatureNumberCheck(text);
                    break;
                default:
                    actual = InputCheck.NatureNumberAndLetterCheck(text);
                    break;
            }
            Assert.Equal(expected, actual);
        }

        [Fact]
        public void PasswordsAreSentAsLowerCaseMd5Hex()
        {
            // Both values are standard MD5 digests in lower-case hex. The second is the digest of
            // empty input, so a null password hashes the same as an empty one.
            Assert.Equal("e10adc3949ba59abbe56e057f20f883e", Md5Utils.Md5Encrypt("123456"));
            Assert.Equal("d41d8cd98f00b204e9800998ecf8427e", Md5Utils.Md5Encrypt(null));
        }

        [Theory]
        [InlineData("Sale,Zf,Logoff", true)]
        [InlineData(" Sale , Zf ", true)]
        [InlineData("Sale,ZfX", false)]
        [InlineData("", false)]
        [InlineData(null, false)]
        public void PermissionListHoldsWholeCodesOnly(string permission, bool expected)
        {
            // Codes are split on commas and trimmed, and a code must match Zf whole: "ZfX" does
            // not count, and an empty or null list grants nothing.
            Assert.Equal(expected, PermissionEnum.Has(permission, PermissionEnum.Zf));
        }

        /// <summary>
        /// Zero handling: 100010 collapses its inner zeros into one 零, and 100000001 collapses
        /// zeros across groups into one 零. 1001000 writes no 零 because its lower group starts with
        /// a non-zero digit. A whole amount ends in 整, 0.5 gives only 伍角, a minus sign becomes 负,
        /// and non-numeric text gives an empty string.
        /// </summary>
        [Theory]
        [InlineData("1203.45", "壹仟贰佰零叁元肆角伍分")]
        [InlineData("100", "壹佰元整")]
        [InlineData("100010", "壹拾万零壹拾元整")]
        [InlineData("1001000", "壹佰万壹仟元整")]
        [InlineData("100000001", "壹亿零壹元整")]
        [InlineData("1.05", "壹元零伍分")]
        [InlineData("0.5", "伍角")]
        [InlineData("0", "零元整")]
        [InlineData("-3", "负叁元整")]
        [InlineData("abc", "")]
        public void MoneyInChineseCapitals(string money, string expected)
        {
            Assert.Equal(expected, Dx.MoneyToUpper(money));
        }
    }
}
