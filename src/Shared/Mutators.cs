/*
 * Renders a heading, then a Bootstrap list group with one item per id in MutatorIndex, in the
 * given order. Each label is Names.Mutators[id], so an id past the array's end throws while
 * rendering.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Mutator.Shared
{
    /// <summary>
    /// Lists the mutators whose ids MutatorIndex holds, in order.
    /// </summary>
    public class Mutators : ComponentBase
    {
        [Parameter]
        public Names Names { get; set; } = null!;
        [Parameter]
        public IEnumerable<int> MutatorIndex { get; set; } = null!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h5>因子</h5>");
            builder.OpenElement(1, "ul");
            builder.AddAttribute(2, "class", "list-group");
            // The parent must set both parameters: their null! defaults only quiet the compiler,
            // and a null MutatorIndex throws here.
            foreach (int id in MutatorIndex)
            {
                builder.OpenElement(3, "li");
                builder.AddAttribute(4, "class", "list-group-item");
                builder.AddContent(5, Names.Mutators[id]);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }
}
