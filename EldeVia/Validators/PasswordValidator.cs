using System.Text.RegularExpressions;

public static class PasswordValidator
{
    public static string CheckStrength(string password)
    {
        var msg = string.Empty;

        if (password.Length < 6)
            msg = "6 Characters, ";

        var regex = new Regex(@"\d+", RegexOptions.ECMAScript);
        var match = regex.Match(password);
        if (!match.Success)
            msg += "1 Number, ";

        var regexUpperCase = new Regex(@"[A-Z]", RegexOptions.ECMAScript);
        var matchUpperCase = regexUpperCase.Match(password);
        if (!matchUpperCase.Success)
            msg += "1 Upper Case Character.";

        return msg;
    }

    // A random password that meets CheckStrength, for customers a sales rep registers; they set their own with Forgot Password.
    public static string RandomPassword() => System.Convert.ToBase64String(System.Security.Cryptography.RandomNumberGenerator.GetBytes(12)) + "A1";
}
