using System;
using PsigInterfaces;

namespace EntidadesBases
{
    /// <summary>
    /// Concepto de negocio de la factura, que reciben las rutinas de las condiciones.
    /// </summary>
    public class NegocioPSIG
    {
    }

    public static class UtilesRutinas
    {
        /// <summary>
        /// Crea la rutina pNombre de la librería pLibreria (la clase pLibreria.pNombre de un
        /// ensamblado cargado del llamador), con el ambiente, el manejador y el negocio.
        /// </summary>
        public static object GetRutina(string pNombre, AmbienteDeEjecucion pAmbienteDeEjecucion, ManejadorBase pManejador, NegocioPSIG pNegocioPSIG, string pLibreria)
        {
            Type vTipo = FactoryManejadores.GetTipo(pLibreria + "." + pNombre);
            if (vTipo == null)
            {
                throw new Exception("No existe la rutina: " + pNombre + " en la librería: " + pLibreria);
            }
            return Activator.CreateInstance(vTipo, pAmbienteDeEjecucion, pManejador, pNegocioPSIG);
        }
    }
}
