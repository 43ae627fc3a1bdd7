using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using PritaTec.Web.Services;

namespace PritaTec.Web.Authentication
{
    /// <summary>
    /// Lee y guarda la UserSession en el almacenamiento local protegido del navegador y conecta el
    /// circuito actual con su usuario para el seguimiento de usuarios.
    /// </summary>
    public class AuthenticationService
    {
        private const string ClaveSesion = "UserSession";

        private readonly ProtectedLocalStorage _storage;
        private readonly ICircuitUserService _circuitUserService;
        private readonly CircuitHandlerService _circuitHandler;
        private readonly ILogger<AuthenticationService> _logger;

        public AuthenticationService(ProtectedLocalStorage storage, ICircuitUserService circuitUserService, CircuitHandlerService circuitHandler, ILogger<AuthenticationService> logger)
        {
            _storage = storage;
            _circuitUserService = circuitUserService;
            _circuitHandler = circuitHandler;
            _logger = logger;
        }

        /// <summary>
        /// La sesión guardada, o null si no hay ninguna o no se puede leer
        /// </summary>
        public async Task<UserSession> getActualSession()
        {
            try
            {
                var resultado = await _storage.GetAsync<UserSession>(ClaveSesion);
                return resultado.Success ? resultado.Value : null;
            }
            catch (System.Security.Cryptography.CryptographicException ex)
            {
                // Una sesión cifrada con otras llaves no se puede leer: cuenta como sin sesión
                _logger.LogWarning(ex, "Sesión guardada ilegible");
                return null;
            }
        }

        public async Task updateActualSession(UserSession session)
        {
            await _storage.SetAsync(ClaveSesion, session);
        }

        public async Task LimpiarSesion()
        {
            await _storage.DeleteAsync(ClaveSesion);
        }

        public void conectarCircuito(UserSession session)
        {
            _circuitUserService.ConectarUsuario(_circuitHandler.CircuitId, session);
        }
    }
}
