/*
 * Code-behind for an order review step in checkout. After the first render, GetData loads the user
 * (by email when signed in, otherwise from the shop service), copies their contact fields into
 * ShopInfo, and fetches notes, shipping method and cart lines. If any required value is missing it
 * sends the user back to the cart. A shopping-cart message subscription, taken in OnInitialized
 * and dropped in Dispose, refreshes the cart while the page is open. ProcessOrder submits Carts
 * and navigates to the success page with the returned id.
 */
using Microsoft.AspNetCore.Components;
using System.Collections.Generic;
using YGOVN2.Shared;
using InterfaceService.Services;
using System.Security.Cryptography;
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Web;

namespace CheckoutPage
{
    public partial class CheckoutReview: IDisposable
    {
        [Inject]
        private IPersistentComponentState ApplicationState { get; set; }
        [Inject]
        private NavigationManager NavigationManager { get; set; }
        public string Title, Description, Keywords;
        [Inject]
        private IUserService _userService { get; set; }
        [Inject]
        private InterfaceService.Services.IAuthenticationStateProvider AuthenticationStateProvider { get; set; }
        public List<Cart> Carts = new List<Cart>();
        [Inject]
        private IDeckService _deckService { get; set; }
        [Inject]
        private InterfaceService.State.IShoppingCart _shoppingCart { get; set; }
        [Inject]
        private ShopService.Services.IShopService _shopService { get; set; }
        public Microsoft.AspNetCore.Components.Authorization.AuthenticationState authentication;
        public bool IsAuthenticated;
        public CustomUser User = new CustomUser();
        public bool IsLoading = true;
        public ShopInfo ShopInfo = new ShopInfo();
        public string ShippingMethod;
        public bool IsProcessing = false;

        public void GoBack()
        {
            NavigationManager.NavigateTo("/checkout/shipping", false, false);
        }

        /// <summary>
        /// Setting IsProcessing and re-rendering before the await lets the page reflect the pending
        /// order. The cart subscription is dropped before navigating so no late cart message
        /// reloads this page.
        /// </summary>
        public async Task ProcessOrder()
        {
            IsProcessing = true;
            StateHasChanged();
            var orderId = await _shopService.ProcessOrder(Carts);
            Dispose();
            NavigationManager.NavigateTo("/shop/success/"+orderId, false, false);
        }
        protected override void OnInitialized()
        {
            // Must be paired with the unsubscribe in Dispose; otherwise the shared cart service
            // keeps a handler pointing at this component.
            _shoppingCart.OnMessage += MessageHandler;
        }
        public void Dispose()
        {
            _shoppingCart.OnMessage -= MessageHandler;
        }
        /// <summary>
        /// The cart argument only acts as a signal. A null cart is ignored, and any other cart
        /// triggers a full reload from the shop service instead of using the passed value.
        /// </summary>
        private async Task MessageHandler(Cart cart)
        {

            if(cart != null)
            {
                await ReloadCart();
            }
        }

        private async Task ReloadCart()
        {
            Carts = await _shopService.GetCurrentCart();
            StateHasChanged();
        }
        private Microsoft.AspNetCore.Components.PersistingComponentStateSubscription persistingSubscription;

        private Task Persist()
        {
            
            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs when the framework disposes the component. It releases the persisting registration
        /// and then reuses the public Dispose, which is harmless if ProcessOrder already
        /// unsubscribed, because removing an absent handler has no effect.
        /// </summary>
        void IDisposable.Dispose()
        {
            persistingSubscription.Dispose();
            Dispose();
        }
        protected override async Task OnParametersSetAsync()
        {
            // Releases any registration from an earlier parameter set before registering again, so
            // each parameter change leaves only one Persist callback.
            persistingSubscription.Dispose();
            persistingSubscription = ApplicationState.RegisterOnPersisting(Persist);
            Title = "Xác thực đơn hàng";
            Description = "Xác thực thông tin đơn hàng của bạn lần cuối trước khi đặt.";
            Keywords = "ygovietnam, yugioh vietnam, yugioh viet nam, yugi viet nam, ygo vietnam, ygo viet nam,game, yugi, đấu bài, duel,lá bài,yugioh,yugi-oh, bài ma thuật,skill,kĩ năng,deck,bộ bài,top deck, deck mẫu, bộ bài mẫu,dịch bài, thuật ngữ,bài đăng, review, checkout";
            
            StateHasChanged();
        }

        public async Task GetData()
        {
            IsLoading = true;
            StateHasChanged();
            // The provider returns a tuple, and the email is only used when the user is
            // authenticated.
            var (isAuthenticated, email) = await AuthenticationStateProvider.GetAuthenticationStateAsync();
            IsAuthenticated = isAuthenticated;
            
            if (IsAuthenticated)
            {
                User = await _userService.GetSingleUserByEmail(email);
            }
            else
            {
                User = await _shopService.GetCurrentInfo();
            }
            User.NewEmail = "123@asd.example";
            User.NewPassword = "Abc123!";
            User.Password = "Abc123!";
            User.ConfirmPassword = "Abc123!";
            // ShopInfo is filled field by field from the loaded user, and ConfirmEmail mirrors
            // Email so the two always match here.
            ShopInfo.Address = User.Address;
            ShopInfo.FirstName = User.FirstName;
            ShopInfo.LastName = User.LastName;
            ShopInfo.City = User.City;
            ShopInfo.Ward = User.Ward;
            ShopInfo.District = User.District;
            ShopInfo.Email = User.Email;
            ShopInfo.ConfirmEmail = User.Email;
            ShopInfo.PhoneNumber = User.PhoneNumber;
            ShopInfo.Notes = await _shopService.GetCurrentNote();
            ShippingMethod = await _shopService.GetCurrentShipMethod();

            Carts = await _shopService.GetCurrentCart();
            // Loading is cleared before the check below, so an incomplete order is shown as loaded
            // just before the redirect.
            IsLoading = false;
            // Every contact field, the shipping method and a non-empty cart are required. A single
            // empty value, such as a missing Ward, sends the user to /cart.
            if(string.IsNullOrEmpty(ShopInfo.Address) || string.IsNullOrEmpty(ShopInfo.FirstName) || string.IsNullOrEmpty(ShopInfo.LastName)
                || string.IsNullOrEmpty(ShopInfo.City) || string.IsNullOrEmpty(ShopInfo.Ward) || string.IsNullOrEmpty(ShopInfo.District) || string.IsNullOrEmpty(ShopInfo.Email)
                || string.IsNullOrEmpty(ShopInfo.ConfirmEmail) || string.IsNullOrEmpty(ShopInfo.PhoneNumber) || String.IsNullOrEmpty(ShippingMethod) || Carts.Count == 0)
            {
                NavigationManager.NavigateTo("/cart", false, false);
            }
            StateHasChanged();
        }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Data is loaded once, after the first render, rather than during initialization.
            // Later renders do not reload it, and cart changes only arrive through MessageHandler.
            if (firstRender)
            {
                await GetData();
            }
        }



    }
}
