/*
 * Renders the static preloader overlay that the layouts place before their page body. It holds a
 * centered 200 by 200 SVG spinner. Its outer div carries the loaderOverlay class, which is the
 * selector the layouts pass to the agregarClase JavaScript call to mark it "inactive".
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using PritaTec.Services.Interfaces.Auditoria;
using PritaTec.Services.Interfaces.Utilidades;
using PritaTec.Web.Authentication;

namespace PritaTec.Web.Shared
{
    public class _LoadingSpinner : ComponentBase
    {
        #region Inyecciones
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
        #endregion

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The whole spinner is one markup block at sequence 0, so Blazor treats it as a single
            // static frame with no per-element diffing.
            builder.AddMarkupContent(0, "<div id=\"preloader\" class=\"loaderOverlay\"><div class=\"d-flex\"><div class=\"ImagenCarga mx-auto\" style=\"text-align:center\"><img src=\"loader/LoadingSpinner.svg\" width=\"200\" height=\"200\"></div></div></div>");
        }
    }
}
