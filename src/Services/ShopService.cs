/*
 * Keeps the checkout's progress as JSON in the browser's localStorage, reached through JS interop
 * under the four key constants. It reads the city, district and ward tree from a JSON file beside
 * the app, and writes placed orders to the database. Reads and writes of those keys go through
 * GetItem and SetItem, so both directions use the same serializer options. ProcessOrder builds the
 * order from what the earlier steps saved, so a key that was never stored leaves the matching
 * order fields null.
 */
using System.Text.Json;
using Microsoft.JSInterop;
using YGOVN2;
using YGOVN2.Shared;

namespace ShopService.Services
{
    public interface IShopService
    {
        Task<List<Cart>> GetCurrentCart();
        Task<CustomUser> GetCurrentInfo();
        Task SetCurrentInfo(CustomUser user);
        Task<string> GetCurrentNote();
        Task SetCurrentNote(string note);
        Task<string> GetCurrentShipMethod();
        Task SetCurrentShipMethod(string shipMethod);
        Task<string> GetShipMethodValue();
        Task<int> ProcessOrder(List<Cart> carts);
        Task<List<City>> GetCity();
        Task<List<District>> GetDistrictList(string city);
        Task<List<Ward>> GetWardList(string city, string district);
    }

    /// <summary>
    /// The checkout's cart, buyer details, note and shipping method live in the browser's
    /// localStorage as JSON; placed orders go to the database.
    /// </summary>
    public class ShopService : IShopService
    {
        /// <summary>
        /// The tests seed storage with these same literal strings, so renaming a key means changing
        /// them too.
        /// </summary>
        public const string CartKey = "cart";
        public const string InfoKey = "checkout-info";
        public const string NoteKey = "checkout-note";
        public const string ShipMethodKey = "checkout-ship-method";
        /// <summary>
        /// Resolved against the app's output folder and opened afresh on every address lookup;
        /// nothing is cached.
        /// </summary>
        private static readonly string AddressFile = Path.Combine(AppContext.BaseDirectory, "Data", "vietnam-address.json");

        private readonly IJSRuntime _jsRuntime;
        private readonly ShopDbContext _db;

        public ShopService(IJSRuntime jsRuntime, ShopDbContext db)
        {
            _jsRuntime = jsRuntime;
            _db = db;
        }

        private async Task<T> GetItem<T>(string key)
        {
            var json = await _jsRuntime.InvokeAsync<string>("localStorage.getItem", key);
            // An absent key comes back as null and yields default. Web options write camelCase
            // names and read them case-insensitively; text that is not valid JSON throws.
            return json == null ? default : JsonSerializer.Deserialize<T>(json, JsonSerializerOptions.Web);
        }

        /// <summary>
        /// Strings are serialized too, so a note is stored with its quotes, which is what
        /// GetItem&lt;string&gt; expects back.
        /// </summary>
        private async Task SetItem(string key, object value) =>
            await _jsRuntime.InvokeVoidAsync("localStorage.setItem", key, JsonSerializer.Serialize(value, JsonSerializerOptions.Web));

        public async Task<List<Cart>> GetCurrentCart() => await GetItem<List<Cart>>(CartKey) ?? new List<Cart>();

        /// <summary>
        /// No saved info gives a blank user whose fields are all null, never null itself.
        /// </summary>
        public async Task<CustomUser> GetCurrentInfo() => await GetItem<CustomUser>(InfoKey) ?? new CustomUser();

        /// <summary>Keeps only the buyer's details: no password, hash or stamp reaches the browser.</summary>
        public Task SetCurrentInfo(CustomUser user) => SetItem(InfoKey, new
        {
            user.Email, user.FirstName, user.LastName, user.PhoneNumber, user.Address, user.Ward, user.District, user.City
        });

        public Task<string> GetCurrentNote() => GetItem<string>(NoteKey);

        public Task SetCurrentNote(string note) => SetItem(NoteKey, note);

        public Task<string> GetCurrentShipMethod() => GetItem<string>(ShipMethodKey);

        public Task SetCurrentShipMethod(string shipMethod) => SetItem(ShipMethodKey, shipMethod);

        /// <summary>The checked shipping-method radio, read through the page script.</summary>
        public async Task<string> GetShipMethodValue() => await _jsRuntime.InvokeAsync<string>("GetShipMethodValue");

        /// <summary>Stores the order with the buyer's saved details, empties the cart and returns the order's id.</summary>
        public async Task<int> ProcessOrder(List<Cart> carts)
        {
            var info = await GetCurrentInfo();
            // Total is the sum of the line subtotals: 50000 x 2 + 30000 x 1 gives 130000.
            var order = new Order
            {
                Lines = carts,
                Total = carts.Sum(c => c.SubTotal),
                FirstName = info.FirstName,
                LastName = info.LastName,
                Email = info.Email,
                PhoneNumber = info.PhoneNumber,
                Address = info.Address,
                Ward = info.Ward,
                District = info.District,
                City = info.City,
                Notes = await GetCurrentNote(),
                ShipMethod = await GetCurrentShipMethod()
            };
            _db.Orders.Add(order);
            // The cart is removed only after the save succeeds, so a failed save leaves it in
            // storage. The database sets the id during the save, and the saved details, note and
            // ship method stay stored.
            await _db.SaveChangesAsync();
            await _jsRuntime.InvokeVoidAsync("localStorage.removeItem", CartKey);
            return order.Id;
        }

        public async Task<List<City>> GetCity()
        {
            await using var file = File.OpenRead(AddressFile);
            return await JsonSerializer.DeserializeAsync<List<City>>(file, JsonSerializerOptions.Web);
        }

        /// <summary>
        /// City names must match exactly; an unknown or null city gives an empty list.
        /// </summary>
        public async Task<List<District>> GetDistrictList(string city) =>
            (await GetCity()).FirstOrDefault(c => c.Name == city)?.Districts ?? new List<District>();

        public async Task<List<Ward>> GetWardList(string city, string district) =>
            (await GetDistrictList(city)).FirstOrDefault(d => d.Name == district)?.Wards ?? new List<Ward>();
    }
}
