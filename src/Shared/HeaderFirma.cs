/*
 * Renders a card header row that holds a back link to ruta_volver, followed by an h5 heading
 * showing titulo.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace PritaTec.Web.Shared
{
    /// <summary>
    /// Encabezado de tarjeta de las páginas de administración: enlace para volver y título.
    /// </summary>
    public class HeaderFirma : ComponentBase
    {
        [Parameter] public string ruta_volver { get; set; }
        [Parameter] public string titulo { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "card-header d-flex align-items-center");
            builder.OpenElement(2, "a");
            builder.AddAttribute(3, "href", ruta_volver);
            builder.AddAttribute(4, "class", "btn btn-light btn-icon me-3");
            // The icon markup is inserted as raw HTML, while titulo goes through AddContent as
            // plain text. The fixed sequence numbers 0 to 8 let the renderer match these frames
            // between renders.
            builder.AddMarkupContent(5, "<i class=\"ph-arrow-left\"></i> Volver");
            builder.CloseElement();
            builder.OpenElement(6, "h5");
            builder.AddAttribute(7, "class", "mb-0");
            builder.AddContent(8, titulo);
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
