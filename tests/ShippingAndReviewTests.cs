/*
 * Component tests for the checkout shipping and review steps, rendered with bUnit on top of the
 * shared CheckoutTest base, which seeds local storage, stubs JS interop and exposes the order
 * database and the current address. Each test seeds a cart or checkout details, renders a step,
 * waits for the cart total to show that loading has finished, and then checks the markup,
 * navigation, stored values or saved orders. The shopping-cart service's messages and the router's
 * page metadata are also checked across all three steps.
 */
using Bunit;
using CheckoutPage;
using InterfaceService.State;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using YGOVN2.Shared;

namespace CheckoutTests;

public class ShippingAndReviewTests : CheckoutTest
{
    /// <summary>
    /// These strings are both the radio values on the shipping step and the values saved under
    /// checkout-ship-method, so the expected review text is keyed on them.
    /// </summary>
    private const string Cod = "Giao hàng COD", PickUp = "Nhận hàng tại shop";

    /// <summary>
    /// Rendering alone returns before the step's async load finishes, so this waits until the total
    /// appears; the default 130.000 is the two-line cart, 50.000 × 2 + 30.000 × 1.
    /// </summary>
    private IRenderedComponent<T> Open<T>(string total = "130.000 VNĐ") where T : IComponent
    {
        var page = Render<T>();
        page.WaitForAssertion(() => Assert.Contains(total, page.Markup));
        return page;
    }

    [Fact]
    public void ShippingShowsBothMethodsWithCodCheckedAndTheSummary()
    {
        Store("cart", TwoLines);
        var page = Open<CheckoutShipping>();
        var radios = page.FindAll("input[name=shipping-method]");
        Assert.Equal(new[] { Cod, PickUp }, radios.Select(r => r.GetAttribute("value")));
        // COD is the preselected choice; only the first radio carries checked.
        Assert.Equal(new[] { true, false }, radios.Select(r => r.HasAttribute("checked")));
        Assert.Contains("50.000 x 2 = 100.000 VNĐ", page.Markup);
    }

    [Fact]
    public void GoingToReviewSavesTheCheckedMethodReadThroughThePageScript()
    {
        StoreCheckout(null);
        // The shipping step asks the page script for the checked radio rather than reading the
        // radio itself, so the stubbed result decides what gets saved.
        JSInterop.Setup<string>("GetShipMethodValue").SetResult(PickUp);
        var page = Open<CheckoutShipping>();
        page.FindAll("button.btn-primary")[0].Click();
        page.WaitForAssertion(() => Assert.EndsWith("/checkout/review", Uri));
        Assert.Equal(PickUp, Stored<string>("checkout-ship-method"));

        // Act wraps the async click so the render caused by navigation settles before the address
        // is checked.
        Act(page, () => page.Find("button.btn-secondary").ClickAsync(new()));
        Assert.EndsWith("/checkout", Uri);
    }

    [Theory]
    [InlineData(Cod, "Giao hàng rồi mới thanh toán bằng tiền mặt cho Shipper")]
    [InlineData(PickUp, "Nhận sản phẩm tại địa chỉ")]
    public void ReviewShowsLinesBuyerNoteTotalAndTheMethodsOwnText(string method, string text)
    {
        StoreCheckout(method);
        var page = Open<CheckoutReview>();
        var details = page.Find(".bg-secondary").TextContent;
        Assert.Contains("Nguyễn An", details);
        Assert.Contains("an@example.vn", details);
        Assert.Contains("12 Lý Thường Kiệt, Phường Hàng Bạc, Quận Hoàn Kiếm, Thành phố Hà Nội", details);
        Assert.Contains("0901234567", details);
        Assert.Contains("Giao giờ hành chính", details);
        Assert.Contains(method + ":", details);
        Assert.Contains(text, details);
        // Each method shows only its own description, so the other method's phrase must be absent.
        Assert.DoesNotContain(method == Cod ? "Nhận sản phẩm tại địa chỉ" : "tiền mặt", details);
        Assert.Contains("Blue-Eyes Deck", page.Markup);
        Assert.Contains("30.000 x 1 = 30.000 VNĐ", page.Markup);

        Act(page, () => page.Find("button.btn-secondary").ClickAsync(new()));
        Assert.EndsWith("/checkout/shipping", Uri);
    }

    [Theory]
    [InlineData("nothing saved")]
    [InlineData("phoneNumber")]
    [InlineData("ward")]
    [InlineData("lastName")]
    [InlineData("method")]
    [InlineData("cart")]
    public void ReviewWithAMissingDetailMethodOrCartGoesToCart(string missing)
    {
        // The nothing-saved case renders with empty storage; the other cases start from a full
        // checkout and then break one piece.
        if (missing != "nothing saved")
        {
            StoreCheckout(Cod);
            if (missing == "method") LocalStorage.Remove("checkout-ship-method");
            else if (missing == "cart") Store("cart", Array.Empty<Cart>());
            else LocalStorage["checkout-info"] = LocalStorage["checkout-info"].Replace($"\"{missing}\"", "\"gone\"");
        }
        var page = Render<CheckoutReview>();
        page.WaitForAssertion(() => Assert.EndsWith("/cart", Uri));
    }

