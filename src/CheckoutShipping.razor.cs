/*
 * Renders the third checkout step, where the shopper picks a delivery option and sees a summary of
 * the cart, with the render tree built by hand. After the first render, GetData loads the
 * signed-in user and the current cart from the services. It sends an empty cart back to /cart, and
 * otherwise swaps the loading spinner for the cart lines and total. While the page is mounted it
 * listens to the shopping cart's message event so that cart changes reload the summary, and it
 * unsubscribes on dispose and before leaving for review. The next button reads the chosen shipping
 * method, stores it as current through the shop service, and navigates to /checkout/review, while
 * the back button returns to /checkout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using InterfaceService.Services;
using InterfaceService.State;
using Majorsoft.Blazor.Components.Loading;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ShareAccountComponent;
using ShareComponent.Shared;
using ShareLoading;
using ShopService.Services;
using YGOVN2.Shared;

namespace CheckoutPage
{
    [Route("/checkout/shipping")]
    public partial class CheckoutShipping : ComponentBase, IDisposable
    {
        /// <summary>
        /// Used only in OnParametersSetAsync, which registers Persist as the callback run when
        /// component state is persisted.
        /// </summary>
        [Inject] private IPersistentComponentState ApplicationState { get; set; }
        [Inject] NavigationManager NavigationManager { get; set; }
        [Inject] IUserService _userService { get; set; }
        [Inject] IAuthenticationStateProvider AuthenticationStateProvider { get; set; }
        [Inject] IDeckService _deckService { get; set; }
        [Inject] IShoppingCart _shoppingCart { get; set; }
        [Inject] IShopService _shopService { get; set; }

        /// <summary>
        /// Cart lines shown in the summary. GetData replaces this list and ReloadCart replaces it
        /// again after cart messages; the total is summed from it on every render.
        /// </summary>
        public List<Cart> Carts = new();
        /// <summary>
        /// Stays as the empty default instance unless GetData finds the visitor signed in.
        /// </summary>
        public CustomUser User = new();

        /// <summary>
        /// Page metadata, filled in OnParametersSetAsync and passed to the title and meta
        /// components on each render.
        /// </summary>
        public string Title;
        public string Description;
        public string Keywords;

        /// <summary>
        /// Starts true so the first render shows the spinner; GetData clears it once the cart has
        /// been fetched.
        /// </summary>
        public bool IsLoading = true;

        public AuthenticationState authentication;
        public bool IsAuthenticated = false;

        /// <summary>
        /// Passed to both LoadingButton copies. GotoReview sets it to switch them to their loading
        /// content, and GetData resets it.
        /// </summary>
        public bool IsButtonLoading = false;
        /// <summary>
        /// Replaced on every OnParametersSetAsync call after the previous one is disposed, and
        /// disposed again when the component is disposed.
        /// </summary>
        private PersistingComponentStateSubscription persistingSubscription;

        public bool IsPickUp { get; set; } = false;

        /// <summary>
        /// Defaults to true, matching the COD row, which is the radio rendered as checked.
        /// </summary>
        public bool IsCod { get; set; } = true;

        /// <summary>
        /// Sequence numbers are fixed literals so Blazor's diffing can match frames between
        /// renders. Each helper call is wrapped in its own region, so the helpers can number from 0
        /// without colliding with the numbers used here.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<YGOTitle>(0);
            builder.AddComponentParameter(1, "Title", Title);
            builder.CloseComponent();
            builder.AddMarkupContent(2, "\n");

            builder.OpenComponent<MetaData>(3);
            builder.AddComponentParameter(4, "Title", Title);
            builder.AddComponentParameter(5, "Description", Description);
            builder.AddComponentParameter(6, "Keywords", Keywords);
            builder.CloseComponent();
            builder.AddMarkupContent(7, "\n\n\n");

            builder.OpenComponent<AccountPageTitle>(8);
            builder.AddComponentParameter(9, "IsShop", true);
            builder.AddComponentParameter(10, "PageName", "Giao hàng");
            builder.CloseComponent();
            builder.AddMarkupContent(11, "\n\n");

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "container pb-5 mb-2 mb-md-4");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "row");

            builder.OpenElement(16, "section");
            builder.AddAttribute(17, "class", "col-lg-8");
            // Static step indicator: steps 1 to 3 are marked active, step 3 is the current one,
            // and step 4 has no link.
            builder.AddMarkupContent(18,
                "<div class=\"steps steps-light pt-2 pb-3 mb-5\"><a class=\"step-item active\" href=\"/cart\"><div class=\"step-progress\"><span class=\"step-count\">1</span></div>\n" +
                "                <div class=\"step-label\"><i class=\"ci-cart\"></i>Giỏ hàng</div></a>\n" +
                "            <a class=\"step-item active\" href=\"/checkout\"><div class=\"step-progress\"><span class=\"step-count\">2</span></div>\n" +
                "                <div class=\"step-label\"><i class=\"ci-user-circle\"></i>Thông tin</div></a>\n" +
                "            <a class=\"step-item active current\" href=\"/checkout/shipping\"><div class=\"step-progress\"><span class=\"step-count\">3</span></div>\n" +
                "                <div class=\"step-label\"><i class=\"ci-package\"></i>Giao hàng</div></a>\n" +
                "            <a class=\"step-item\"><div class=\"step-progress\"><span class=\"step-count\">4</span></div>\n" +
                "                <div class=\"step-label\"><i class=\"ci-card\"></i>Xác thực</div></a></div>\n        \n        ");
            builder.AddMarkupContent(19, "<h2 class=\"h6 pb-3 mb-2\">Chọn phương thức nhận hàng</h2>\n        ");

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "table-responsive");
            builder.OpenElement(22, "table");
            builder.AddAttribute(23, "class", "table table-hover fs-sm border-top");
            builder.AddMarkupContent(24,
                "<thead><tr><th class=\"align-middle\"></th>\n" +
                "                <th class=\"align-middle\" style=\"color: white !important;\">Phương thức giao</th>\n" +
                "                <th class=\"align-middle\" style=\"color: white !important;\">Thời gian giao</th>\n" +
                "                <th class=\"align-middle\" style=\"color: white !important;\">Chi phí</th></tr></thead>\n            ");
            builder.OpenElement(25, "tbody");

            builder.OpenRegion(26);
            // The COD row is the only one emitted with checked, so it is the default choice. Which
            // radio is checked afterwards is held by the browser, not by this component's fields.
            RenderShipMethodRow(builder, "courier", ShipMethods.COD, true,
                "<span class=\"text-dark fw-medium\">Giao hàng COD</span>\n                        <br>\n" +
                "                        <span class=\"text-muted\">Giao hàng rồi mới thanh toán bằng tiền mặt cho Shipper</span>",
                "3 - 5 ngày");
            builder.CloseRegion();
            builder.AddMarkupContent(27, "\n                ");
            builder.OpenRegion(28);
            RenderShipMethodRow(builder, "local", ShipMethods.PickUp, false,
                "<span class=\"text-dark fw-medium\">Nhận hàng tại shop</span>\n                        <br>\n" +
                "                        <span class=\"text-muted\">Nhận sản phẩm tại địa chỉ Shop</span>\n                        <br>\n" +
                "                        <span class=\"text-muted\">100 Đường Mẫu, Phường Mẫu, Quận Mẫu, Thành phố Mẫu</span>",
                "1 ngày");
            builder.CloseRegion();

            // Closes tbody, table and the table-responsive div, in that order.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(29, "\n        \n        ");

            builder.OpenElement(30, "div");
            // This button copy shows only at large widths; the copy rendered near the end of this
            // method is hidden at those widths.
            builder.AddAttribute(31, "class", "d-none d-lg-flex pt-4");
            builder.OpenRegion(32);
            RenderNavigationButtons(builder, "Đi đến xác thực");
            builder.CloseRegion();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(33, "\n        \n        ");

            builder.OpenElement(34, "aside");
            builder.AddAttribute(35, "class", "col-lg-4 pt-4 pt-lg-0 ps-xl-5");
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "bg-white rounded-3 shadow-lg p-4 ms-lg-auto");
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "py-2 px-xl-2");
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "widget mb-3");
            builder.AddMarkupContent(42, "<h2 class=\"widget-title text-center\">Tổng kết đơn hàng</h2>");
            // While loading, the summary widget shows the spinner component instead of any cart
            // lines.
            if (IsLoading)
            {
                builder.OpenElement(43, "div");
                builder.AddAttribute(44, "class", "row");
                builder.OpenElement(45, "div");
                builder.AddAttribute(46, "class", "col-md");
                builder.OpenComponent<Loadding>(47);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // Every line uses region 48 and has no key, so lines are matched by position when
                // Carts changes between renders.
                foreach (var cart in Carts)
                {
                    builder.OpenRegion(48);
                    RenderCartItem(builder, cart);
                    builder.CloseRegion();
                }
            }
            builder.CloseElement();

            if (!IsLoading)
            {
                builder.OpenElement(49, "ul");
                builder.AddAttribute(50, "class", "list-unstyled fs-sm pb-2 border-bottom");
                builder.OpenElement(51, "li");
                builder.AddAttribute(52, "class", "d-flex justify-content-between align-items-center");
                builder.AddMarkupContent(53, "<span class=\"me-2\">Tổng giá:</span>");
                builder.OpenElement(54, "span");
                builder.AddAttribute(55, "class", "text-end");
                // The total is the sum of every line's SubTotal. An empty list would sum to 0, but
                // GetData redirects to /cart in that case.
                builder.AddContent(56, StringExtension.ConvertCurrenct(Carts.Sum(c => c.SubTotal)));
                builder.AddMarkupContent(57, " VNĐ");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            // These four closes end the py-2 div, the white card div, the aside and the row div
            // opened near the top.
            builder.CloseElement();

            // The small-screen buttons appear only after loading finishes, while the large-screen
            // copy inside the section is rendered from the start.
            if (!IsLoading)
            {
                builder.OpenElement(58, "div");
                builder.AddAttribute(59, "class", "row d-lg-none");
                builder.OpenElement(60, "div");
                builder.AddAttribute(61, "class", "col-lg-8");
                builder.OpenElement(62, "div");
                builder.AddAttribute(63, "class", "d-flex pt-4 mt-3");
                builder.OpenRegion(64);
                RenderNavigationButtons(builder, "Đi tới xác thực");
                builder.CloseRegion();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            // Closes the outer container div.
            builder.CloseElement();
        }

        /// <summary>
        /// Emits one table row: a radio in a form-check, then the description, the delivery time
        /// and a fixed free-cost cell. All radios share the name shipping-method, so the browser
        /// keeps only one checked. descriptionMarkup and duration are inserted as raw markup, so
        /// callers pass ready-made HTML.
        /// </summary>
        private static void RenderShipMethodRow(RenderTreeBuilder builder, string id, ShipMethods method, bool isChecked,
            string descriptionMarkup, string duration)
        {
            builder.OpenElement(0, "tr");
            builder.OpenElement(1, "td");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "form-check mb-4");
            builder.OpenElement(4, "input");
            builder.AddAttribute(5, "class", "form-check-input");
            builder.AddAttribute(6, "type", "radio");
            builder.AddAttribute(7, "id", id);
            if (isChecked)
            {
                // With no value given, this adds checked as a boolean attribute set to true.
                builder.AddAttribute(8, "checked");
            }
            builder.AddAttribute(9, "name", "shipping-method");
            // The radio's value is the display name of the enum member. This is the value that
            // GotoReview later reads back through the shop service.
            builder.AddAttribute(10, "value", EnumExtensions.GetDisplayName(method));
            builder.CloseElement();
            // The label is empty and is tied to the radio by the for attribute matching the id.
            builder.AddMarkupContent(11, $"\n                        <label class=\"form-check-label\" for=\"{id}\"></label>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(12, "\n                    ");
            builder.AddMarkupContent(13, $"<td class=\"align-middle\">{descriptionMarkup}</td>\n                    ");
            builder.AddMarkupContent(14, $"<td class=\"align-middle\" style=\"color: white !important;\">{duration}</td>\n                    ");
            builder.AddMarkupContent(15, "<td class=\"align-middle\" style=\"color: white !important;\">Miễn phí</td>");
            builder.CloseElement();
        }

        /// <summary>
        /// Renders one summary line: a thumbnail and a title, both linking to the item's deck
        /// builder page, then unit price x quantity = subtotal. Name and the numbers go through
        /// AddContent, so they are written as encoded text, not markup.
        /// </summary>
        private static void RenderCartItem(RenderTreeBuilder builder, Cart cart)
        {
            var link = $"/shop/deckbuilder/{cart.ItemId}";

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex align-items-center pb-2 border-bottom");
            builder.OpenElement(2, "a");
            builder.AddAttribute(3, "class", "d-block flex-shrink-0");
            builder.AddAttribute(4, "href", link);
            builder.OpenElement(5, "img");
            builder.AddAttribute(6, "style", "border-radius: 4px;");
            // The image source is the cart's image passed through ImageExtension.GetCDNLink.
            builder.AddAttribute(7, "src", ImageExtension.GetCDNLink(cart.Image));
            builder.AddAttribute(8, "width", "64");
            builder.AddAttribute(9, "alt", "Product");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(10, "\n                            ");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "ps-2");
            builder.OpenElement(13, "h6");
            builder.AddAttribute(14, "class", "widget-product-title");
            builder.OpenElement(15, "a");
            builder.AddAttribute(16, "href", link);
            builder.AddContent(17, cart.Name);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(18, "\n                                ");
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "widget-product-meta");
            builder.OpenElement(21, "span");
            builder.AddAttribute(22, "class", "text-accent me-2");
            builder.AddContent(23, StringExtension.ConvertCurrenct(cart.PriceDouble));
            builder.AddContent(24, " x ");
            builder.AddContent(25, cart.Quantity);
            builder.AddContent(26, " = ");
            builder.AddContent(27, StringExtension.ConvertCurrenct(cart.SubTotal));
            builder.AddMarkupContent(28, " VNĐ");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Called twice per render, once for each screen-size copy, so both copies share the same
        /// handlers and loading flag; only the label text differs. The back button is a plain
        /// button, and the next button is a LoadingButton that swaps its Content for LoadingContent
        /// while IsButtonLoading is true.
        /// </summary>
        private void RenderNavigationButtons(RenderTreeBuilder builder, string nextLabel)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "w-50 pe-3");
            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "type", "button");
            builder.AddAttribute(4, "class", "btn btn-secondary d-block w-100");
            // Creating the callback with this as receiver makes the component re-render after
            // GoBack runs.
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoBack));
            builder.AddMarkupContent(6, "<i class=\"ci-arrow-left mt-sm-0 me-1\"></i>");
            builder.AddMarkupContent(7, "<span class=\"d-none d-sm-inline\">Quay về thông tin</span>");
            builder.AddMarkupContent(8, "<span class=\"d-inline d-sm-none\">Quay về</span>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(9, "\n            ");

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "w-50 ps-2");
            builder.OpenComponent<LoadingButton>(12);
            builder.AddComponentParameter(13, "class", "btn btn-primary d-block w-100");
            builder.AddComponentParameter(14, "Type", ButtonTypes.Button);
            builder.AddComponentParameter(15, "IsLoading", IsButtonLoading);
            builder.AddComponentParameter(16, "OnClicked", EventCallback.Factory.Create(this, GotoReview));
            // The fragment captures nextLabel and writes into its own builder, so its sequence
            // numbers are separate from the outer ones.
            builder.AddComponentParameter(17, "Content", (RenderFragment)(content =>
            {
                content.AddMarkupContent(18, $"<span class=\"d-none d-sm-inline\">{nextLabel}</span>\n                        ");
                content.AddMarkupContent(19, "<span class=\"d-inline d-sm-none\">Tiếp theo</span>\n                        <i class=\"ci-arrow-right mt-sm-0 ms-1\"></i>");
            }));
            builder.AddComponentParameter(20, "LoadingContent", (RenderFragment)(loading =>
            {
                loading.AddMarkupContent(21, "<i class=\"fa fa-spinner fa-spin\"></i> Đợi tí xíu...\n                    ");
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        public void GoBack()
        {
            // forceLoad is false, so this is client-side navigation inside the app.
            NavigationManager.NavigateTo("/checkout", false);
        }

        /// <summary>
        /// Order matters here: show the loading button, read the selected method, unsubscribe from
        /// cart messages, store the method, then navigate. Unsubscribing before the awaited store
        /// means a cart message arriving during the rest of this flow no longer triggers ReloadCart
        /// on a page that is being left.
        /// </summary>
        public async Task GotoReview()
        {
            IsButtonLoading = true;
            // Re-renders before the first await so the button shows its loading content while the
            // service calls run.
            StateHasChanged();

            // Reads the checked shipping-method radio on this page through the shop service, and
            // writes it back as the current method for the review step.
            var shippingMethod = await _shopService.GetShipMethodValue();

            Dispose();

            await _shopService.SetCurrentShipMethod(shippingMethod);

            NavigationManager.NavigateTo("/checkout/review", false);
        }

        /// <summary>
        /// Subscribes once per component instance; both Dispose methods undo this subscription.
        /// </summary>
        protected override void OnInitialized()
        {
            // Listen for the event
            _shoppingCart.OnMessage += MessageHandler;
        }

        /// <summary>
        /// Removing a handler that is no longer attached is a no-op for C# events. GotoReview and
        /// the IDisposable implementation can therefore both call this without error.
        /// </summary>
        public void Dispose() => _shoppingCart.OnMessage -= MessageHandler;

        /// <summary>
        /// A null cart is ignored. Otherwise the whole cart is fetched again instead of applying
        /// the single cart passed in.
        /// </summary>
        private async Task MessageHandler(Cart? cart)
        {
            if (cart != null) await ReloadCart();
        }

        /// <summary>
        /// Replaces the list and re-renders without changing IsLoading, so the summary updates in
        /// place.
        /// </summary>
        private async Task ReloadCart()
        {
            Carts = await _shopService.GetCurrentCart();
            StateHasChanged();
        }

        /// <summary>
        /// Runs once, after the first render. It shows the spinner, resolves authentication, loads
        /// the user only if signed in, loads the cart, then either redirects when the cart is empty
        /// or re-renders the summary.
        /// </summary>
        public async Task GetData()
        {
            IsLoading = true;
            IsButtonLoading = false;
            StateHasChanged();

            // Check Authentication
            // The provider returns the signed-in flag and the email used to load the user. The
            // user is only loaded when signed in; otherwise User stays the empty default instance.
            var (isAuthenticated, email) = await AuthenticationStateProvider.GetAuthenticationStateAsync();

            // Stored for the component, but the cart below is loaded whether or not the visitor is
            // signed in.
            IsAuthenticated = isAuthenticated;

            if (IsAuthenticated)
            {
                User = await _userService.GetSingleUserByEmail(email);
            }

            Carts = await _shopService.GetCurrentCart();

            // Cleared before the emptiness check, so the final re-render shows the summary if no
            // redirect happens.
            IsLoading = false;

            // Matches both null and an empty list: null or Count 0 redirects to /cart, while Count
            // 3 stays on this page.
            if (Carts is not {Count: > 0})
            {
                NavigationManager.NavigateTo("/cart", false);
            }

            StateHasChanged();
        }

        private Task Persist()
        {
            // Registered as the persisting callback; it completes at once without writing any
            // state.
            return Task.CompletedTask;
        }

        /// <summary>
        /// The framework disposes components through the IDisposable interface, so this is the call
        /// made on removal. It unsubscribes the cart handler and ends the persisting registration.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose();
            persistingSubscription.Dispose();
        }

        protected override async Task OnParametersSetAsync()
        {
            // Disposing the earlier registration first means repeated parameter updates leave only
            // one Persist callback registered.
            persistingSubscription.Dispose();
            persistingSubscription = ApplicationState.RegisterOnPersisting(Persist);

            Title = "Chọn phương thức thanh toán và nhận hàng";
            Description =
                "Chọn hình thức thanh toán và nhận hàng phù hợp với bạn nhất để bạn có thể nhận được hàng sớm nhất và tiện lợi nhất có thể.";
            Keywords =
                "ygovietnam, yugioh vietnam, yugioh viet nam, yugi viet nam, ygo vietnam, ygo viet nam," +
                "game, yugi, đấu bài, duel,lá bài,yugioh,yugi-oh, bài ma thuật,skill,kĩ năng,deck,bộ bài,top deck, deck mẫu, bộ bài mẫu," +
                "dịch bài, thuật ngữ," +
                "bài đăng, review, checkout, shipping";
            // Re-renders so the title and meta components receive the text set above.
            StateHasChanged();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Loading only on the first render lets the page render its spinner immediately.
            // Because after-render hooks do not run during prerendering, the data is fetched only
            // once the component is interactive.
            if (firstRender) await GetData();
        }
    }
}
