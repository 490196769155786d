/*
 * Renders a heading, then a Bootstrap list group with one item per id in CommanderIndex, in the
 * given order. Each label is Names.Commanders[id], using the id directly rather than id - 1 as
 * maps do.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Mutator.Shared
{
    /// <summary>
    /// Lists the commanders whose ids CommanderIndex holds, in order.
    /// </summary>
    public class Commander : ComponentBase
    {
        [Parameter]
        public Names Names { get; set; } = null!;
        [Parameter]
        public IEnumerable<int> CommanderIndex { get; set; } = null!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h5>指挥官</h5>");
            builder.OpenElement(1, "ul");
            builder.AddAttribute(2, "class", "list-group");
            // The sequence numbers 3 to 5 repeat on each pass because Blazor ties them to the code
            // position, not the item. With no keys, items are diffed by order.
            foreach (int id in CommanderIndex)
            {
                builder.OpenElement(3, "li");
                builder.AddAttribute(4, "class", "list-group-item");
                builder.AddContent(5, Names.Commanders[id]);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }
}
