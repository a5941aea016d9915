/*
 * Points Entity Framework 6 at System.Data.SQLite through code-based configuration and defines the
 * company context, with one table per entity class and names left unpluralized. The tables come
 * from schema.sql, so the model here must match that script: the keys and relations declared in
 * OnModelCreating describe existing columns and do not create them. SevenAuthEntities inherits
 * this context, so the system base has the same model.
 */
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Data.SQLite;
using System.Data.SQLite.EF6;

namespace PSIGDatos
{
    /// <summary>
    /// Configuración por código del proveedor SQLite de Entity Framework 6.
    /// </summary>
    public class ConfiguracionSQLite : DbConfiguration
    {
        public ConfiguracionSQLite()
        {
            // Registers the SQLite factories under both invariant names, and then the EF provider
            // services under "System.Data.SQLite", the name a SQLiteConnection reports.
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            SetProviderServices("System.Data.SQLite", (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
        }
    }

    /// <summary>
    /// Contexto de la base de datos de la empresa. Las tablas se llaman como las entidades y la
    /// base se crea con schema.sql, sin inicializador.
    /// </summary>
    [DbConfigurationType(typeof(ConfiguracionSQLite))]
    public class EmpresaEntities : DbContext
    {
        static EmpresaEntities()
        {
            // Runs once, before the first context is created. A null initializer stops EF from
            // creating or checking the base, which schema.sql builds instead.
            Database.SetInitializer<EmpresaEntities>(null);
        }

        /// <summary>
        /// Passing true makes the context own the connection, so disposing the context also closes
        /// and disposes the SQLite connection.
        /// </summary>
        public EmpresaEntities(string pArchivoBaseDatos)
            : base(new SQLiteConnection("Data Source=" + pArchivoBaseDatos), true)
        {
        }

        /// <summary>
        /// Las condiciones se mantienen con SQL directo (Condiciones.EjecutarConsulta...), que el
        /// seguimiento de cambios no ve: se leen sin seguimiento para que cada lectura traiga la fila actual.
        /// </summary>
        public virtual DbQuery<condicion> condicion { get { return Set<condicion>().AsNoTracking(); } }
        public virtual DbSet<condiciones_cab> condiciones_cab { get; set; }
        public virtual DbSet<condiciones_lin> condiciones_lin { get; set; }
        public virtual DbSet<entidadpsig> entidadpsig { get; set; }
        public virtual DbSet<parstk> parstk { get; set; }
        public virtual DbSet<facturas_cabezal> facturas_cabezal { get; set; }
        public virtual DbSet<facturas_enlaces> facturas_enlaces { get; set; }
        public virtual DbSet<facturas_linea> facturas_linea { get; set; }
        public virtual DbSet<creditos_cab> creditos_cab { get; set; }
        public virtual DbSet<creditos_lin> creditos_lin { get; set; }

        protected override void OnModelCreating(DbModelBuilder pModelBuilder)
        {
            // Without this, EF would look for pluralized table names instead of names such as
            // facturas_cabezal.
            pModelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
            pModelBuilder.Entity<condicion>().HasKey(x => x.codigo);
            pModelBuilder.Entity<condiciones_cab>().HasKey(x => x.condicion);
            pModelBuilder.Entity<condiciones_lin>().HasKey(x => new { x.condicion, x.diferenciador, x.fila });
            pModelBuilder.Entity<entidadpsig>().HasKey(x => x.entidad);
            pModelBuilder.Entity<parstk>().HasKey(x => x.codigo);
            // An invoice is keyed by fecha, tipodoc and numero. Its links reuse those three
            // columns as a required foreign key, so each link belongs to exactly one invoice.
            pModelBuilder.Entity<facturas_cabezal>().HasKey(x => new { x.fecha, x.tipodoc, x.numero })
                .HasMany(x => x.facturas_enlaces).WithRequired().HasForeignKey(x => new { x.fecha, x.tipodoc, x.numero });
            pModelBuilder.Entity<facturas_enlaces>().HasKey(x => new { x.fecha, x.tipodoc, x.numero, x.fila });
            // A line adds fila to the invoice key, and its required navigation to the invoice has
            // no collection on the invoice side.
            pModelBuilder.Entity<facturas_linea>().HasKey(x => new { x.fecha, x.tipodoc, x.numero, x.fila })
                .HasRequired(x => x.facturas_cabezal).WithMany().HasForeignKey(x => new { x.fecha, x.tipodoc, x.numero });
            // A credit header has its own key, numerocredito, and points to its invoice through
            // the three invoice-key columns.
            pModelBuilder.Entity<creditos_cab>().HasKey(x => x.numerocredito)
                .HasRequired(x => x.facturas_cabezal).WithMany().HasForeignKey(x => new { x.fecha, x.tipodoc, x.numero });
            // A credit line is keyed by numerocredito and fila and reaches its invoice only
            // through the credit header.
            pModelBuilder.Entity<creditos_lin>().HasKey(x => new { x.numerocredito, x.fila })
                .HasRequired(x => x.creditos_cab).WithMany().HasForeignKey(x => x.numerocredito);
        }
    }
}
