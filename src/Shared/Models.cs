/*
 * Defines the data that passes through checkout. Cart lines serve both as the browser's cart JSON
 * and as the order's stored lines. Alongside them are the Identity user with profile and form-only
 * password fields, the information form with its validation messages, the city, district and ward
 * tree read from the address file, and the placed order. Small static helpers turn an image name
 * into a link, a price into dotted thousands and an enum value into its display name.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Globalization;
using System.Reflection;
using Microsoft.AspNetCore.Identity;

namespace YGOVN2.Shared
{
    /// <summary>One line of the cart, as the shop's cart page leaves it in the browser.</summary>
    public class Cart
    {
        public int ItemId { get; set; }
        public string Name { get; set; }
        public string Image { get; set; }
        public string Category { get; set; }
        public string Archetype { get; set; }
        public bool IsPrinting { get; set; }
        public string PrintSettingName { get; set; }
        public double PriceDouble { get; set; }
        public int Quantity { get; set; }
        /// <summary>
        /// Computed and get-only: JSON writes it but never reads it back, so it always follows
        /// price and quantity, e.g. 50000 x 2 gives 100000.
        /// </summary>
        public double SubTotal => PriceDouble * Quantity;
    }

    /// <summary>
    /// Id, Email, UserName and PhoneNumber come from IdentityUser; the extra settable fields become
    /// columns of Identity's user table.
    /// </summary>
    public class CustomUser : IdentityUser
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string District { get; set; }
        public string Ward { get; set; }
        public string NickName { get; set; }
        public int MaxDeck { get; set; }
        // Form values only: Identity keeps the password as a hash, never these.
        [NotMapped] public string Password { get; set; }
        [NotMapped] public string ConfirmPassword { get; set; }
        [NotMapped] public string NewPassword { get; set; }
        [NotMapped] public string NewEmail { get; set; }
        /// <summary>
        /// Last name first: LastName "Nguyễn" and FirstName "An" give "Nguyễn An".
        /// </summary>
        public string FullName => $"{LastName} {FirstName}";
    }

    /// <summary>The information step's form.</summary>
    public class ShopInfo
    {
        /// <summary>
        /// Rules sit on the names, emails, phone and address fields only. Notes, IsCreateNewAccount
        /// and the password pair carry none, so form validation never blocks on them.
        /// </summary>
        [Required(ErrorMessage = "Vui lòng nhập tên")]
        public string FirstName { get; set; }
        [Required(ErrorMessage = "Vui lòng nhập họ")]
        public string LastName { get; set; }
        [Required(ErrorMessage = "Vui lòng nhập email"), EmailAddress(ErrorMessage = "Email không hợp lệ")]
        public string Email { get; set; }
        /// <summary>
        /// Compare checks equality with Email, case included, so a differently cased confirmation
        /// fails.
        /// </summary>
        [Required(ErrorMessage = "Vui lòng xác nhận email"), Compare(nameof(Email), ErrorMessage = "Email xác nhận không khớp")]
        public string ConfirmEmail { get; set; }
        [Required(ErrorMessage = "Vui lòng nhập địa chỉ nhà")]
        public string Address { get; set; }
        [Required(ErrorMessage = "Vui lòng nhập số điện thoại")]
        public string PhoneNumber { get; set; }
        [Required(ErrorMessage = "Vui lòng chọn tỉnh/thành phố")]
        public string City { get; set; }
        [Required(ErrorMessage = "Vui lòng chọn quận/huyện")]
        public string District { get; set; }
        [Required(ErrorMessage = "Vui lòng chọn phường/xã")]
        public string Ward { get; set; }
        public string Notes { get; set; }
        public bool IsCreateNewAccount { get; set; }
        public string Password { get; set; }
        public string ConfirmPassword { get; set; }
        public string FullName => $"{LastName} {FirstName}";
    }

    public class City
    {
        public string Name { get; set; }
        /// <summary>
        /// An entry whose JSON omits its list keeps this empty one, so lookups see no null.
        /// </summary>
        public List<District> Districts { get; set; } = new();
    }

    public class District
    {
        public string Name { get; set; }
        public List<Ward> Wards { get; set; } = new();
    }

    public class Ward
    {
        public string Name { get; set; }
    }

    /// <summary>A placed order: its lines, total, buyer details, note and shipping method.</summary>
    public class Order
    {
        public int Id { get; set; }
        /// <summary>
        /// Mapped as owned rows of a separate table, each with its own generated key.
        /// </summary>
        public List<Cart> Lines { get; set; } = new();
        public double Total { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public string Address { get; set; }
        public string Ward { get; set; }
        public string District { get; set; }
        public string City { get; set; }
        public string Notes { get; set; }
        public string ShipMethod { get; set; }
    }

    public enum ShipMethods
    {
        [Display(Name = "Giao hàng COD")] COD,
        [Display(Name = "Nhận hàng tại shop")] PickUp
    }

    public enum CartCategories
    {
        [Display(Name = "Deck")] Deck
    }

    public static class ImageExtension
    {
        /// <summary>An absolute URL stays as it is; a bare file name is served from /images/.</summary>
        public static string GetCDNLink(string image) =>
            Uri.IsWellFormedUriString(image, UriKind.Absolute) ? image : "/images/" + image;
    }

    public static class StringExtension
    {
        /// <summary>
        /// Only the group separator is set. "#,0" prints no decimals, so fractions are rounded to a
        /// whole amount.
        /// </summary>
        private static readonly NumberFormatInfo Vnd = new() { NumberGroupSeparator = "." };

        /// <summary>VND grouping: 130000 gives "130.000".</summary>
        public static string ConvertCurrenct(double value) => value.ToString("#,0", Vnd);
    }

    public static class EnumExtensions
    {
        /// <summary>
        /// Falls back to the name itself when the member has no Display attribute, or when the
        /// value matches no member (such as a number cast to the enum), since GetField then finds
        /// nothing.
        /// </summary>
        public static string GetDisplayName(Enum value) =>
            value.GetType().GetField(value.ToString())?.GetCustomAttribute<DisplayAttribute>()?.GetName() ?? value.ToString();
    }
}
