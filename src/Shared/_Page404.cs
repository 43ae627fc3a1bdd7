/*
 * Shows a fixed error page inside RegistroLayout. It sets the browser title through a PageTitle
 * component, then writes static markup for a logo, an animated icon loaded by a script and a short
 * apology message. No parameter or field is read while rendering, so every render produces the
 * same output.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using PritaTec.Services.Interfaces.Auditoria;
using PritaTec.Services.Interfaces.Utilidades;
using PritaTec.Web.Authentication;

namespace PritaTec.Web.Shared
{
    [Layout(typeof(RegistroLayout))]
    public class _Page404 : ComponentBase
    {
        [Inject]
        private IEncryptService _encryptService { get; set; }
        [Inject]
        private IConfiguration _config { get; set; }
        [Inject]
        private IAuditoriaService _auditoriaService { get; set; }
        [Inject]
        private AuthenticationService _authenticationService { get; set; }
        [Inject]
        private AuthenticationStateProvider _authStateProvider { get; set; }
        [Inject]
        private NavigationManager _navigationManager { get; set; }
        [Inject]
        private IJSRuntime _jsRuntime { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            // The title text is passed as a ChildContent fragment because PageTitle renders
            // whatever child content it receives.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddMarkupContent(2, "Algo salió mal")));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\r\n\r\n");
            // This style is not scoped, so while the page is shown it centres text in every
            // section element in the document, including any the layout renders.
            builder.AddMarkupContent(4,
                "<style>\r\n" +
                "    section {\r\n" +
                "        text-align: center !important;\r\n" +
                "    }\r\n" +
                "</style>\r\n\r\n");
            // Added as one block of raw markup, so its inner elements are inserted as given
            // instead of being built and diffed one by one.
            builder.AddMarkupContent(5,
                "<div class=\"website\">" +
                "<section><div class=\"head\" id=\"headSmart\"><img id=\"smart\" alt=\"Logo de Nexo Academia\" src=\"https://static.example/logo.png\"></div></section><br>\r\n\r\n" +
                "    <section><div id=\"emogi\"><script src=\"https://cdn.lordicon.com/lordicon.js\"></script>\r\n" +
                "            <lord-icon src=\"https://cdn.lordicon.com/krenhavm.json\" trigger=\"loop\" colors=\"primary:#ffffff,secondary:#ffffff\" style=\"width:250px;height:250px\"></lord-icon></div></section>\r\n\r\n" +
                "    <section><div id=\"contenido\"><div id=\"msm\"><p id=\"mensaje\">¡Upss! Algo no salió bien</p></div></div></section><br>" +
                "</div>");
        }
    }
}