    [Fact]
    public void PlacingTheOrderStoresItEmptiesTheCartAndOpensItsSuccessPage()
    {
        StoreCheckout(PickUp);
        var page = Open<CheckoutReview>();
        page.FindAll("button.btn-primary")[0].Click();
        page.WaitForAssertion(() => Assert.EndsWith("/shop/success/1", Uri));
        Assert.Contains("Đang xử lý đơn hàng của bạn...", page.Markup);
        // The cart key is removed outright rather than saved as an empty list.
        Assert.False(LocalStorage.ContainsKey("cart"));
        var order = Db.Orders.Single();
        Assert.Equal((130000d, "Nguyễn", "Phường Hàng Bạc", "0901234567", "Giao giờ hành chính", PickUp),
            (order.Total, order.LastName, order.Ward, order.PhoneNumber, order.Notes, order.ShipMethod));
        Assert.Equal(new[] { ("Blue-Eyes Deck", 2), ("Sleeves", 1) }, order.Lines.Select(l => (l.Name, l.Quantity)));

        Store("cart", TwoLines.Take(1));
        // The one-line cart totals 100.000, so the wait uses that figure; the second order gets id
        // 2.
        Open<CheckoutReview>("100.000 VNĐ").FindAll("button.btn-primary")[0].Click();
        page.WaitForAssertion(() => Assert.EndsWith("/shop/success/2", Uri));
        Assert.Equal(100000d, Db.Orders.Single(o => o.Id == 2).Total);
    }

    public static TheoryData<Type> Steps => new() { typeof(CheckoutPage.CheckoutPage), typeof(CheckoutShipping), typeof(CheckoutReview) };

    [Theory]
    [MemberData(nameof(Steps))]
    public void CartMessageWithALineReloadsTheStepsCartAndNullIsIgnored(Type step)
    {
        StoreCheckout(Cod);
        // Render<T> needs a compile-time type, so the step is built from its Type through a render
        // fragment.
        var page = Render(builder => { builder.OpenComponent(0, step); builder.CloseComponent(); });
        page.WaitForAssertion(() => Assert.Contains("130.000 VNĐ", page.Markup));
        // Storage changes before any message, so Sleeves vanishes only if a message makes the step
        // read its cart again.
        Store("cart", TwoLines.Take(1));
        var cart = Services.GetRequiredService<IShoppingCart>();

        // A null message must not trigger a reload, so the old two-line cart stays visible.
        Act(page, () => cart.SendMessage(null));
        Assert.Contains("Sleeves", page.Markup);
        Act(page, () => cart.SendMessage(TwoLines[0]));
        page.WaitForAssertion(() => Assert.DoesNotContain("Sleeves", page.Markup));
        Assert.Contains("100.000 VNĐ", page.Markup);

        // Once the framework disposes the step, a message no longer reloads its cart.
        DisposeComponentsAsync().Wait();
        // Counting getItem calls before and after the message shows whether a disposed step still
        // reads storage.
        var reads = JSInterop.Invocations["localStorage.getItem"].Count;
        Act(page, () => cart.SendMessage(TwoLines[0]));
        Assert.Equal(reads, JSInterop.Invocations["localStorage.getItem"].Count);
    }

    [Theory]
    [InlineData("/checkout", "Cung cấp thông tin", "Thông tin")]
    [InlineData("/checkout/shipping", "Chọn phương thức thanh toán và nhận hàng", "Giao hàng")]
    [InlineData("/checkout/review", "Xác thực đơn hàng", "Xác thực")]
    public void EachStepsAddressSetsTitleDescriptionKeywordsAndShowsItsTitleBar(string address, string title, string pageName)
    {
        StoreCheckout(Cod);
        // The address is set before Routes renders, so the router picks that step and HeadOutlet
        // receives its title and meta tags.
        Services.GetRequiredService<NavigationManager>().NavigateTo(address);
        var head = Render<HeadOutlet>();
        var page = Render<YGOVN2.Routes>();
        head.WaitForAssertion(() => Assert.Equal(title, head.Find("title").TextContent));
        Assert.NotEmpty(head.Find("meta[name=description]").GetAttribute("content"));
        Assert.Contains("checkout", head.Find("meta[name=keywords]").GetAttribute("content"));
        Assert.Equal(pageName, page.Find("h1").TextContent);
    }
}
