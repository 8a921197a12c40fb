// Stand-in for the Majorsoft.Blazor.Components.Loading package, which no registry here serves:
// only the LoadingButton and ButtonTypes that the checkout pages use.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Majorsoft.Blazor.Components.Loading
{
    public enum ButtonTypes
    {
        Button,
        Submit
    }

    /// <summary>
    /// A button of the given type with the caller's other attributes (such as class and form):
    /// disabled and showing LoadingContent while IsLoading, else showing Content; a click calls OnClicked.
    /// </summary>
    public class LoadingButton : ComponentBase
    {
        [Parameter] public ButtonTypes Type { get; set; }
        [Parameter] public bool IsLoading { get; set; }
        [Parameter] public RenderFragment Content { get; set; }
        [Parameter] public RenderFragment LoadingContent { get; set; }
        [Parameter] public EventCallback OnClicked { get; set; }
        [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> Attributes { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "button");
            builder.AddMultipleAttributes(1, Attributes);
            builder.AddAttribute(2, "type", Type.ToString().ToLowerInvariant());
            builder.AddAttribute(3, "disabled", IsLoading);
            builder.AddAttribute(4, "onclick", OnClicked);
            builder.AddContent(5, IsLoading ? LoadingContent : Content);
            builder.CloseElement();
        }
    }
}
