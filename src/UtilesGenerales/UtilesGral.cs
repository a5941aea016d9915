namespace UtilesGenerales
{
    public static class UtilesGral
    {
        /// <summary>
        /// El nombre completo de la clase de manejador que crea EntidadesBases.FactoryManejadores.
        /// </summary>
        public static string GetManejadorClass(string pNombre)
        {
            return "EntidadesBases." + pNombre;
        }
    }
}
