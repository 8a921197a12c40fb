using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using YGOVN2;
using YGOVN2.Shared;
using Majorsoft.Blazor.Components.Loading;

namespace CheckoutPage
{
    public partial class _Imports : ComponentBase
    {
    }
}
