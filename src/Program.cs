/*
 * Builds a host for interactive server-rendered Razor components, registers the checkout's
 * services, creates the database schema if needed, then maps the App component and serves
 * requests. The test base class also calls AddCheckoutServices, so the pages under test get the
 * same registrations as the running site.
 */
using InterfaceService.Services;
using InterfaceService.State;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.EntityFrameworkCore;
using ShopService.Services;
using YGOVN2;
using YGOVN2.Shared;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddRazorComponents().AddInteractiveServerComponents();
Program.AddCheckoutServices(builder.Services, builder.Configuration);

var app = builder.Build();
// The context is scoped, so it comes from a scope that is disposed right after. EnsureCreated
// builds all tables only when the database is absent and never alters an existing one.
using (var scope = app.Services.CreateScope())
{
    scope.ServiceProvider.GetRequiredService<ShopDbContext>().Database.EnsureCreated();
}
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
app.Run();

public partial class Program
{
    /// <summary>Every service that the checkout pages inject.</summary>
    public static void AddCheckoutServices(IServiceCollection services, IConfiguration configuration)
    {
        services.AddDbContext<ShopDbContext>(options => options.UseSqlite(configuration.GetConnectionString("Shop")));
        // Identity accepts every password that the information step's own rule accepts:
        // at least 8 characters with a digit and a capital letter.
        services.AddIdentityCore<CustomUser>(options =>
        {
            // Digit and capital letter stay required by Identity's defaults, so "ABCDEFG1" passes
            // with no lowercase letter.
            options.Password.RequiredLength = 8;
            options.Password.RequireNonAlphanumeric = false;
            options.Password.RequireLowercase = false;
        }).AddEntityFrameworkStores<ShopDbContext>();
        services.AddScoped<AuthenticationStateProvider, SignInStandIn>();
        services.AddScoped<InterfaceService.Services.IAuthenticationStateProvider, AuthenticationStateService>();
        services.AddScoped<InterfaceService.Services.IPersistentComponentState, PersistentComponentStateService>();
        services.AddScoped<IUserService, UserService>();
        services.AddScoped<IDeckService, DeckService>();
        services.AddScoped<IShoppingCart, ShoppingCart>();
        services.AddScoped<IShopService, ShopService.Services.ShopService>();
    }
}
