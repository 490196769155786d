/*
 * Renders one map as a Bootstrap card. The title and text come from the parallel Maps and
 * MapDescription arrays at Index - 1, and unless IsPure is set, the card also shows a button whose
 * click runs Callback. The card keeps no state of its own: the parent chooses which id to show and
 * what the click does.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Mutator.Shared
{
    /// <summary>
    /// Shows one map by its 1-based id. Unless IsPure is set, a button under it calls Callback.
    /// </summary>
    public class MapView : ComponentBase
    {
        [Parameter]
        public int Index { get; set; }
        [Parameter]
        public Names Names { get; set; } = null!;
        [Parameter]
        public bool IsPure { get; set; }
        [Parameter]
        public Action Callback { get; set; } = null!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "card col");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card-body");
            builder.OpenElement(4, "h5");
            builder.AddAttribute(5, "class", "card-title");
            // Index is 1-based: Index 3 reads Maps[2] and MapDescription[2], while Index 0 reads
            // entry -1 and throws.
            builder.AddContent(6, Names.Maps[Index - 1]);
            builder.CloseElement();
            builder.OpenElement(7, "p");
            builder.AddAttribute(8, "class", "card-text");
            builder.AddContent(9, Names.MapDescription[Index - 1]);
            builder.CloseElement();
            if (!IsPure)
            {
                // Callback's own target, Index, receives the event, so the page renders again.
                builder.OpenElement(10, "button");
                builder.AddAttribute(11, "type", "button");
                builder.AddAttribute(12, "class", "btn btn-primary");
                // Wrapping the Action as an EventCallback lets Blazor run it on click and then
                // re-render the component that handles it.
                builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Callback));
                builder.AddMarkupContent(14, "就这张");
                builder.CloseElement();
            }
            // These close card-body first, then the outer card.
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
