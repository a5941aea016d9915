/*
 * Plain data holder: a boolean result, a position, a message, an entity object, nombreEntidad and
 * camposJoin.
 */
namespace CondicionesLib
{
    public class ResultadoObtenerDatos
    {
        public bool resultado;
        public int posicion;
        public string mensaje;
        public object entidad;
        public string nombreEntidad;
        public string camposJoin;
    }
}
