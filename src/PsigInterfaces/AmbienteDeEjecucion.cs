using PSIGDatos;

namespace PsigInterfaces
{
    /// <summary>
    /// Ambiente de ejecución: entrega el contexto de la base de datos de la empresa, abierto sobre
    /// un archivo SQLite.
    /// </summary>
    public class AmbienteDeEjecucion
    {
        private EmpresaEntities mContextEmpresa;

        public AmbienteDeEjecucion(string pArchivoBaseDatos)
        {
            mContextEmpresa = new EmpresaEntities(pArchivoBaseDatos);
        }

        public EmpresaEntities ContextEmpresa
        {
            get { return mContextEmpresa; }
        }
    }
}
