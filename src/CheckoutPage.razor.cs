/*
 * Runs the second step of a shop checkout: it shows a delivery-information form next to an order
 * summary of the current cart. After the first render it loads the signed-in user, or the info
 * saved in an earlier step, into the form model, and loads the cart and the city, district and
 * ward lists. Choosing a city reloads the districts, and choosing a district reloads the wards,
 * and each choice clears the levels below it. A valid submit checks the optional new-account
 * password, saves the profile and note, can create an account, stores the user info and moves on
 * to the shipping step. Cart change events reload the summary until the component is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using InterfaceService.Services;
using Majorsoft.Blazor.Components.Loading;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using ShopService.Services;
using YGOVN2.Shared;
using InterfaceService.State;
using System.Text.RegularExpressions;

namespace CheckoutPage
{
    /// <summary>
    /// Page component for /checkout. The markup is built by hand in BuildRenderTree, so every
    /// change to the layout goes through the RenderTreeBuilder calls below.
    /// </summary>
    [Route("/checkout")]
    public class CheckoutPage : ComponentBase, IDisposable
    {
        /// <summary>
        /// Used only to register the Persist callback in OnParametersSetAsync.
        /// </summary>
        [Inject]
        private InterfaceService.Services.IPersistentComponentState ApplicationState { get; set; }

        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }
        /// <summary>
        /// Looks up users by email, saves profile edits and creates shop accounts during Process.
        /// </summary>
        [Inject]
        private IUserService _userService { get; set; }
        /// <summary>
        /// Its GetAuthenticationStateAsync result is taken apart in GetData into a signed-in flag
        /// and a username, and the username is then used as the email lookup key.
        /// </summary>
        [Inject]
        private IAuthenticationStateProvider AuthenticationStateProvider { get; set; }
        [Inject]
        private IDeckService _deckService { get; set; }

        /// <summary>
        /// Supplies the OnMessage event that triggers a cart reload; the handler is subscribed in
        /// OnInitialized and removed in Dispose.
        /// </summary>
        [Inject]
        private IShoppingCart _shoppingCart { get; set; }

        /// <summary>
        /// Keeps the checkout data between steps (current cart, current user info, current note)
        /// and supplies the city, district and ward lists.
        /// </summary>
        [Inject]
        private IShopService _shopService { get; set; }

        /// <summary>
        /// Title, Description and Keywords are set in OnParametersSetAsync and passed to the title
        /// and metadata components at the top of the page.
        /// </summary>
        public string Title;
        public string Description;
        public string Keywords;
        /// <summary>
        /// Cart lines shown in the summary; they are replaced as a whole by GetData and ReloadCart.
        /// </summary>
        public List<Cart> Carts = new List<Cart>();
        public AuthenticationState authentication;
        /// <summary>
        /// Set in GetData. When true, the email inputs are disabled, the create-account section is
        /// hidden, and Process saves the profile through EditCustomUser instead of taking the email
        /// from the form.
        /// </summary>
        public bool IsAuthenticated = false;
        /// <summary>
        /// The user record that Process fills from the form and hands to SetCurrentInfo; GetData
        /// replaces it with the loaded user or the stored info.
        /// </summary>
        public CustomUser User = new CustomUser();
        /// <summary>
        /// Starts true so the first render, made before GetData runs, shows loading placeholders
        /// instead of the form and the summary.
        /// </summary>
        public bool IsLoading = true;
        /// <summary>
        /// The three location lists form a chain: DistrictList depends on the selected city and
        /// WardList on the selected district. Each list is refilled by the select handlers.
        /// </summary>
        public List<City> CityList = new List<City>();
        public List<District> DistrictList = new List<District>();
        public List<Ward> WardList = new List<Ward>();
        /// <summary>
        /// The id of the EditForm. Both pairs of submit buttons pass it as "form" because they are
        /// rendered outside the form element.
        /// </summary>
        public string MyID = "InfoForm";
        /// <summary>
        /// The form model that DataAnnotationsValidator checks and that every input binds to;
        /// Process copies its fields into User.
        /// </summary>
        public ShopInfo ShopInfo = new ShopInfo();
        /// <summary>
        /// Set while Process saves data, so both LoadingButtons show their loading content.
        /// </summary>
        public bool IsButtonLoading = false;

        /// <summary>
        /// Builds the whole page: title and metadata, the account page header, a left section with
        /// the step bar and the form, and a right aside with the order summary. A second,
        /// small-screen row of buttons comes after them. The sequence numbers are fixed per source
        /// position, and the renderer diffs on them, so they must not be reused or reordered when
        /// the markup changes.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ShareComponent.Shared.YGOTitle>(0);
            builder.AddComponentParameter(1, "Title", Title);
            builder.CloseComponent();
            builder.OpenComponent<ShareComponent.Shared.MetaData>(3);
            builder.AddComponentParameter(4, "Title", Title);
            builder.AddComponentParameter(5, "Description", Description);
            builder.AddComponentParameter(6, "Keywords", Keywords);
            builder.CloseComponent();
            builder.OpenComponent<ShareAccountComponent.AccountPageTitle>(8);
            builder.AddComponentParameter(9, "IsShop", true);
            builder.AddComponentParameter(10, "PageName", "Thông tin");
            builder.CloseComponent();

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "container pb-5 mb-2 mb-md-4");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "row");
            builder.OpenElement(16, "section");
            builder.AddAttribute(17, "class", "col-lg-8");
            // Static step bar with step 2 marked as current. Step 1 links back to the cart, and
            // step 3 has no href, so it cannot be clicked.
            builder.AddMarkupContent(18, "<div class=\"steps steps-light pt-2 pb-3 mb-5\"><a class=\"step-item active\" href=\"/cart\"><div class=\"step-progress\"><span class=\"step-count\">1</span></div>\n                    <div class=\"step-label\"><i class=\"ci-cart\"></i>Giỏ hàng</div></a>\n                <a class=\"step-item active current\" href=\"/checkout\"><div class=\"step-progress\"><span class=\"step-count\">2</span></div>\n                    <div class=\"step-label\"><i class=\"ci-user-circle\"></i>Thông tin</div></a>\n                <a class=\"step-item\"><div class=\"step-progress\"><span class=\"step-count\">3</span></div>\n                    <div class=\"step-label\"><i class=\"ci-check-circle\"></i>Giao hàng</div></a></div>");
            // Until GetData finishes, only the loading component is shown in the form area.
            if (IsLoading)
            {
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "row");
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "col-md");
                builder.OpenComponent<ShareLoading.Loadding>(23);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(24, "<h2 class=\"h6 pt-1 pb-3 mb-3 border-bottom\">Thông tin giao hàng</h2>");
                // EditForm validates ShopInfo and calls Process only when validation passes. Its
                // "id" gives the external submit buttons something to target.
                builder.OpenComponent<EditForm>(25);
                builder.AddComponentParameter(26, "id", MyID);
                builder.AddComponentParameter(27, "class", "needs-validation");
                builder.AddComponentParameter(28, "Model", ShopInfo);
                builder.AddComponentParameter(29, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Process));
                // The EditContext passed in is not used; the child content is always the
                // BuildInfoForm fragment.
                builder.AddComponentParameter(30, "ChildContent", (RenderFragment<EditContext>)(context => BuildInfoForm));
                builder.CloseComponent();

                // Button row for large screens (hidden below lg); the row built after the aside is
                // the one for smaller screens.
                builder.OpenElement(224, "div");
                builder.AddAttribute(225, "class", "d-none d-lg-flex pt-4 mt-3");
                builder.OpenElement(226, "div");
                builder.AddAttribute(227, "class", "w-50 pe-3");
                builder.OpenElement(228, "button");
                builder.AddAttribute(229, "type", "button");
                builder.AddAttribute(230, "class", "btn btn-secondary d-block w-100");
                builder.AddAttribute(231, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoBack));
                builder.AddMarkupContent(232, "<i class=\"ci-arrow-left mt-sm-0 me-1\"></i>");
                builder.AddMarkupContent(233, "<span class=\"d-none d-sm-inline\">Quay về giỏ hàng</span>");
                builder.AddMarkupContent(234, "<span class=\"d-inline d-sm-none\">Quay về</span>");
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(236, "div");
                builder.AddAttribute(237, "class", "w-50 ps-2");
                // Submit button outside the EditForm. It is tied to the form through the MyID form
                // attribute, so clicking it triggers the form's validation and Process.
                builder.OpenComponent<LoadingButton>(238);
                builder.AddComponentParameter(239, "class", "btn btn-primary d-block w-100");
                builder.AddComponentParameter(240, "Type", ButtonTypes.Submit);
                // Passes IsButtonLoading, so the button switches to LoadingContent while Process
                // sets the flag and re-renders.
                builder.AddComponentParameter(241, "IsLoading", IsButtonLoading);
                builder.AddComponentParameter(242, "form", MyID);
                builder.AddComponentParameter(243, "Content", (RenderFragment)(content =>
                {
                    content.AddMarkupContent(244, "<span class=\"d-none d-sm-inline\">Đi tới giao hàng</span>\n                                ");
                    content.AddMarkupContent(245, "<span class=\"d-inline d-sm-none\">Tiếp theo</span>\n                                <i class=\"ci-arrow-right mt-sm-0 ms-1\"></i>");
                }));
                builder.AddComponentParameter(246, "LoadingContent", (RenderFragment)(content =>
                {
                    content.AddMarkupContent(247, "<i class=\"fa fa-spinner fa-spin\"></i> Đợi tí xíu...");
                }));
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            // Order summary column. It shows the loading component until GetData has filled Carts.
            builder.OpenElement(249, "aside");
            builder.AddAttribute(250, "class", "col-lg-4 pt-4 pt-lg-0 ps-xl-5");
            builder.OpenElement(251, "div");
            builder.AddAttribute(252, "class", "bg-white rounded-3 shadow-lg p-4 ms-lg-auto");
            builder.OpenElement(253, "div");
            builder.AddAttribute(254, "class", "py-2 px-xl-2");
            builder.OpenElement(255, "div");
            builder.AddAttribute(256, "class", "widget mb-3");
            builder.AddMarkupContent(257, "<h2 class=\"widget-title text-center\">Tổng kết đơn hàng</h2>");
            if (IsLoading)
            {
                builder.OpenElement(258, "div");
                builder.AddAttribute(259, "class", "row");
                builder.OpenElement(260, "div");
                builder.AddAttribute(261, "class", "col-md");
                builder.OpenComponent<ShareLoading.Loadding>(262);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // One row per cart line. The image and the name both link to the deck builder page
                // for the line's ItemId.
                foreach (var cart in Carts)
                {
                    builder.OpenElement(263, "div");
                    builder.AddAttribute(264, "class", "d-flex align-items-center pb-2 border-bottom");
                    builder.OpenElement(265, "a");
                    builder.AddAttribute(266, "class", "d-block flex-shrink-0");
                    builder.AddAttribute(267, "href", "/shop/deckbuilder/" + cart.ItemId.ToString());
                    builder.OpenElement(268, "img");
                    builder.AddAttribute(269, "style", "border-radius: 4px;");
                    builder.AddAttribute(270, "src", ImageExtension.GetCDNLink(cart.Image));
                    builder.AddAttribute(271, "width", "64");
                    builder.AddAttribute(272, "alt", "Product");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(274, "div");
                    builder.AddAttribute(275, "class", "ps-2");
                    builder.OpenElement(276, "h6");
                    builder.AddAttribute(277, "class", "widget-product-title");
                    builder.OpenElement(278, "a");
                    builder.AddAttribute(279, "href", "/shop/deckbuilder/" + cart.ItemId.ToString());
                    builder.AddContent(280, cart.Name);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(282, "div");
                    builder.AddAttribute(283, "class", "widget-product-meta");
                    builder.OpenElement(284, "span");
                    builder.AddAttribute(285, "class", "text-accent me-2");
                    // Shows the unit price, the quantity and the line's SubTotal, each formatted
                    // by StringExtension.ConvertCurrenct. SubTotal is read from the cart line and
                    // is not computed here.
                    builder.AddContent(286, StringExtension.ConvertCurrenct(cart.PriceDouble));
                    builder.AddContent(287, " x ");
                    builder.AddContent(288, cart.Quantity);
                    builder.AddContent(289, " = ");
                    builder.AddContent(290, StringExtension.ConvertCurrenct(cart.SubTotal));
                    builder.AddMarkupContent(291, " VNĐ");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            if (!IsLoading)
            {
                builder.OpenElement(292, "ul");
                builder.AddAttribute(293, "class", "list-unstyled fs-sm pb-2 border-bottom");
                builder.OpenElement(294, "li");
                builder.AddAttribute(295, "class", "d-flex justify-content-between align-items-center");
                builder.AddMarkupContent(296, "<span class=\"me-2\">Tổng giá:</span>");
                builder.OpenElement(297, "span");
                builder.AddAttribute(298, "class", "text-end");
                // The total is the sum of the SubTotal values, for example 100000 and 250000 give
                // 350000. An empty list sums to 0.
                builder.AddContent(299, StringExtension.ConvertCurrenct(Carts.Sum(c => c.SubTotal)));
                builder.AddMarkupContent(300, " VNĐ");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Repeats the back and submit buttons for screens below lg, placed after the summary
            // column; it has the same form binding as the large-screen pair.
            if (!IsLoading)
            {
                builder.OpenElement(301, "div");
                builder.AddAttribute(302, "class", "row d-lg-none");
                builder.OpenElement(303, "div");
                builder.AddAttribute(304, "class", "col-lg-8");
                builder.OpenElement(305, "div");
                builder.AddAttribute(306, "class", "d-flex pt-4 mt-3");
                builder.OpenElement(307, "div");
                builder.AddAttribute(308, "class", "w-50 pe-3");
                builder.OpenElement(309, "button");
                builder.AddAttribute(310, "type", "button");
                builder.AddAttribute(311, "class", "btn btn-secondary d-block w-100");
                builder.AddAttribute(312, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoBack));
                builder.AddMarkupContent(313, "<i class=\"ci-arrow-left mt-sm-0 me-1\"></i>");
                builder.AddMarkupContent(314, "<span class=\"d-none d-sm-inline\">Quay về giỏ hàng</span>");
                builder.AddMarkupContent(315, "<span class=\"d-inline d-sm-none\">Quay về</span>");
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(317, "div");
                builder.AddAttribute(318, "class", "w-50 ps-2");
                builder.OpenComponent<LoadingButton>(319);
                builder.AddComponentParameter(320, "class", "btn btn-primary d-block w-100");
                builder.AddComponentParameter(321, "Type", ButtonTypes.Submit);
                builder.AddComponentParameter(322, "IsLoading", IsButtonLoading);
                builder.AddComponentParameter(323, "form", MyID);
                builder.AddComponentParameter(324, "Content", (RenderFragment)(content =>
                {
                    content.AddMarkupContent(325, "<span class=\"d-none d-sm-inline\">Đi tới giao hàng</span>\n                                ");
                    content.AddMarkupContent(326, "<span class=\"d-inline d-sm-none\">Tiếp theo</span>\n                                <i class=\"ci-arrow-right mt-sm-0 ms-1\"></i>");
                }));
                builder.AddComponentParameter(327, "LoadingContent", (RenderFragment)(content =>
                {
                    content.AddMarkupContent(328, "<i class=\"fa fa-spinner fa-spin\"></i> Đợi tí xíu...");
                }));
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Builds the fields inside the EditForm: name, email and confirm email, address and phone,
        /// the three location dropdowns, the notes, and, for visitors who are not signed in, the
        /// create-account checkbox and password fields.
        /// </summary>
        private void BuildInfoForm(RenderTreeBuilder builder)
        {
            // DataAnnotationsValidator applies ShopInfo's validation attributes. ValidationSummary
            // lists the messages at the top of the form.
            builder.OpenComponent<DataAnnotationsValidator>(31);
            builder.CloseComponent();
            builder.OpenComponent<ValidationSummary>(33);
            builder.CloseComponent();

            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "row");
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "col-sm-6");
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "mb-3");
            builder.AddMarkupContent(41, "<label class=\"form-label\" for=\"checkout-fn\">Họ</label>");
            builder.OpenComponent<InputText>(42);
            builder.AddComponentParameter(43, "class", "form-control");
            builder.AddComponentParameter(44, "type", "text");
            builder.AddComponentParameter(45, "id", "checkout-fn");
            builder.AddComponentParameter(46, "Value", ShopInfo.LastName);
            builder.AddComponentParameter(47, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => ShopInfo.LastName = value));
            // Each InputText gets Value, ValueChanged and ValueExpression together. InputBase
            // needs the expression to identify the field for validation, so dropping it breaks the
            // component.
            builder.AddComponentParameter(48, "ValueExpression", (Expression<Func<string>>)(() => ShopInfo.LastName));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "col-sm-6");
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "mb-3");
            builder.AddMarkupContent(54, "<label class=\"form-label\" for=\"checkout-ln\">Tên</label>");
            builder.OpenComponent<InputText>(55);
            builder.AddComponentParameter(56, "class", "form-control");
            builder.AddComponentParameter(57, "type", "text");
            builder.AddComponentParameter(58, "id", "checkout-ln");
            builder.AddComponentParameter(59, "Value", ShopInfo.FirstName);
            builder.AddComponentParameter(60, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => ShopInfo.FirstName = value));
            builder.AddComponentParameter(61, "ValueExpression", (Expression<Func<string>>)(() => ShopInfo.FirstName));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "row");
            builder.OpenElement(65, "div");
            builder.AddAttribute(66, "class", "col-sm-6");
            builder.OpenElement(67, "div");
            builder.AddAttribute(68, "class", "mb-3");
            builder.AddMarkupContent(69, "<label class=\"form-label\" for=\"checkout-email\">E-mail</label>");
            builder.OpenComponent<InputText>(70);
            builder.AddComponentParameter(71, "class", "form-control");
            builder.AddComponentParameter(72, "type", "email");
            // A signed-in user cannot edit the email, because Process keeps the account's email in
            // that case.
            builder.AddComponentParameter(73, "disabled", IsAuthenticated);
            builder.AddComponentParameter(74, "id", "checkout-email");
            builder.AddComponentParameter(75, "Value", ShopInfo.Email);
            builder.AddComponentParameter(76, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => ShopInfo.Email = value));
            builder.AddComponentParameter(77, "ValueExpression", (Expression<Func<string>>)(() => ShopInfo.Email));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(79, "div");
            builder.AddAttribute(80, "class", "col-sm-6");
            builder.OpenElement(81, "div");
            builder.AddAttribute(82, "class", "mb-3");
            builder.AddMarkupContent(83, "<label class=\"form-label\" for=\"checkout-phone\">Xác nhận E-mail</label>");
            // Confirm-email input; no comparison with Email is made in this component.
            builder.OpenComponent<InputText>(84);
            builder.AddComponentParameter(85, "class", "form-control");
            builder.AddComponentParameter(86, "type", "email");
            builder.AddComponentParameter(87, "disabled", IsAuthenticated);
            builder.AddComponentParameter(88, "Value", ShopInfo.ConfirmEmail);
            builder.AddComponentParameter(89, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => ShopInfo.ConfirmEmail = value));
            builder.AddComponentParameter(90, "ValueExpression", (Expression<Func<string>>)(() => ShopInfo.ConfirmEmail));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(92, "div");
            builder.AddAttribute(93, "class", "row");
            builder.OpenElement(94, "div");
            builder.AddAttribute(95, "class", "col-sm-6");
            builder.OpenElement(96, "div");
            builder.AddAttribute(97, "class", "mb-3");
            builder.AddMarkupContent(98, "<label class=\"form-label\" for=\"checkout-address-1\">Địa chỉ nhà</label>");
            builder.OpenComponent<InputText>(99);
            builder.AddComponentParameter(100, "class", "form-control");
            builder.AddComponentParameter(101, "type", "text");
            builder.AddComponentParameter(102, "id", "checkout-address-1");
            builder.AddComponentParameter(103, "Value", ShopInfo.Address);
            builder.AddComponentParameter(104, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => ShopInfo.Address = value));
            builder.AddComponentParameter(105, "ValueExpression", (Expression<Func<string>>)(() => ShopInfo.Address));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(107, "div");
            builder.AddAttribute(108, "class", "col-sm-6");
            builder.OpenElement(109, "div");
            builder.AddAttribute(110, "class", "mb-3");
            builder.AddMarkupContent(111, "<label class=\"form-label\" for=\"checkout-country\">Số điện thoại</label>");
            builder.OpenComponent<InputText>(112);
            builder.AddComponentParameter(113, "class", "form-control");
            builder.AddComponentParameter(114, "type", "text");
            builder.AddComponentParameter(115, "Value", ShopInfo.PhoneNumber);
            builder.AddComponentParameter(116, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => ShopInfo.PhoneNumber = value));
            builder.AddComponentParameter(117, "ValueExpression", (Expression<Func<string>>)(() => ShopInfo.PhoneNumber));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(119, "div");
            builder.AddAttribute(120, "class", "row");
            builder.OpenElement(121, "div");
            builder.AddAttribute(122, "class", "col-sm-4");
            builder.OpenElement(123, "div");
            builder.AddAttribute(124, "class", "mb-3");
            builder.AddMarkupContent(125, "<label class=\"form-label\" for=\"checkout-country\">Tỉnh/Thành phố</label>");
            // City dropdown. ValueProperty and TextProperty are both "Name", so ShopInfo.City
            // holds the city's name string, and that name is what is sent to GetDistrictList.
            builder.OpenComponent<Radzen.Blazor.RadzenDropDown<string>>(126);
            builder.AddComponentParameter(127, "AllowFiltering", true);
            builder.AddComponentParameter(128, "FilterCaseSensitivity", Radzen.FilterCaseSensitivity.CaseInsensitive);
            builder.AddComponentParameter(129, "AllowClear", true);
            builder.AddComponentParameter(130, "Data", CityList);
            builder.AddComponentParameter(131, "ValueProperty", "Name");
            builder.AddComponentParameter(132, "TextProperty", "Name");
            builder.AddComponentParameter(133, "Style", "width:100%");
            // Change runs OnSelectCity, which reads ShopInfo.City. It therefore relies on
            // ValueChanged having already stored the new name.
            builder.AddComponentParameter(134, "Change", EventCallback.Factory.Create<object>(this, OnSelectCity));
            builder.AddComponentParameter(135, "Value", ShopInfo.City);
            builder.AddComponentParameter(136, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => ShopInfo.City = value));
            builder.AddComponentParameter(137, "ValueExpression", (Expression<Func<string>>)(() => ShopInfo.City));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(139, "div");
            builder.AddAttribute(140, "class", "col-sm-4");
            builder.OpenElement(141, "div");
            builder.AddAttribute(142, "class", "mb-3");
            builder.AddMarkupContent(143, "<label class=\"form-label\" for=\"checkout-city\">Quận/Huyện</label>");
            // District dropdown, filled from DistrictList. Its Change reloads the wards for the
            // current city and district names.
            builder.OpenComponent<Radzen.Blazor.RadzenDropDown<string>>(144);
            builder.AddComponentParameter(145, "AllowFiltering", true);
            builder.AddComponentParameter(146, "FilterCaseSensitivity", Radzen.FilterCaseSensitivity.CaseInsensitive);
            builder.AddComponentParameter(147, "AllowClear", true);
            builder.AddComponentParameter(148, "Data", DistrictList);
            builder.AddComponentParameter(149, "ValueProperty", "Name");
            builder.AddComponentParameter(150, "TextProperty", "Name");
            builder.AddComponentParameter(151, "Style", "width:100%");
            builder.AddComponentParameter(152, "Change", EventCallback.Factory.Create<object>(this, OnSelectDistrict));
            builder.AddComponentParameter(153, "Value", ShopInfo.District);
            builder.AddComponentParameter(154, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => ShopInfo.District = value));
            builder.AddComponentParameter(155, "ValueExpression", (Expression<Func<string>>)(() => ShopInfo.District));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(157, "div");
            builder.AddAttribute(158, "class", "col-sm-4");
            builder.OpenElement(159, "div");
            builder.AddAttribute(160, "class", "mb-3");
            builder.AddMarkupContent(161, "<label class=\"form-label\" for=\"checkout-city\">Phường/Xã</label>");
            // Ward dropdown, filled from WardList. Its Change handler OnSelectWard has an empty
            // body.
            builder.OpenComponent<Radzen.Blazor.RadzenDropDown<string>>(162);
            builder.AddComponentParameter(163, "AllowFiltering", true);
            builder.AddComponentParameter(164, "FilterCaseSensitivity", Radzen.FilterCaseSensitivity.CaseInsensitive);
            builder.AddComponentParameter(165, "AllowClear", true);
            builder.AddComponentParameter(166, "Data", WardList);
            builder.AddComponentParameter(167, "ValueProperty", "Name");
            builder.AddComponentParameter(168, "TextProperty", "Name");
            builder.AddComponentParameter(169, "Style", "width:100%");
            builder.AddComponentParameter(170, "Change", EventCallback.Factory.Create<object>(this, OnSelectWard));
            builder.AddComponentParameter(171, "Value", ShopInfo.Ward);
            builder.AddComponentParameter(172, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => ShopInfo.Ward = value));
            builder.AddComponentParameter(173, "ValueExpression", (Expression<Func<string>>)(() => ShopInfo.Ward));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(175, "div");
            builder.AddAttribute(176, "class", "row");
            builder.OpenElement(177, "div");
            builder.AddAttribute(178, "class", "col-md");
            builder.AddMarkupContent(179, "<label class=\"form-label\" for=\"checkout-zip\">Ghi chú (tuỳ chọn)</label>");
            // Notes use a plain textarea with a change-event binder instead of InputText, so they
            // are not part of the field validation. Process stores them through SetCurrentNote.
            builder.OpenElement(180, "textarea");
            builder.AddAttribute(181, "class", "form-control");
            builder.AddAttribute(182, "rows", "2");
            builder.AddAttribute(183, "type", "text");
            builder.AddAttribute(184, "id", "checkout-zip");
            builder.AddAttribute(185, "value", BindConverter.FormatValue(ShopInfo.Notes));
            // CreateBinder converts the posted string and writes it to ShopInfo.Notes when the
            // textarea fires onchange.
            builder.AddAttribute(186, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => ShopInfo.Notes = value, ShopInfo.Notes));
            // Tells the renderer that the onchange event updates the "value" attribute, so the DOM
            // value is kept in sync on the next render.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // The create-account option is shown only to visitors who are not signed in. Process
            // checks the password only when the checkbox is ticked.
            if (!IsAuthenticated)
            {
                builder.AddMarkupContent(187, "<h6 class=\"mb-3 py-3 border-bottom\"></h6>");
                builder.OpenElement(188, "div");
                builder.AddAttribute(189, "class", "form-check");
                builder.OpenElement(190, "input");
                builder.AddAttribute(191, "class", "form-check-input");
                builder.AddAttribute(192, "type", "checkbox");
                builder.AddAttribute(193, "id", "same-address");
                builder.AddAttribute(194, "checked", BindConverter.FormatValue(ShopInfo.IsCreateNewAccount));
                // The bool binder writes the checkbox state to IsCreateNewAccount; "checked" is
                // then marked as the updated attribute.
                builder.AddAttribute(195, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => ShopInfo.IsCreateNewAccount = value, ShopInfo.IsCreateNewAccount));
                builder.SetUpdatesAttributeName("checked");
                builder.CloseElement();
                builder.AddMarkupContent(197, "<label class=\"form-check-label\" for=\"same-address\">Tạo tài khoản?</label>");
                builder.CloseElement();

                builder.OpenElement(199, "div");
                builder.AddAttribute(200, "class", "row");
                builder.OpenElement(201, "div");
                builder.AddAttribute(202, "class", "col-sm-6");
                builder.OpenElement(203, "div");
                builder.AddAttribute(204, "class", "mb-3");
                builder.AddMarkupContent(205, "<label class=\"form-label\" for=\"checkout-address-1\">Mật khẩu</label>");
                // The password fields are plain inputs bound on change; the password is validated
                // in Process, not by the form validator.
                builder.OpenElement(206, "input");
                builder.AddAttribute(207, "class", "form-control");
                builder.AddAttribute(208, "type", "password");
                builder.AddAttribute(209, "id", "checkout-address-1");
                builder.AddAttribute(210, "value", BindConverter.FormatValue(ShopInfo.Password));
                builder.AddAttribute(211, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => ShopInfo.Password = value, ShopInfo.Password));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(213, "div");
                builder.AddAttribute(214, "class", "col-sm-6");
                builder.OpenElement(215, "div");
                builder.AddAttribute(216, "class", "mb-3");
                builder.AddMarkupContent(217, "<label class=\"form-label\" for=\"checkout-country\">Xác nhận mật khẩu</label>");
                builder.OpenElement(218, "input");
                builder.AddAttribute(219, "class", "form-control");
                builder.AddAttribute(220, "type", "password");
                builder.AddAttribute(221, "value", BindConverter.FormatValue(ShopInfo.ConfirmPassword));
                builder.AddAttribute(222, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => ShopInfo.ConfirmPassword = value, ShopInfo.ConfirmPassword));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Goes back to the cart as in-app navigation (forceLoad false) and adds a history entry
        /// (replace false).
        /// </summary>
        public void GoBack()
        {
            NavigationManager.NavigateTo("/cart", false, false);
        }
        /// <summary>
        /// Submit handler, reached only after data-annotation validation passes. When an account is
        /// requested, the password format, the confirmation match and email uniqueness are checked
        /// first; each failure calls a named JavaScript function and returns before any data is
        /// saved or the loading state is set. It then copies the form into User, saves the profile
        /// or the email, saves the note, can create the account, stores the info and goes to the
        /// shipping step.
        /// </summary>
        public async Task Process()
        {
            if (ShopInfo.IsCreateNewAccount)
            {
                // The three patterns require, in order, at least one digit, at least one capital
                // A–Z, and at least 8 characters in a row without a line break. IsMatch finds each
                // one anywhere in the password.
                var Number = new Regex(@"[0-9]+");
                var CapitalLetter = new Regex(@"[A-Z]+");
                var Length = new Regex(@".{8,}");
                var password = ShopInfo.Password ?? string.Empty;
                // Example: "abcdefg1" fails (no capital) and "Abcdefg1" passes. A null password
                // becomes "" and fails the length check.
                if (!(Number.IsMatch(password) && CapitalLetter.IsMatch(password) && Length.IsMatch(password)))
                {
                    await JSRuntime.InvokeVoidAsync("IncorrectPasswordFormatVN");
                    return;
                }

                // Ordinal string comparison, so any difference in case or spacing fails the
                // confirmation.
                if (ShopInfo.Password != ShopInfo.ConfirmPassword)
                {
                    await JSRuntime.InvokeVoidAsync("IncorrectConfirmPasswordVN");
                    return;
                }
                // An existing user with a non-empty Id under this email blocks account creation.
                var Checkuser = await this._userService.GetSingleUserByEmail(ShopInfo.Email);
                if (Checkuser != null && !String.IsNullOrEmpty(Checkuser.Id))
                {
                    await JSRuntime.InvokeVoidAsync("DuplicateUser");
                    return;
                }
            }
            // The button enters its loading state and the component re-renders before the awaited
            // service calls start.
            IsButtonLoading = true;
            StateHasChanged();
            User.City = ShopInfo.City;
            User.District = ShopInfo.District;
            User.Ward = ShopInfo.Ward;
            User.Address = ShopInfo.Address;
            User.PhoneNumber = ShopInfo.PhoneNumber;
            User.FirstName = ShopInfo.FirstName;
            User.LastName = ShopInfo.LastName;
            // A signed-in user's profile is saved right away and their loaded email stays as it
            // is. Otherwise the form email is put on User so it can be stored with the info and
            // used for a new account.
            if (IsAuthenticated)
            {
                await this._userService.EditCustomUser(User);
            }
            else
            {
                User.Email = ShopInfo.Email;
            }
            // The note is stored separately from the user info, and GetData reads it back with
            // GetCurrentNote.
            await _shopService.SetCurrentNote(ShopInfo.Notes);
            if (ShopInfo.IsCreateNewAccount)
            {
                User.Password = ShopInfo.Password;
                User.ConfirmPassword = ShopInfo.ConfirmPassword;
                // New shop accounts start with MaxDeck 40 and are marked as email-confirmed.
                User.MaxDeck = 40;
                User.UserName = User.Email;
                User.NewEmail = User.Email;
                User.NormalizedEmail = User.Email.ToUpper();
                User.NormalizedUserName = User.Email.ToUpper();
                User.NewPassword = ShopInfo.Password;
                User.NickName = User.FullName;
                User.EmailConfirmed = true;
                // The id returned by AddShopCustomUser is kept on User, so the stored info refers
                // to the new account.
                var newid = await this._userService.AddShopCustomUser(User);
                User.Id = newid;
            }
            // Stores the filled User for the next checkout step; GetData reads it back with
            // GetCurrentInfo for visitors who are not signed in.
            await _shopService.SetCurrentInfo(User);
            IsButtonLoading = false;
            // Removes the cart event handler before leaving the page, so cart messages no longer
            // trigger reloads on this component.
            Dispose();
            StateHasChanged();
            NavigationManager.NavigateTo("/checkout/shipping", false, false);
        }
        /// <summary>
        /// Clears the district and ward selections and lists, then loads the districts for the
        /// selected city name. Callers that want to restore a district have to set it after this
        /// returns, because it nulls ShopInfo.District.
        /// </summary>
        public async Task OnSelectCity()
        {
            DistrictList = new List<District>();
            ShopInfo.District = null;
            ShopInfo.Ward = null;
            WardList = new List<Ward>();
            DistrictList = await _shopService.GetDistrictList(ShopInfo.City);
        }
        /// <summary>
        /// Clears the ward selection and list, then loads the wards for the selected city and
        /// district names; ShopInfo.Ward must be set after it returns.
        /// </summary>
        public async Task OnSelectDistrict()
        {
            WardList = new List<Ward>();
            ShopInfo.Ward = null;
            WardList = await _shopService.GetWardList(ShopInfo.City, ShopInfo.District);
        }
        public void OnSelectWard()
        {
        }
        /// <summary>
        /// Subscribes to cart messages; Dispose removes the same handler.
        /// </summary>
        protected override void OnInitialized()
        {
            _shoppingCart.OnMessage += MessageHandler;
        }
        /// <summary>
        /// Unsubscribes the cart handler; Process calls it directly before navigating away.
        /// </summary>
        public void Dispose()
        {
            _shoppingCart.OnMessage -= MessageHandler;
        }
        /// <summary>
        /// A null cart in the message is ignored; any other message reloads the whole cart from the
        /// shop service.
        /// </summary>
        private async Task MessageHandler(Cart cart)
        {
            if (cart != null)
            {
                await ReloadCart();
            }
        }
        /// <summary>
        /// Replaces Carts with the current cart and re-renders, so the summary and the total
        /// reflect the change.
        /// </summary>
        private async Task ReloadCart()
        {
            this.Carts = await _shopService.GetCurrentCart();
            StateHasChanged();
        }
        /// <summary>
        /// Loads everything the page shows, then clears IsLoading. The user comes from the account
        /// when signed in, or from the info stored by an earlier Process, or is a new empty
        /// CustomUser when nothing is stored. If the cart is null or empty it navigates back to the
        /// cart page.
        /// </summary>
        public async Task GetData()
        {
            IsLoading = true;
            StateHasChanged();

            // The deconstructed username is later passed to GetSingleUserByEmail, so it is used as
            // the account email.
            var (isAuth, username) = await AuthenticationStateProvider.GetAuthenticationStateAsync();
            this.IsAuthenticated = isAuth;
            if (IsAuthenticated)
            {
                User = await _userService.GetSingleUserByEmail(username);
            }
            else
            {
                User = await _shopService.GetCurrentInfo();
                if (User == null)
                {
                    User = new CustomUser();
                }
            }
            User.NewEmail = "123@asd.com";
            User.NewPassword = "Abc123!";
            User.Password = "Abc123!";
            User.ConfirmPassword = "Abc123!";
            // Copies the user fields into the form model so the inputs start filled in.
            ShopInfo.Address = this.User.Address;
            ShopInfo.FirstName = this.User.FirstName;
            ShopInfo.LastName = this.User.LastName;
            ShopInfo.City = User.City;
            // The city must be set before OnSelectCity loads its districts. The district is
            // assigned only after that call returns, because OnSelectCity clears it. The same
            // order applies to the district, OnSelectDistrict and the ward below.
            if (!String.IsNullOrEmpty(ShopInfo.City))
            {
                await OnSelectCity();
            }
            ShopInfo.District = User.District;
            if (!String.IsNullOrEmpty(ShopInfo.District))
            {
                await OnSelectDistrict();
            }
            ShopInfo.Ward = User.Ward;
            ShopInfo.Email = User.Email;
            // The confirm field starts equal to the email, so a loaded user does not need to
            // retype it.
            ShopInfo.ConfirmEmail = User.Email;
            ShopInfo.PhoneNumber = User.PhoneNumber;
            // Restores the note saved by an earlier submit.
            ShopInfo.Notes = await _shopService.GetCurrentNote();
            this.Carts = await _shopService.GetCurrentCart();
            // The city list is loaded last, after the district and ward lists for any saved
            // selection.
            CityList = await _shopService.GetCity();
            IsLoading = false;
            // IsLoading is already false at this point, so when the cart is empty the navigation
            // is started and a render is still requested.
            if (this.Carts == null || this.Carts.Count == 0)
            {
                NavigationManager.NavigateTo("/cart", false, false);
            }
            StateHasChanged();
        }
        /// <summary>
        /// Persisting callback registered with ApplicationState; it writes nothing and completes
        /// immediately.
        /// </summary>
        private Task Persist()
        {
            return Task.CompletedTask;
        }
        /// <summary>
        /// Holds the latest registration returned by RegisterOnPersisting, so that it can be
        /// disposed.
        /// </summary>
        private PersistingComponentStateSubscription persistingSubscription;
        /// <summary>
        /// Disposal through IDisposable lands here, because an explicit interface implementation
        /// takes precedence over the public Dispose. It removes the cart handler and releases the
        /// persisting subscription.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose();
            persistingSubscription.Dispose();
        }

        /// <summary>
        /// Each parameter set disposes the stored subscription before storing a new one, then sets
        /// the page title, description and keywords used by the metadata components.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            persistingSubscription.Dispose();
            persistingSubscription = ApplicationState.RegisterOnPersisting(Persist);
            Title = "Cung cấp thông tin";
            Description = "Cung cấp thông tin cần thiết để mua hàng ở YGO Việt Nam.";
            Keywords = "dradanex, yugioh vietnam, yugioh viet nam, yugi viet nam, ygo vietnam, ygo viet nam,game, yugi, đấu bài, duel,lá bài,yugioh,yugi-oh, bài ma thuật,skill,kĩ năng,deck,bộ bài,top deck, deck mẫu, bộ bài mẫu,dịch bài, thuật ngữ,bài đăng, review, checkout, information";
            StateHasChanged();
        }
        /// <summary>
        /// Data loading waits until after the first render, so the initial output shows the loading
        /// placeholders while GetData runs; later renders do not reload.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await GetData();
            }
        }
    }
}
