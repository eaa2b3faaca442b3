using System.Reflection;
using Artemis.Bussiness.Papers;
using Tools.TlsResources;

namespace Artemis.Tests;

public class LibraryTests
{
    [Fact]
    public void Tools2Lang_strings_come_from_the_embedded_resource()
    {
        Assert.Equal("Yes", Tools2Lang.Yes);
        Assert.Equal("E-mail", Tools2Lang.Email);
        // Every public static string property must be non-empty, and the property name is passed
        // as the failure message so a failure names the empty property.
        foreach (var property in typeof(Tools2Lang).GetProperties(BindingFlags.Public | BindingFlags.Static).Where(p => p.PropertyType == typeof(string)))
            Assert.False(string.IsNullOrEmpty((string)property.GetValue(null)), property.Name);
    }

    [Fact]
    public void Discount_steps_are_those_up_to_the_maximum()
    {
        // With a maximum of 12, the 15 step is left out, so steps above the maximum are dropped.
        Assert.Equal([0m, 3m, 5m, 10m], DiscountRulesResolver.Resolve(12m));
        // 50 itself is kept, so the maximum is inclusive.
        Assert.Equal([0m, 3m, 5m, 10m, 15m, 50m], DiscountRulesResolver.Resolve(50m));
        // A zero maximum yields no steps at all, not even the 0 step.
        Assert.Empty(DiscountRulesResolver.Resolve(0m));
    }
}
