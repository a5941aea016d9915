namespace PsigInterfaces
{
    /// <summary>
    /// Contrato con el que otros programas piden el texto WHERE de una condición guardada.
    /// </summary>
    public interface ICondiciones
    {
        string GetWhereCondicion(string pCodigoCondicion, string pAliasEntidadBase, AmbienteDeEjecucion pAmbienteDeEjecucion);
    }
}
