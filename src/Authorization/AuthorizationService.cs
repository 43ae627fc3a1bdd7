/*
 * Loads every role with its modules the first time roles is read, using a short-lived context and
 * no change tracking, and then keeps that list for as long as this instance lives.
 */
using Microsoft.EntityFrameworkCore;
using PritaTec.Model;
using PritaTec.Model.Models.Configuracion.Perfilamiento;

namespace PritaTec.Web.Authorization
{
    /// <summary>
    /// Roles con sus módulos, consultados una vez por circuito.
    /// </summary>
    public class AuthorizationService
    {
        private readonly IDbContextFactory<PritaTecContext> _contextFactory;
        private List<Rol> _roles;

        public AuthorizationService(IDbContextFactory<PritaTecContext> contextFactory)
        {
            _contextFactory = contextFactory;
        }

        public List<Rol> roles
        {
            get
            {
                // Later reads return the same cached list without a query, so role changes made
                // after the first read are not seen by this instance.
                if (_roles == null)
                {
                    using var context = _contextFactory.CreateDbContext();
                    _roles = context.roles.Include(r => r.modulos).AsNoTracking().ToList();
                }
                return _roles;
            }
        }
    }
}
