/*
 * Shows a fixed 403 access-denied card that tells the user they lack permission for the page and
 * should contact the system administrator if they think it is a mistake. It takes no parameters
 * and reads no state, so every render produces the same markup.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using PritaTec.Services.Interfaces.Auditoria;
using PritaTec.Services.Interfaces.Utilidades;
using PritaTec.Web.Authentication;

namespace PritaTec.Web.Shared {
    public class _Page403 : ComponentBase {
        [Inject] private IEncryptService _encryptService { get; set; } = null!;
        [Inject] private IConfiguration _config { get; set; } = null!;
        [Inject] private IAuditoriaService _auditoriaService { get; set; } = null!;
        [Inject] private AuthenticationService _authenticationService { get; set; } = null!;
        [Inject] private AuthenticationStateProvider _authStateProvider { get; set; } = null!;
        [Inject] private NavigationManager _navigationManager { get; set; } = null!;
        [Inject] private IJSRuntime _jsRuntime { get; set; } = null!;

        /// <summary>
        /// The whole card is one markup block at sequence 0, so the renderer never has anything to
        /// diff. The shared b-5r1j806pjp attribute on each element is what Blazor's scoped CSS
        /// selectors match, so the isolated styles apply only to elements carrying it.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            builder.AddMarkupContent(0,
                "<div class=\"row\" b-5r1j806pjp><div class=\"col-md-12\" b-5r1j806pjp><div class=\"card\" b-5r1j806pjp>" +
                "<div class=\"card-body\" b-5r1j806pjp><div class=\"text-wrapper\" b-5r1j806pjp>" +
                "<div class=\"title\" data-content=\"404\" b-5r1j806pjp>\r\n                        403 - ACCESO DENEGADO\r\n                    </div>\r\n" +
                "                    <div class=\"subtitle\" b-5r1j806pjp>\r\n                        Oops, No tienes permisos para acceder a esta página\r\n                    </div>\r\n" +
                "                    <div class=\"isi\" b-5r1j806pjp>\r\n                        Si consideras que esto es un error, contacta al administrador del sistema\r\n                    </div>" +
                "</div></div></div></div></div>");
        }
    }
}
