/*
 * Drives the information step of CheckoutPage as a buyer would. Covered are the cart summary, the
 * redirect on an empty cart, the chained city, district and ward lists, form validation, saving
 * and restoring details, account creation under Identity's password rules, and the signed-in
 * prefill. Inputs are found by id, by type and by position, so reordering fields in the page
 * breaks these helpers.
 */
using Bunit;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using ShopService.Services;
using Xunit;
using YGOVN2.Shared;

namespace CheckoutTests;

public class InformationStepTests : CheckoutTest
{
    private IRenderedComponent<CheckoutPage.CheckoutPage> OpenWithCart()
    {
        Store("cart", TwoLines);
        var page = Render<CheckoutPage.CheckoutPage>();
        // Loading finishes after the first render, so the helper waits until the page reports it
        // is done.
        page.WaitForAssertion(() => Assert.False(page.Instance.IsLoading));
        return page;
    }

    private static void Choose(IRenderedComponent<CheckoutPage.CheckoutPage> page, int dropDown, string name)
    {
        // Index 0, 1 and 2 are the city, district and ward lists. The first item whose text
        // contains the name is clicked, so "Bến Thành" picks "Phường Bến Thành".
        Act(page, () => page.FindAll(".rz-dropdown")[dropDown].QuerySelectorAll(".rz-dropdown-item").First(i => i.TextContent.Contains(name)).ClickAsync(new()));
    }

    /// <summary>Fills every field as a buyer would, then chooses the city, district and ward.</summary>
    private static void Fill(IRenderedComponent<CheckoutPage.CheckoutPage> page, string email = "binh@example.vn")
    {
        Act(page, () => page.Find("#checkout-fn").ChangeAsync("Trần"));
        Act(page, () => page.Find("#checkout-ln").ChangeAsync("Bình"));
        Act(page, () => page.FindAll("input[type=email]")[0].ChangeAsync(email));
        Act(page, () => page.FindAll("input[type=email]")[1].ChangeAsync(email));
        // Text inputs 2 and 3 are the address and the phone number.
        Act(page, () => page.FindAll("input[type=text]")[2].ChangeAsync("5 Lê Lợi"));
        Act(page, () => page.FindAll("input[type=text]")[3].ChangeAsync("0912345678"));
        // Order matters: choosing a city loads the districts, and choosing a district loads the
        // wards.
        Choose(page, 0, "Hồ Chí Minh");
        Choose(page, 1, "Quận 1");
        Choose(page, 2, "Bến Thành");
        Act(page, () => page.Find("textarea").ChangeAsync("Gọi trước khi giao"));
    }

    private static void Submit(IRenderedComponent<CheckoutPage.CheckoutPage> page) => Act(page, () => page.Find("form").SubmitAsync());

    [Fact]
    public void ShowsCartLinesTotalAndCityList()
    {
        var page = OpenWithCart();
        // Price times quantity with dotted grouping: 50000 x 2 = 100000 is shown as "100.000", and
        // the total 130000 adds the second line.
        Assert.Contains("50.000 x 2 = 100.000 VNĐ", page.Markup);
        Assert.Contains("30.000 x 1 = 30.000 VNĐ", page.Markup);
        Assert.Contains("130.000 VNĐ", page.Find("aside .text-end").TextContent);
        Assert.Equal(new[] { "/images/blue-eyes.png", "https://cdn.example/sleeves.png" }, page.FindAll("aside img").Select(i => i.GetAttribute("src")));
        // Three city items are expected, one per entry in the address file.
        Assert.Equal(3, page.FindAll(".rz-dropdown")[0].QuerySelectorAll(".rz-dropdown-item").Length);
    }

    [Fact]
    public void EmptyCartSendsToCart()
    {
        var page = Render<CheckoutPage.CheckoutPage>();
        // With nothing stored the cart reads as empty, and the page navigates to the cart.
        page.WaitForAssertion(() => Assert.EndsWith("/cart", Uri));
    }

