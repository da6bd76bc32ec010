using System;

namespace vStock.Common.Services
{
    /// <summary>
    /// Loads a named resource and returns its content as a string.
    /// </summary>
    public interface IResourceService
    {
        /// <summary>
        /// Recupera i dati de una risorsa in base al nome passato
        /// </summary>
        /// <param name="resourceName">Nome risorsa</param>
        /// <returns>Contenuto risorsa</returns>
        String CreateResource(String resourceName);
    }
}
