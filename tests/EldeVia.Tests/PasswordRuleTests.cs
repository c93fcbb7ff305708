/*
 * Checks that PasswordValidator.CheckStrength lists every rule a password breaks and returns an
 * empty string when it meets them all.
 */
using Xunit;

namespace EldeVia.Tests
{
    // The password rule that registration and password reset rest on.
    public class PasswordRuleTests
    {
        /// <summary>
        /// Each row breaks a different set of rules, and the broken rules are joined in the order
        /// length, number, upper case.
        /// </summary>
        [Theory]
        [InlineData("Abcde1", "")]
        [InlineData("Abc1", "6 Characters, ")]
        [InlineData("Abcdefg", "1 Number, ")]
        [InlineData("abcdef1", "1 Upper Case Character.")]
        [InlineData("abc", "6 Characters, 1 Number, 1 Upper Case Character.")]
        public void CheckStrength_names_each_rule_the_password_breaks(string password, string expected)
        {
            Assert.Equal(expected, PasswordValidator.CheckStrength(password));
        }
    }
}