    [Fact]
    public void ChoosingCityLoadsDistrictsAndChoosingDistrictLoadsWards()
    {
        var page = OpenWithCart();
        Choose(page, 0, "Đà Nẵng");
        Assert.Equal(new[] { "Quận Hải Châu", "Quận Sơn Trà" }, page.Instance.DistrictList.Select(d => d.Name));
        Choose(page, 1, "Sơn Trà");
        Assert.Equal(new[] { "Phường An Hải Bắc", "Phường Mân Thái", "Phường Thọ Quang" }, page.Instance.WardList.Select(w => w.Name));
        Choose(page, 2, "Mân Thái");
        // The form keeps the full names from the address file, not the partial text used to find
        // them.
        Assert.Equal(("Thành phố Đà Nẵng", "Quận Sơn Trà", "Phường Mân Thái"), (page.Instance.ShopInfo.City, page.Instance.ShopInfo.District, page.Instance.ShopInfo.Ward));
    }

    [Fact]
    public async Task PlacesTheDataFileLacksHaveNoDistrictsOrWards()
    {
        var shop = Services.GetRequiredService<IShopService>();
        Assert.Empty(await shop.GetDistrictList("Thành phố Atlantis"));
        Assert.Empty(await shop.GetWardList("Thành phố Hà Nội", "Quận Atlantis"));
        Assert.Empty(await shop.GetDistrictList(null));
    }

    [Theory]
    [InlineData("empty phone", "Vui lòng nhập số điện thoại")]
    [InlineData("wrong confirmation", "Email xác nhận không khớp")]
    public void FormRulesStopAWrongFieldWithAMessage(string wrong, string message)
    {
        var page = OpenWithCart();
        Fill(page);
        // One field is made wrong after a full fill, so the message shown is due to that field
        // alone.
        if (wrong == "empty phone") Act(page, () => page.FindAll("input[type=text]")[3].ChangeAsync(""));
        else Act(page, () => page.FindAll("input[type=email]")[1].ChangeAsync("khac@example.vn"));
        Submit(page);
        Assert.Contains(message, page.Find(".validation-errors").TextContent);
        Assert.EndsWith("/", Uri);
        Assert.False(LocalStorage.ContainsKey("checkout-info"));
    }

    [Fact]
    public void GuestSubmitSavesDetailsAndNoteAndTheNextVisitFillsTheForm()
    {
        var page = OpenWithCart();
        Fill(page);
        Submit(page);
        Assert.EndsWith("/checkout/shipping", Uri);
        Assert.Equal("Gọi trước khi giao", Stored<string>("checkout-note"));
        // The stored ward is the full name, read back through the same JSON options the service
        // uses.
        Assert.Equal("Phường Bến Thành", Stored<CustomUser>("checkout-info").Ward);

        // A second render reads the same storage dictionary, so it shows what the first submit
        // saved, including the ward list for the saved district.
        var again = Render<CheckoutPage.CheckoutPage>();
        again.WaitForAssertion(() => Assert.Equal("Trần", again.Find("#checkout-fn").GetAttribute("value")));
        Assert.Equal("binh@example.vn", again.Find("#checkout-email").GetAttribute("value"));
        Assert.Equal("Gọi trước khi giao", again.Find("textarea").GetAttribute("value"));
        Assert.Equal(new[] { "Phường Bến Nghé", "Phường Bến Thành", "Phường Đa Kao" }, again.Instance.WardList.Select(w => w.Name));
    }

    private IRenderedComponent<CheckoutPage.CheckoutPage> SubmitNewAccount(string password, string email = "binh@example.vn")
    {
        var page = OpenWithCart();
        Fill(page, email);
        // The password inputs are looked up only after this box is ticked.
        Act(page, () => page.Find("#same-address").ChangeAsync(true));
        Act(page, () => page.FindAll("input[type=password]")[0].ChangeAsync(password));
        Act(page, () => page.FindAll("input[type=password]")[1].ChangeAsync(password));
        Submit(page);
        return page;
    }

