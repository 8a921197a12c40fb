using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Identity;
using YGOVN2.Shared;

namespace InterfaceService.Services
{
    public interface IPersistentComponentState
    {
        PersistingComponentStateSubscription RegisterOnPersisting(Func<Task> callback);
    }

    /// <summary>Hands on to the framework's PersistentComponentState.</summary>
    public class PersistentComponentStateService : IPersistentComponentState
    {
        private readonly PersistentComponentState _state;

        public PersistentComponentStateService(PersistentComponentState state) => _state = state;

        public PersistingComponentStateSubscription RegisterOnPersisting(Func<Task> callback) => _state.RegisterOnPersisting(callback);
    }

    public interface IAuthenticationStateProvider
    {
        /// <summary>Whether the visitor is signed in, and their email.</summary>
        Task<(bool, string)> GetAuthenticationStateAsync();
    }

    /// <summary>Reads the signed-in flag and email from ASP.NET's AuthenticationStateProvider.</summary>
    public class AuthenticationStateService : IAuthenticationStateProvider
    {
        private readonly AuthenticationStateProvider _provider;

        public AuthenticationStateService(AuthenticationStateProvider provider) => _provider = provider;

        public async Task<(bool, string)> GetAuthenticationStateAsync()
        {
            var identity = (await _provider.GetAuthenticationStateAsync()).User.Identity;
            return (identity?.IsAuthenticated == true, identity?.Name);
        }
    }

    public interface IUserService
    {
        Task<CustomUser> GetSingleUserByEmail(string email);
        Task EditCustomUser(CustomUser user);
        Task<string> AddShopCustomUser(CustomUser user);
    }

    /// <summary>The shop's accounts, through ASP.NET Core Identity.</summary>
    public class UserService : IUserService
    {
        private readonly UserManager<CustomUser> _userManager;

        public UserService(UserManager<CustomUser> userManager) => _userManager = userManager;

        /// <summary>The account with this email, or null when there is none.</summary>
        public Task<CustomUser> GetSingleUserByEmail(string email) => _userManager.FindByEmailAsync(email);

        public Task EditCustomUser(CustomUser user) => _userManager.UpdateAsync(user);

        /// <summary>Creates the account with its password hashed; returns its id, or null when Identity refuses it.</summary>
        public async Task<string> AddShopCustomUser(CustomUser user)
        {
            var result = await _userManager.CreateAsync(user, user.Password);
            return result.Succeeded ? user.Id : null;
        }
    }

    public interface IDeckService
    {
    }

    public class DeckService : IDeckService
    {
    }
}

namespace InterfaceService.State
{
    public interface IShoppingCart
    {
        event Func<Cart, Task> OnMessage;
        Task SendMessage(Cart cart);
    }

    /// <summary>Cart messages within one visitor's circuit.</summary>
    public class ShoppingCart : IShoppingCart
    {
        public event Func<Cart, Task> OnMessage;

        public async Task SendMessage(Cart cart)
        {
            foreach (Func<Cart, Task> handler in OnMessage?.GetInvocationList() ?? Array.Empty<Delegate>())
            {
                await handler(cart);
            }
        }
    }
}
