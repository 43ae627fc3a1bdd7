/*
 * Wraps OTP verification pages: it sets the browser title, inlines page styles and two stylesheet
 * links, places the loading spinner overlay, then renders the page Body. After the first render it
 * asks the page's JavaScript to load an extra script, and after every render it calls agregarClase
 * to add "inactive" to elements matching .loaderOverlay. JavaScript errors are logged and not
 * rethrown.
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
    public class OTPLayout : LayoutComponentBase
    {
        #region Inyecciones
        [Inject]
        private ILogger<OTPLayout> _logger { get; set; }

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
            // PageTitle receives its text through a ChildContent fragment; the inner builder keeps
            // its own sequence number 2.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
            {
                titleBuilder.AddMarkupContent(2, "Verificación OTP");
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\r\n\r\n");
            builder.AddMarkupContent(4, "<style>\r\n    .main{\r\n        padding: 10px;\r\n    }\r\n\r\n    body.swal2-height-auto {\r\n        height: 100vh !important;\r\n    }\r\n</style>\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"assetsOTP/style.css\">\r\n<link rel=\"stylesheet\" href=\"https://stackpath.bootstrapcdn.com/bootstrap/4.1.3/css/bootstrap.min.css\">\r\n\r\n");
            // The spinner is emitted before Body so its .loaderOverlay element exists when
            // agregarClase targets it.
            builder.OpenComponent<_LoadingSpinner>(5);
            builder.CloseComponent();
            builder.AddMarkupContent(6, "\r\n\r\n");
            builder.AddContent(7, Body);
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            try
            {
                if (firstRender)
                {
                    _isLoading = false;
                    // This re-render triggers OnAfterRenderAsync again with firstRender false, so
                    // agregarClase also runs after it.
                    this.StateHasChanged();
                    // loadScript is called only on the first render, so the script is requested
                    // once per layout instance.
                    await _jsRuntime.InvokeVoidAsync("loadScript", "../assetsOTP/js.js");
                }
                // Runs after every render, first or not, re-applying the "inactive" class to the
                // overlay.
                await _jsRuntime.InvokeVoidAsync("agregarClase", ".loaderOverlay", "inactive");
            }
            catch (Exception excepcion)
            {
                // A failing JS call, such as a missing loadScript or agregarClase, is only logged,
                // and the layout keeps rendering.
                _logger.LogError(excepcion, "Error al cargar OTP Template");
            }
        }
    }
}