    /// <summary>
    /// "abc" is short and lacks both a capital and a digit; "abcdefgh1" lacks a capital,
    /// "Abcdefghi" a digit, and "Abcdef1" has only seven characters.
    /// </summary>
    [Theory]
    [InlineData("abc")]
    [InlineData("abcdefgh1")]
    [InlineData("Abcdefghi")]
    [InlineData("Abcdef1")]
    public void PasswordWithoutDigitCapitalAndEightCharactersIsRefused(string password)
    {
        SubmitNewAccount(password);
        // The page reports the refusal through this script function, called once, and no user row
        // is written.
        Assert.Single(JSInterop.Invocations["IncorrectPasswordFormatVN"]);
        Assert.EndsWith("/", Uri);
        Assert.Empty(Db.Users);
    }

    [Theory]
    [InlineData("Abcdefgh1")]
    [InlineData("ABCDEFG1")]
    public void NewAccountIsCreatedWithItsPasswordHashed(string password)
    {
        SubmitNewAccount(password);
        Assert.EndsWith("/checkout/shipping", Uri);
        var user = Assert.Single(Db.Users);
        Assert.Equal(("binh@example.vn", "Bình", "Quận 1"), (user.Email, user.FirstName, user.District));
        var hasher = Services.GetRequiredService<IPasswordHasher<CustomUser>>();
        // The stored hash must verify against the typed password, and the plain password must
        // appear in no stored value.
        Assert.Equal(PasswordVerificationResult.Success, hasher.VerifyHashedPassword(user, user.PasswordHash, password));
        Assert.DoesNotContain(password, string.Join("", LocalStorage.Values));
    }

    [Fact]
    public void EmailThatAlreadyHasAnAccountCallsDuplicateUser()
    {
        SubmitNewAccount("Abcdefgh1", "dup@example.vn");
        // The address differs only in case. Identity looks emails up by their normalized form, so
        // it counts as the same address.
        SubmitNewAccount("Abcdefgh1", "DUP@example.vn");
        Assert.Single(JSInterop.Invocations["DuplicateUser"]);
        Assert.Single(Db.Users);
    }

    [Fact]
    public void BackButtonGoesToTheCart()
    {
        var page = OpenWithCart();
        Act(page, () => page.Find("button.btn-secondary").ClickAsync(new()));
        Assert.EndsWith("/cart", Uri);
    }
}

public class SignedInInformationStepTests : CheckoutTest
{
    public SignedInInformationStepTests() : base("chi@example.vn")
    {
        // A constructor cannot await, so the account is created by blocking; its email matches the
        // signed-in email passed to the base.
        var users = Services.GetRequiredService<UserManager<CustomUser>>();
        users.CreateAsync(new CustomUser { UserName = "chi@example.vn", Email = "chi@example.vn", FirstName = "Chi", LastName = "Lê", PhoneNumber = "0900000000",
            Address = "1 Trần Phú", City = "Thành phố Đà Nẵng", District = "Quận Hải Châu", Ward = "Phường Thạch Thang" }, "Abcdefgh1").GetAwaiter().GetResult();
    }

    [Fact]
    public void FormIsFilledFromTheAccountAndAChangedPhoneIsSavedToIt()
    {
        Store("cart", TwoLines);
        var page = Render<CheckoutPage.CheckoutPage>();
        // The input with id checkout-ln holds FirstName, as the account-creation test also shows.
        page.WaitForAssertion(() => Assert.Equal("Chi", page.Find("#checkout-ln").GetAttribute("value")));
        // Signed-in visitors cannot edit their email, and the new-account box is not offered.
        Assert.All(page.FindAll("input[type=email]"), e => Assert.True(e.HasAttribute("disabled")));
        Assert.Empty(page.FindAll("#same-address"));

        Act(page, () => page.FindAll("input[type=text]")[3].ChangeAsync("0911111111"));
        Act(page, () => page.Find("form").SubmitAsync());
        Assert.EndsWith("/checkout/shipping", Uri);
        // Clearing tracked entities makes the next query read the row from the database instead of
        // returning the instance already tracked.
        Db.ChangeTracker.Clear();
        Assert.Equal("0911111111", Db.Users.Single().PhoneNumber);
    }
}
