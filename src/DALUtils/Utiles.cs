using System;
using PSIGDatos;

namespace DALUtils
{
    public static class Utiles
    {
        /// <summary>
        /// La clase de la entidad de una tabla de la empresa (se llaman igual), o null.
        /// </summary>
        public static Type GetTipoEntidad(string pNombreTabla)
        {
            return typeof(EmpresaEntities).Assembly.GetType("PSIGDatos." + pNombreTabla);
        }
    }
}
