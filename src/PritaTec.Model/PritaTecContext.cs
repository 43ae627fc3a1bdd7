/*
 * Maps the entities to PostgreSQL tables. In OnModelCreating it gives every date column a
 * timestamp type without time zone, adds unique indexes, defines the role–module link table and
 * seeds the starting data. Seeded rows use small fixed ids, and each seeded identity column starts
 * at 100, so generated ids begin above the seeded ones.
 */
using Microsoft.EntityFrameworkCore;
using PritaTec.Model.Models.Auditoria;
using PritaTec.Model.Models.Colaboradores;
using PritaTec.Model.Models.Configuracion.Perfilamiento;

namespace PritaTec.Model
{
    /// <summary>
    /// Contexto de datos (PostgreSQL). El esquema se crea desde este modelo al iniciar, con los datos
    /// semilla de abajo; las tablas sembradas empiezan su identidad después de los ids sembrados.
    /// </summary>
    public class PritaTecContext : DbContext
    {
        public PritaTecContext(DbContextOptions<PritaTecContext> options) : base(options) { }

        public DbSet<Usuario> usuarios { get; set; }
        public DbSet<Rol> roles { get; set; }
        public DbSet<Modulo> modulos { get; set; }
        public DbSet<IpAutorizado> ips_autorizados { get; set; }
        public DbSet<Colaborador> colaboradores { get; set; }
        public DbSet<RegistroAsistencia> registros_asistencia { get; set; }
        public DbSet<AuditoriaLogin> auditoria_login { get; set; }
        public DbSet<AuditoriaEvento> auditoria_eventos { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Las fechas se guardan en hora local, como las usa la aplicación (DateTime.Now).
            foreach (var propiedad in modelBuilder.Model.GetEntityTypes().SelectMany(t => t.GetProperties())
                         .Where(p => p.ClrType == typeof(DateTime) || p.ClrType == typeof(DateTime?)))
            {
                // Covers both DateTime and DateTime?, so the nullable fecha_cierre gets the same
                // column type as fecha_ingreso.
                propiedad.SetColumnType("timestamp without time zone");
            }

            // The database rejects a repeated email, login name, role name or cedula. For the
            // nullable cedula, PostgreSQL allows several rows with null by default.
            modelBuilder.Entity<Usuario>().HasIndex(u => u.email).IsUnique();
            modelBuilder.Entity<Usuario>().HasIndex(u => u.usuario).IsUnique();
            modelBuilder.Entity<Rol>().HasIndex(r => r.nombre_rol).IsUnique();
            modelBuilder.Entity<Colaborador>().HasIndex(c => c.cedula).IsUnique();

            // Many-to-many with no navigation back from Modulo. The seed links role 1 to modules
            // 1, 2, 3 and 5, so those module ids must also exist in the module seed.
            modelBuilder.Entity<Rol>()
                .HasMany(r => r.modulos)
                .WithMany()
                .UsingEntity<Dictionary<string, object>>("rol_modulo",
                    modulo => modulo.HasOne<Modulo>().WithMany().HasForeignKey("id_modulo"),
                    rol => rol.HasOne<Rol>().WithMany().HasForeignKey("id_rol"),
                    relacion => relacion.HasData(
                        new { id_rol = 1L, id_modulo = 1L },
                        new { id_rol = 1L, id_modulo = 2L },
                        new { id_rol = 1L, id_modulo = 3L },
                        new { id_rol = 1L, id_modulo = 5L }));

            #region Datos semilla
            // A fixed value, so the seed data come out the same on every model build and are not
            // seen as changed.
            var fechaSemilla = new DateTime(2026, 1, 1);

            // Seeded ids start at 1, so the identity sequence begins at 100 to keep generated ids
            // above them.
            modelBuilder.Entity<Modulo>().Property(m => m.id_modulo).HasIdentityOptions(startValue: 100);
            modelBuilder.Entity<Modulo>().HasData(
                new Modulo { id_modulo = 1, nombre_modulo = "Perfilamiento" },
                new Modulo { id_modulo = 2, nombre_modulo = "Roles" },
                new Modulo { id_modulo = 3, nombre_modulo = "Usuarios" },
                new Modulo { id_modulo = 5, nombre_modulo = "Gestión de Asistencias" });

            modelBuilder.Entity<Rol>().Property(r => r.id_rol).HasIdentityOptions(startValue: 100);
            modelBuilder.Entity<Rol>().HasData(new Rol { id_rol = 1, nombre_rol = "Administrador", fecha_adicion = fechaSemilla });

            modelBuilder.Entity<Usuario>().Property(u => u.id_usuario).HasIdentityOptions(startValue: 100);
            // The first user, in role 1 with estado 1, which Estado lists as Activo.
            modelBuilder.Entity<Usuario>().HasData(new Usuario
            {
                id_usuario = 1,
                usuario = "admin@contoso.edu",
                email = "admin@contoso.edu",
                nombres = "Administrador",
                apellidos = "Contoso",
                area = "Sistemas",
                cargo = "Administrador",
                estado = 1,
                id_rol = 1,
                fecha_adicion = fechaSemilla
            });

            modelBuilder.Entity<IpAutorizado>().Property(i => i.id_ip).HasIdentityOptions(startValue: 100);
            // Allows the local machine's IPv4 and IPv6 loopback addresses.
            modelBuilder.Entity<IpAutorizado>().HasData(
                new IpAutorizado { id_ip = 1, ip_address = "127.0.0.1", descripcion = "Equipo local (IPv4)" },
                new IpAutorizado { id_ip = 2, ip_address = "::1", descripcion = "Equipo local (IPv6)" });

            modelBuilder.Entity<Colaborador>().Property(c => c.id_colaborador).HasIdentityOptions(startValue: 100);
            // Two sample collaborators whose documents also satisfy the unique cedula index.
            modelBuilder.Entity<Colaborador>().HasData(
                new Colaborador { id_colaborador = 1, cedula = 1001, nombres = "Ana", apellidos = "Gómez", fecha_adicion = fechaSemilla },
                new Colaborador { id_colaborador = 2, cedula = 1002, nombres = "Luis", apellidos = "Pérez", fecha_adicion = fechaSemilla });
            #endregion
        }
    }
}
