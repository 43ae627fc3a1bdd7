using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace PritaTec.Web.Shared
{
    /// <summary>
    /// Layout de la página de ingreso: estilos de bootstrap y del login, luego el contenido.
    /// </summary>
    public class LoginTemplate : LayoutComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<link rel=\"stylesheet\" href=\"lib/bootstrap/dist/css/bootstrap.min.css\">\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"assetsLogin/login.css\">\r\n");
            builder.AddContent(1, Body);
        }
    }
}
