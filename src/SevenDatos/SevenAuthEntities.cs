using System.Data.Entity;
using PSIGDatos;

namespace SevenDatos
{
    /// <summary>
    /// Contexto de la base de datos del sistema, con las mismas tablas que la de la empresa.
    /// </summary>
    [DbConfigurationType(typeof(ConfiguracionSQLite))]
    public class SevenAuthEntities : EmpresaEntities
    {
        static SevenAuthEntities()
        {
            Database.SetInitializer<SevenAuthEntities>(null);
        }

        public SevenAuthEntities(string pArchivoBaseDatos) : base(pArchivoBaseDatos)
        {
        }
    }
}
