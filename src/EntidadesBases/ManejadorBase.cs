using System;
using System.Linq;
using PsigInterfaces;

namespace EntidadesBases
{
    /// <summary>
    /// Base de los manejadores: trabajan sobre el contexto de la empresa de su ambiente.
    /// </summary>
    public abstract class ManejadorBase
    {
        protected AmbienteDeEjecucion mAmbienteDeEjecucion;

        protected ManejadorBase(AmbienteDeEjecucion pAmbienteDeEjecucion)
        {
            mAmbienteDeEjecucion = pAmbienteDeEjecucion;
        }
    }

    public static class FactoryManejadores
    {
        /// <summary>
        /// Crea el manejador de nombre completo pClase (UtilesGral.GetManejadorClass) para el ambiente.
        /// </summary>
        public static ManejadorBase GetManejador(AmbienteDeEjecucion pAmbienteDeEjecucion, string pClase, bool pSoloLectura)
        {
            Type vTipo = GetTipo(pClase);
            if (vTipo == null)
            {
                throw new Exception("No existe el manejador: " + pClase);
            }
            return (ManejadorBase)Activator.CreateInstance(vTipo, pAmbienteDeEjecucion);
        }

        /// <summary>
        /// Busca la clase de nombre completo pNombreCompleto entre los ensamblados cargados.
        /// </summary>
        internal static Type GetTipo(string pNombreCompleto)
        {
            return AppDomain.CurrentDomain.GetAssemblies().Select(x => x.GetType(pNombreCompleto)).FirstOrDefault(x => x != null);
        }
    }
}
