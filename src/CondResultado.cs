namespace CondicionesLib
{
    /// <summary>
    /// Clase simple para retornar el resultado de la condición.
    /// </summary>
    public class CondResultado
    {
        /// <summary>
        /// Zero means success; any other value marks an error, and posicion and mensaje then
        /// describe it.
        /// </summary>
        public int resultado;       //si es diferente de cero hubo error
        public int posicion;        //en qué posición está el error
        public string mensaje;      //descripcion del error
    }
}
