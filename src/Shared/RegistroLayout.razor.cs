/*
 * Wraps attendance-registration pages: it sets the title, links a local stylesheet and a CDN
 * Bootstrap stylesheet, and places the loading spinner overlay. It then adds a full-screen
 * background style and renders the page Body. After each render it calls the JavaScript function
 * agregarClase to add "inactive" to .loaderOverlay elements. Unlike the OTP layout, it loads no
 * extra script.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using PritaTec.Services.Interfaces.Auditoria;
using PritaTec.Services.Interfaces.Utilidades;
using PritaTec.Web.Authentication;

namespace PritaTec.Web.Shared
{
    public class RegistroLayout : LayoutComponentBase
    {
        #region Inyecciones
        [Inject]
        private ILogger<RegistroLayout> _logger { get; set; }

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

        bool _isLoading = true;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
            {
                // AddContent writes the title as text, so it is HTML-encoded rather than parsed as
                // markup.
                titleBuilder.AddContent(2, "Registro Asistencia | SMART ");
            }));
            builder.CloseComponent();
            // The integrity hash makes the browser reject the CDN stylesheet if its bytes differ,
            // and crossorigin="anonymous" is needed for that check on a cross-origin file.
            builder.AddMarkupContent(3, "\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"assetsRegistro/assets.css\">\r\n<link href=\"https://cdn.jsdelivr.net/npm/bootstrap@5.2.3/dist/css/bootstrap.min.css\" rel=\"stylesheet\" integrity=\"sha384-rbsA2VBKQhggwzxH7pPCaAqO46MgnOM80zW1RWuH61DGLwZJEdK2Kadq2F9CUG65\" crossorigin=\"anonymous\">\r\n\r\n");
            builder.OpenComponent<_LoadingSpinner>(4);
            builder.CloseComponent();
            builder.AddMarkupContent(5, "\r\n\r\n");
            // The background image is fixed and scaled with cover, so it fills the viewport
            // regardless of page length.
            builder.AddMarkupContent(6, "<style>\r\n    body {\r\n        margin: 0;\r\n        padding: 0;\r\n        background: url('/images/bg-registro.png') no-repeat center center fixed;\r\n        background-size: cover;\r\n        font-family: 'Poppins', sans-serif;\r\n        color: #ffffff;\r\n    }\r\n\r\n    .website {\r\n        padding: 20px;\r\n    }\r\n\r\n</style>\r\n\r\n");
            builder.AddContent(7, Body);
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            try
            {
                if (firstRender)
                {
                    _isLoading = false;
                    // Forces a second render, after which OnAfterRenderAsync runs again with
                    // firstRender false.
                    this.StateHasChanged();
                }
                // Runs after every render, so the overlay gets "inactive" on the first pass and
                // again after each later render.
                await _jsRuntime.InvokeVoidAsync("agregarClase", ".loaderOverlay", "inactive");
            }
            catch (Exception excepcion)
            {
                // JS failures are logged only; the page stays usable, but the overlay may keep its
                // current class.
                _logger.LogError(excepcion, "Error al cargar Registro Template");
            }
        }
    }
}
