/*
 * Gives each page test its own database and browser storage, then registers the services as the
 * site does. A named in-memory SQLite database is held open for the test's lifetime. JS interop
 * calls for localStorage read and write a dictionary the test can seed and inspect, and helpers
 * store values in the same JSON form the shop service uses.
 */
using System.Text.Json;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop.Infrastructure;
using YGOVN2;
using YGOVN2.Shared;

namespace CheckoutTests;

/// <summary>
/// Renders the real pages with the program's own services, registered as Program.cs registers
/// them. Only the browser (its localStorage and the page script, through bUnit's JS interop) and
/// the database file (SQLite in memory) are stood in for.
/// </summary>
public abstract class CheckoutTest : BunitContext
{
    /// <summary>
    /// A shared-cache in-memory database lives only while some connection to it is open. EF opens
    /// and closes its own, so without this one the tables would vanish between operations.
    /// </summary>
    private readonly SqliteConnection _keepAlive;
    protected readonly Dictionary<string, string> LocalStorage = new();

    protected CheckoutTest(string signedInEmail = null)
    {
        // The random name keeps each test's database apart even though the cache is shared.
        var connection = $"Data Source=file:{Guid.NewGuid()}?mode=memory&cache=shared";
        _keepAlive = new SqliteConnection(connection);
        _keepAlive.Open();
        // A null signedInEmail leaves SignIn:Email empty, so the visitor is a guest.
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["ConnectionStrings:Shop"] = connection,
            ["SignIn:Email"] = signedInEmail
        }).Build();
        Services.AddSingleton<IConfiguration>(configuration);
        AddBunitPersistentComponentState();
        Program.AddCheckoutServices(Services, configuration);
        // Needs the registrations above, and the tables must exist before any page renders.
        Db.Database.EnsureCreated();
        // Loose mode answers unplanned JS calls with default values instead of failing, while
        // still recording them for tests to count.
        JSInterop.Mode = JSRuntimeMode.Loose;
        JSInterop.AddInvocationHandler(new StorageRead(LocalStorage));
        JSInterop.AddInvocationHandler(new StorageWrite(LocalStorage));
    }

    protected ShopDbContext Db => Services.GetRequiredService<ShopDbContext>();

    protected string Uri => Services.GetRequiredService<NavigationManager>().Uri;

    /// <summary>
    /// Subtotals are 100000 and 30000, for a total of 130000. The second image is an absolute URL,
    /// so both branches of the image link rule are exercised.
    /// </summary>
    protected static readonly Cart[] TwoLines =
    {
        new() { ItemId = 1, Name = "Blue-Eyes Deck", Image = "blue-eyes.png", Category = "Deck", Archetype = "Blue-Eyes", PriceDouble = 50000, Quantity = 2 },
        new() { ItemId = 2, Name = "Sleeves", Image = "https://cdn.example/sleeves.png", Category = "Phụ kiện", PriceDouble = 30000, Quantity = 1 }
    };

    protected void Store(string key, object value) => LocalStorage[key] = JsonSerializer.Serialize(value, JsonSerializerOptions.Web);

    /// <summary>Finds and triggers on the renderer's thread and waits for the handler, so that no render in between can drop the event.</summary>
    protected static void Act<TPage>(IRenderedComponent<TPage> page, Func<Task> trigger) where TPage : IComponent => page.InvokeAsync(trigger).Wait();

    /// <summary>
    /// Throws when the key was never stored.
    /// </summary>
    protected T Stored<T>(string key) => JsonSerializer.Deserialize<T>(LocalStorage[key], JsonSerializerOptions.Web);

    /// <summary>A cart and the buyer's details, as the information step leaves them.</summary>
    protected void StoreCheckout(string shipMethod)
    {
        Store("cart", TwoLines);
        Store("checkout-info", new { Email = "an@example.vn", FirstName = "An", LastName = "Nguyễn", PhoneNumber = "0901234567", Address = "12 Lý Thường Kiệt", Ward = "Phường Hàng Bạc", District = "Quận Hoàn Kiếm", City = "Thành phố Hà Nội" });
        Store("checkout-note", "Giao giờ hành chính");
        // Without a ship method the key stays absent and the service reads null.
        if (shipMethod != null) Store("checkout-ship-method", shipMethod);
    }

    protected override void Dispose(bool disposing)
    {
        // The keep-alive connection closes last, after the container and its contexts are gone.
        base.Dispose(disposing);
        _keepAlive.Dispose();
    }

    private sealed class StorageRead : JSRuntimeInvocationHandlerBase<string>
    {
        private readonly Dictionary<string, string> _items;

        public StorageRead(Dictionary<string, string> items) : base(i => i.Identifier == "localStorage.getItem", false) => _items = items;

        protected override Task<string> HandleAsync(JSRuntimeInvocation invocation)
        {
            base.HandleAsync(invocation);
            // A missing key yields null, as the browser's getItem does.
            return Task.FromResult(_items.GetValueOrDefault((string)invocation.Arguments[0]));
        }
    }

    private sealed class StorageWrite : JSRuntimeInvocationHandler
    {
        private readonly Dictionary<string, string> _items;

        public StorageWrite(Dictionary<string, string> items) : base(i => i.Identifier is "localStorage.setItem" or "localStorage.removeItem", false) => _items = items;

        protected override Task<IJSVoidResult> HandleAsync(JSRuntimeInvocation invocation)
        {
            base.HandleAsync(invocation);
            var key = (string)invocation.Arguments[0];
            // Stores the JSON text unchanged; removing an absent key does nothing.
            if (invocation.Identifier == "localStorage.setItem") _items[key] = (string)invocation.Arguments[1];
            else _items.Remove(key);
            return Task.FromResult<IJSVoidResult>(null);
        }
    }
}
