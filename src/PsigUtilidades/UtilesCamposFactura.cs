/*
 * Translates the field codes of old conditions into the entity and property that a new condition
 * uses. The table is static, built once and only read, so every caller sees the same fixed
 * mapping. Two of its target entities, virtual_cabezal and virtual_linea, are not entity classes
 * in PSIGDatos.
 */
using System;
using System.Collections.Generic;

namespace PsigUtilidades
{
    public static class UtilesCamposFactura
    {
        /* Código de campo de las condiciones viejas (lo que sigue al prefijo de 4 letras) -> entidad y campo */
        private static readonly Dictionary<string, Tuple<string, string>> mConversiones = new Dictionary<string, Tuple<string, string>>()
        {
            { "MON", Tuple.Create("facturas_cabezal", "moneda") },
            { "TOT", Tuple.Create("facturas_cabezal", "total") },
            { "VEN", Tuple.Create("facturas_cabezal", "vendedor") },
            { "CLI", Tuple.Create("virtual_cabezal", "cliente") },
            { "FAM", Tuple.Create("facturas_linea", "familia") },
            { "RUB", Tuple.Create("facturas_linea", "rubro") },
            { "IMP", Tuple.Create("facturas_linea", "importe") },
            { "CAN", Tuple.Create("virtual_linea", "cantidad") },
            { "E1", Tuple.Create("facturas_enlaces", "tipodocrel") },
            { "E2", Tuple.Create("facturas_enlaces", "numerorel") },
            { "E3", Tuple.Create("facturas_enlaces", "fecharel") },
            { "P1", Tuple.Create("creditos_lin", "concepto") },
            { "P2", Tuple.Create("creditos_lin", "importe") },
            { "P3", Tuple.Create("creditos_lin", "moneda") },
            { "P4", Tuple.Create("creditos_lin", "cuotas") },
            { "P5", Tuple.Create("creditos_lin", "tasa") },
            { "P6", Tuple.Create("creditos_lin", "plazo") },
            { "P7", Tuple.Create("creditos_lin", "fechavto") }
        };

        /// <summary>
        /// TryGetValue uses the dictionary's default case-sensitive comparer. An unknown code
        /// returns false with a null out value. "MON" gives (facturas_cabezal, moneda), while the
        /// full code "CAB_MON" is not found, so the caller must strip the prefix first.
        /// </summary>
        public static bool GetConversionCampoPsig6Psig7(string pCodigo, out Tuple<string, string> pEntidadYCampo)
        {
            return mConversiones.TryGetValue(pCodigo, out pEntidadYCampo);
        }
    }
}
