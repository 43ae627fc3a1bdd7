/*
 * Protects navigation parameters so they can travel in a URL. encriptarParametros serializes the
 * dictionary to UTF-8 JSON, protects the bytes with a purpose-bound protector and
 * Base64Url-encodes the result. desencriptarParametros undoes these steps in reverse order.
 * Unprotect throws on text that was altered or was not produced under the same purpose and key
 * ring.
 */
using System.Text.Json;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.WebUtilities;
using PritaTec.Services.Interfaces.Utilidades;

namespace PritaTec.Services.Utilidades
{
    /// <summary>
    /// Cifra parámetros de navegación con ASP.NET Data Protection y los codifica en Base64 URL.
    /// </summary>
    public class EncryptService : IEncryptService
    {
        private readonly IDataProtector _protector;

        public EncryptService(IDataProtectionProvider dataProtectionProvider)
        {
            // The purpose string isolates these payloads: text protected under any other purpose
            // cannot be unprotected here.
            _protector = dataProtectionProvider.CreateProtector("PritaTec.Parametros");
        }

        public string encriptarParametros(Dictionary<string, string> parametros)
        {
            byte[] datos = JsonSerializer.SerializeToUtf8Bytes(parametros);
            return WebEncoders.Base64UrlEncode(_protector.Protect(datos));
        }

        public Dictionary<string, string> desencriptarParametros(string parametros)
        {
            byte[] datos = _protector.Unprotect(WebEncoders.Base64UrlDecode(parametros));
            return JsonSerializer.Deserialize<Dictionary<string, string>>(datos);
        }
    }
}
