using Bunit;
using CheckoutPage;
using Microsoft.AspNetCore.Components.Web;
using Xunit;

namespace CheckoutTests;

public class InformationStepTests : CheckoutTest
{
    [Fact]
    public void ShowsCartLinesTotalAndCityList()
    {
        Store("cart", CheckoutTest.TwoLines);
        var page = Render<CheckoutPage.CheckoutPage>();
        page.WaitForAssertion(() => Assert.Contains("50.000 x 2 = 100.000 VNĐ", page.Markup));
        Assert.Contains("30.000 x 1 = 30.000 VNĐ", page.Markup);
        Assert.Contains("130.000 VNĐ", page.Find("aside .text-end").TextContent);
        Assert.Equal(3, page.Instance.CityList.Count);
    }
}
