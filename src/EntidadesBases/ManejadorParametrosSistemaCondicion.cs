using System.Linq;
using PsigInterfaces;
using PSIGDatos;

namespace EntidadesBases
{
    /// <summary>
    /// Los parámetros del sistema que una condición lee con [ParametrosSistema()]: sus propiedades
    /// públicas, tomadas de parstk.
    /// </summary>
    public class ManejadorParametrosSistemaCondicion : ManejadorBase
    {
        private parstk mParametrosStock;

        public ManejadorParametrosSistemaCondicion(AmbienteDeEjecucion pAmbienteDeEjecucion) : base(pAmbienteDeEjecucion)
        {
            mParametrosStock = pAmbienteDeEjecucion.ContextEmpresa.parstk.FirstOrDefault();
        }

        public int caractfami
        {
            get { return mParametrosStock.caractfami; }
        }

        public int caractgrupo
        {
            get { return mParametrosStock.caractgrupo; }
        }

        public int caractsubgrupo
        {
            get { return mParametrosStock.caractsubgrupo; }
        }
    }
}
