namespace CondicionesLib
{
    /// <summary>
    /// Clase simple para retornar el resultado de la condición.
    /// </summary>
    public class CondResultado
    {
        /// <summary>
        /// 1 when the condition holds (or its syntax is right), 0 when it does not hold, -1 on an
        /// error, which posicion and mensaje then describe.
        /// </summary>
        public int resultado;       //si es diferente de cero hubo error
        public int posicion;        //en qué posición está el error
        public string mensaje;      //descripcion del error
    }
}
