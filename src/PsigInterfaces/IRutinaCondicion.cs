namespace PsigInterfaces
{
    /// <summary>
    /// Rutina que una condición llama con #NOMBRE: su valor para una entidad, o su texto SQL.
    /// </summary>
    public interface IRutinaCondicion
    {
        object Evaluar(object pEntidad);
        string GetQuery(string pNombreEntidadBase);
    }
}
