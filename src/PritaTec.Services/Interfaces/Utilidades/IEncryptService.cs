namespace PritaTec.Services.Interfaces.Utilidades
{
    public interface IEncryptService
    {
        /// <summary>
        /// Cifra los parámetros en un texto que cabe en un segmento de la URL
        /// </summary>
        string encriptarParametros(Dictionary<string, string> parametros);
        /// <summary>
        /// Inverso de encriptarParametros; lanza una excepción si el texto no es válido
        /// </summary>
        Dictionary<string, string> desencriptarParametros(string parametros);
    }
}
