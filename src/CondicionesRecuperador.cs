/*
 * Implements ICondiciones by creating a new Condiciones on each call and passing the condition
 * code, base entity alias and execution environment straight to its GetWhereCondicion.
 */
using System.Data.Entity;
using PsigInterfaces;
using DALUtils;
using PSIGDatos;
using PsigUtilidades;
using Newtonsoft.Json;

namespace CondicionesLib
{
    public class CondicionesRecuperador : PsigInterfaces.ICondiciones
    {
        public string GetWhereCondicion(string pCodigoCondicion, string pAliasEntidadBase, AmbienteDeEjecucion pAmbienteDeEjecucion)
        {
            Condiciones cond = new Condiciones();
            return cond.GetWhereCondicion(pCodigoCondicion, pAliasEntidadBase, pAmbienteDeEjecucion);
        }
    }
}
