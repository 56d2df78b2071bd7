/*
 * Checks SmtpAddressWildcard lists parsed from semicolon-separated rules. Addresses are matched
 * against patterns and ! exclusions. Group names in braces are resolved through a caller-supplied
 * expand function, either synchronously or asynchronously.
 */
using System.Linq;
using Obrabex.Sdx.Mail;
using Xunit;
using Wildcard = Obrabex.Sdx.ClientServer.CommonData.Linked.SmtpAddressWildcard;

public class WildcardTests
{
    /// <summary>
    /// An exclusion beats a later wildcard, and a list holding only an exclusion matches everyone
    /// else. A bare domain matches any user in it, domains ignore case, ? stands for exactly one
    /// character, and [null] matches the empty address.
    /// </summary>
    [Theory]
    [InlineData("!boss@example.com;*@example.com", "joe@EXAMPLE.com", true)]
    [InlineData("!boss@example.com;*@example.com", "boss@example.com", false)]
    [InlineData("!boss@example.com", "anyone@else.org", true)]
    [InlineData("example.org", "x@example.org", true)]
    [InlineData("j?e@example.org", "joe@example.org", true)]
    [InlineData("j?e@example.org", "jooe@example.org", false)]
    [InlineData("[null]", "", true)]
    public void MatchesRecipients(string rules, string email, bool expected)
    {
        Assert.Equal(expected, Wildcard.ParseList(rules).IsMatch(email));
    }

    [Fact]
    public void ExpandsGroupsThroughTheExpandFunction()
    {
        var rules = Wildcard.ParseList("{sales}");
        Assert.True(rules.IsExpand());
        Assert.False(Wildcard.ParseList("*@x.com").IsExpand());
        // The expand function returns null for any other group name.
        var expand = (System.Func<string, Wildcard[]>)(name => name == "sales" ? Wildcard.ParseList("ann@x.com;bob@x.com") : null);
        Assert.True(rules.IsMatch("bob@x.com", expand));
        Assert.False(rules.IsMatch("eve@x.com", expand));
        Assert.True(rules.IsMatchAsync("ann@x.com", n => System.Threading.Tasks.Task.FromResult(expand(n))).Result);
    }
}
