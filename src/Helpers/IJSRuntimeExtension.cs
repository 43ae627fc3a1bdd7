using Microsoft.JSInterop;

namespace PritaTec.Web.Helpers
{
    /// <summary>
    /// Llamadas a las funciones de wwwroot/js/site.js.
    /// </summary>
    public static class IJSRuntimeExtension
    {
        /// <summary>
        /// Ícono de SweetAlert; el nombre de cada valor es el del ícono
        /// </summary>
        public enum TipoMensajeSweetAlert
        {
            error
        }

        /// <summary>
        /// Muestra el mensaje sin esperar a que se cierre
        /// </summary>
        public static ValueTask SweetAlertUsual(this IJSRuntime jsRuntime, string titulo, string mensaje, TipoMensajeSweetAlert tipo)
        {
            return jsRuntime.InvokeVoidAsync("sweetAlertUsual", titulo, mensaje, tipo.ToString());
        }

        public static ValueTask SweetAlertLoading(this IJSRuntime jsRuntime, string titulo, string mensaje)
        {
            return jsRuntime.InvokeVoidAsync("sweetAlertLoading", titulo, mensaje);
        }

        /// <summary>
        /// Muestra el mensaje y termina cuando el usuario lo cierra
        /// </summary>
        public static ValueTask SweetAlertConfirmSuccess(this IJSRuntime jsRuntime, string titulo, string mensaje, TipoMensajeSweetAlert tipo)
        {
            return jsRuntime.InvokeVoidAsync("sweetAlertConfirmSuccess", titulo, mensaje, tipo.ToString());
        }

        public static ValueTask SweetAlertClose(this IJSRuntime jsRuntime)
        {
            return jsRuntime.InvokeVoidAsync("Swal.close");
        }

        /// <summary>
        /// IP del navegador, tal como la ve el servidor (/api/ip)
        /// </summary>
        public static ValueTask<string> GetIpAddress(this IJSRuntime jsRuntime)
        {
            return jsRuntime.InvokeAsync<string>("getIpAddress");
        }

        public static ValueTask InitializeInactivityTimer<T>(this IJSRuntime jsRuntime, DotNetObjectReference<T> componente) where T : class
        {
            return jsRuntime.InvokeVoidAsync("initializeInactivityTimer", componente);
        }
    }
}
