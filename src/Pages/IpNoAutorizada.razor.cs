/*
 * Renders a static notice telling the visitor that they are not on the organisation's network and
 * must connect to it and try again. The page is routed at /NoAutorizado inside the registration
 * layout. After rendering, it waits five seconds and then sends the browser to an external site.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using PritaTec.Services.Interfaces.Auditoria;
using PritaTec.Services.Interfaces.Utilidades;
using PritaTec.Web.Authentication;
using PritaTec.Web.Helpers;
using PritaTec.Web.Shared;
namespace PritaTec.Web.Pages
{
    [Layout(typeof(RegistroLayout)), Route("/NoAutorizado")]
    public class IpNoAutorizada : ComponentBase
    {
        #region parametros
        [Inject] private IEncryptService _encryptService { get; set; }
        [Inject] private IConfiguration _config { get; set; }
        [Inject] private IAuditoriaService _auditoriaService { get; set; }
        [Inject] private AuthenticationService _authenticationService { get; set; }
        [Inject] private AuthenticationStateProvider _authStateProvider { get; set; }
        [Inject] private NavigationManager _navigationManager { get; set; }
        [Inject] private IJSRuntime _jsRuntime { get; set; }

        #endregion

        /// <summary>
        /// All markup is emitted as one static block at sequence 0, so the render tree is identical
        /// on every render. The block includes a script tag that loads the icon library the
        /// animated lord-icon element needs.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0,
                "<div class=\"website\">" +
                    "<section><div class=\"head\" id=\"headSmart\"><img id=\"smart\" alt=\"Logo de Contoso\" src=\"https://assets.example/logo.png\"></div></section><br>" +
                    "<section><div id=\"emogi\"><script src=\"https://cdn.lordicon.com/lordicon.js\"></script>" +
                        "<lord-icon src=\"https://cdn.lordicon.com/krenhavm.json\" trigger=\"loop\" colors=\"primary:#ffffff,secondary:#ffffff\" style=\"width:250px;height:250px\"></lord-icon></div></section>" +
                    "<section><div id=\"contenido\"><div id=\"msm\"><p id=\"mensaje\">¡Upss! No estás dentro de la red <b>Contoso</b></p></div></div></section><br>" +
                    "<section><div id=\"contenido\"><div id=\"msm\"><p id=\"mensaje2\">Conéctate a una red <b>Contoso</b> e intentalo de nuevo</p></div></div></section>" +
                "</div>");
        }

        /// <summary>
        /// Waits five seconds, then navigates to an external address with forceLoad and replace
        /// both false, so the page stays in history. firstRender is not checked, so each render
        /// pass starts its own wait and redirect.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Any exception from the delay or the navigation is caught and discarded, which leaves
            // the notice on screen.
            try
            {
                await Task.Delay(5000);
                _navigationManager.NavigateTo("https://google.com", false, false);
            }
            catch (Exception)
            {

            }
        }

    }
}
