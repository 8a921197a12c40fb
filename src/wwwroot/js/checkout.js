// The checkout's page script, called by the pages through JS interop.
function GetShipMethodValue() {
    const checked = document.querySelector('input[name="shipping-method"]:checked');
    return checked ? checked.value : null;
}

function IncorrectPasswordFormatVN() {
    alert("Mật khẩu phải có ít nhất 8 ký tự, gồm ít nhất một chữ số và một chữ in hoa.");
}

function DuplicateUser() {
    alert("Email này đã có tài khoản. Vui lòng đăng nhập hoặc dùng email khác.");
}

function IncorrectConfirmPasswordVN() {
    alert("Mật khẩu xác nhận không khớp.");
}
