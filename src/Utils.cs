/*
 * Converts a condition stored as decision-table rows in condiciones_lin into a condicion record
 * whose stringcondicion is an expression over field names, and looks up existing condicion records
 * by code. GetCondicion7FromCondicion6 finds the table size and has GetInsertConsulta turn every
 * cell into an INSERT text with numbered placeholders. It then has
 * GetConsultaInsertCondicion7ConParametros build the values for those placeholders, and formats
 * and cuts the condition part out of that text. Placeholder values and the base entity come from
 * mapping each field code through UtilesCamposFactura. GetEntidadesBase collects the mapped
 * entities and prunes the mapped codes from the parallel list of full codes. Database reads in
 * this class go through the UnitOfWork built over the constructor's company context, except the
 * size query, which reads that context directly.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using PsigInterfaces;
using PSIGDatos;
using DALUtils;
using PsigUtilidades;

namespace CondicionesLib
{
    public class Utils
    {
        /// <summary>
        /// Created once in the constructor over ContextEmpresa and used by every repository lookup
        /// below.
        /// </summary>
        UnitOfWork mUnitOfWork;
        private AmbienteDeEjecucion mAmbienteDeEjecucion;

        public Utils(AmbienteDeEjecucion pAmbienteDeEjecucion)
        {
            mAmbienteDeEjecucion = pAmbienteDeEjecucion;
            // establece el contexto de datos para la dll de linq
            mUnitOfWork = new UnitOfWork(mAmbienteDeEjecucion.ContextEmpresa);
        }

        /// <summary>
        /// Only tells whether a condicion with this codigo exists; use GetCondicion to obtain it.
        /// </summary>
        public bool ExisteCondicion(string pCodigo)
        {
            return mUnitOfWork.Repository<condicion>().Exist(x => x.codigo == pCodigo);
        }

        /// <summary>
        /// Returns the first condicion whose codigo matches, or null when there is none, so callers
        /// must check for null.
        /// </summary>
        public condicion GetCondicion(string pCodigo) {
            return  mUnitOfWork.Repository<condicion>().Where(x => x.codigo == pCodigo).FirstOrDefault();
        }

        /// <summary>
        /// Builds a new condicion from the legacy rows; the table size is the highest diferenciador
        /// and fila found for the code. Returns null when the code has no rows to convert.
        /// </summary>
        public PSIGDatos.condicion GetCondicion7FromCondicion6(string pCondicion) {
            List<string> ListaCampos = new List<string>();
            List<string> ListaCamposRutina = new List<string>();

            GetEntidadesBase(ListaCampos, ListaCamposRutina);

            List<object> Parametros = new List<object>();

            // Grouping on the single requested code yields at most one row: the largest
            // diferenciador and fila used, which bound the grid GetInsertConsulta scans cell by
            // cell.
            var decisionTable = from p in this.mAmbienteDeEjecucion.ContextEmpresa.condiciones_lin
                                            where p.condicion == pCondicion
                                            group p by p.condicion into g
                                            select new
                                            {
                                                condicion = g.Key,
                                                diferenciador = g.Max(c => c.diferenciador),
                                                fila = g.Max(c => c.fila)
                                            };

            // These stay 0 when the code has no rows, so the table loops do nothing and an empty
            // text comes back.
            int i = 0;
            int j = 0;
            foreach (var decisionTableRow in decisionTable.ToList())
            {
                i = decisionTableRow.diferenciador;
                j = decisionTableRow.fila;
            }

            // Fills ListaCampos and ListaCamposRutina with one entry per cell found, in
            // placeholder order; GetEntidadBase needs these lists below.
            string Condicion = this.GetInsertConsulta(i, j, pCondicion, ListaCampos, ListaCamposRutina);
            // The text is also empty when every cell found has a tipo other than A or N, since
            // such cells add no text.
            if (string.IsNullOrEmpty(Condicion))
            {
                return null;
            }
            // Builds the text again with its own lists and collects the placeholder values: {0}
            // gets the base entity name and {1} onward the fields in cell order. string.Format
            // then also turns the doubled braces of alphanumeric values back into single ones.
            string StringCondicion = string.Format(this.GetConsultaInsertCondicion7ConParametros(i, j, pCondicion, ref Parametros), Parametros.ToArray());

            // The condition string is the fourth value of the INSERT; the split on the quotes around
            // the commas between values stops there, so commas inside the code or the condition stay.
            var cond7 = StringCondicion.Split(new string[] { "','" }, 4, StringSplitOptions.None)[3];

            // The description comes from the matching condiciones_cab header when one exists;
            // otherwise the code itself is used.
            PSIGDatos.condiciones_cab cond = mUnitOfWork.Repository<condiciones_cab>().Where(c => c.condicion == pCondicion).FirstOrDefault();
            // cond7 ends with the '); that closes the INSERT, so its last three characters are cut
            // and doubled quotes become single: (x == ''A'')'); gives (x == 'A'). GetEntidadBase
            // reuses the lists filled above and may throw on a mix of line entities.
            PSIGDatos.condicion ret = new PSIGDatos.condicion()
            {
                codigo = pCondicion,
                descripcion = cond!=null?cond.descripcion:pCondicion,
                entidadbase = this.GetEntidadBase(ListaCampos, ListaCamposRutina, Condicion),
                stringcondicion = cond7.Substring(0,cond7.Length-3).Replace("''", "'")
            };
            return ret;
        }

        /// <summary>
        /// Returns the same INSERT text as GetInsertConsulta and appends one value per placeholder
        /// to pParametros, base entity name first. In the four entity branches, each field then
        /// gets its mapped name, a path to it from the base entity, or # plus its full code when it
        /// has no mapping. Mapped fields of entities the base cannot reach throw, with the text in
        /// the message.
        /// </summary>
        public string GetConsultaInsertCondicion7ConParametros(int pCantDiferenciadores, int pCantFilas, string pCondicion, ref List<object> pParametros)
        {
            List<string> ListaCampos = new List<string>();
            List<string> ListaCamposRutina = new List<string>();

            string consulta = GetInsertConsulta(pCantDiferenciadores, pCantFilas, pCondicion, ListaCampos, ListaCamposRutina);
            // GetEntidadesBase also removes the mapped codes from ListaCamposRutina, leaving only
            // the unmapped ones in their original order; the pos counters below rely on that to
            // pair each unmapped field with its full code.
            List<string> Entidades = this.GetEntidadesBase(ListaCampos, ListaCamposRutina);

            // A condition may not mix credit lines with invoice lines; GetEntidadBase runs the
            // same check.
            if (Entidades.Contains("creditos_lin") && Entidades.Contains("facturas_linea")) {
                // Error.
                throw new Exception("Hay una condición incorrecta. La misma es la siguiente:" + Environment.NewLine + consulta);
            }

            // The branches are tried in the same order as in GetEntidadBase, so the first value
            // added here names the same entity that is stored as entidadbase.
            if (Entidades.Contains("facturas_linea") || Entidades.Contains("virtual_linea")) {
                int pos = 0;
                pParametros.Add("facturas_linea");
                foreach (var campo in ListaCampos) {                    
                    Tuple<string, string> nombreCampoRutinaCampoBase = null;
                    bool isCampoBaseOConversion = GetConversionCampoCondicionPsig6Psig7(campo, out nombreCampoRutinaCampoBase);
                    if (isCampoBaseOConversion) {
                        if (nombreCampoRutinaCampoBase.Item1.Equals("facturas_linea") || Entidades.Contains("virtual_linea")) {
                            pParametros.Add(nombreCampoRutinaCampoBase.Item2);
                        }else if( nombreCampoRutinaCampoBase.Item1.Equals("virtual_cabezal") || nombreCampoRutinaCampoBase.Item1.Equals("facturas_cabezal") ){
                            // From an invoice line, header fields are reached through the
                            // facturas_cabezal() navigation, as in [facturas_cabezal()].name.
                            pParametros.Add("[" + "facturas_cabezal()" + "]." + nombreCampoRutinaCampoBase.Item2);
                        }else {                            
                                                        // Error.
                            throw new Exception("Hay una condición incorrecta. La misma es la siguiente:" + Environment.NewLine + consulta);
                        }
                    } else {
                        // pos advances only on unmapped fields, matching the pruned
                        // ListaCamposRutina entry by entry.
                        pParametros.Add("#" + ListaCamposRutina[pos]);
                        pos++;
                    }                    
                }
                return consulta;
            }
            else if (Entidades.Contains("facturas_enlaces") && !ListaCampos.Contains("E1") && !ListaCampos.Contains("E2") && !ListaCampos.Contains("E3"))
            {
                // Taken only when no field code is E1, E2 or E3; those codes send the condition to
                // the facturas_cabezal branch instead.
                int pos = 0;
                pParametros.Add("facturas_enlaces");
                foreach (var campo in ListaCampos)
                {
                    Tuple<string, string> nombreCampoRutinaCampoBase = null;
                    bool isCampoBaseOConversion = GetConversionCampoCondicionPsig6Psig7(campo, out nombreCampoRutinaCampoBase);
                    if (isCampoBaseOConversion) {
                        if (nombreCampoRutinaCampoBase.Item1.Equals("facturas_enlaces")) {
                            pParametros.Add(nombreCampoRutinaCampoBase.Item2);
                        }else if( nombreCampoRutinaCampoBase.Item1.Equals("virtual_cabezal") || nombreCampoRutinaCampoBase.Item1.Equals("facturas_cabezal") ){
                            pParametros.Add("[" + "facturas_cabezal()" + "]." + nombreCampoRutinaCampoBase.Item2);
                        }else {                            
                                                        // Error.
                            throw new Exception("Hay una condición incorrecta. La misma es la siguiente:" + Environment.NewLine + consulta);
                        }
                    } else {
                        pParametros.Add("#" + ListaCamposRutina[pos]);
                        pos++;
                    }
                }
                return consulta;
            }
            else if (Entidades.Contains("creditos_lin"))
            {
                int pos = 0;
                pParametros.Add("creditos_lin");
                foreach (var campo in ListaCampos)
                {
                    Tuple<string, string> nombreCampoRutinaCampoBase = null;
                    bool isCampoBaseOConversion = GetConversionCampoCondicionPsig6Psig7(campo, out nombreCampoRutinaCampoBase);
                    if (isCampoBaseOConversion) {
                        if (nombreCampoRutinaCampoBase.Item1.Equals("creditos_lin")) {
                            pParametros.Add(nombreCampoRutinaCampoBase.Item2);
                        }else if( nombreCampoRutinaCampoBase.Item1.Equals("virtual_cabezal") || nombreCampoRutinaCampoBase.Item1.Equals("facturas_cabezal") ){
                            // From a credit line the header is two steps away, through
                            // creditos_cab() and then facturas_cabezal().
                            pParametros.Add("[" + "creditos_cab()" + "]." + "[" + "facturas_cabezal()" + "]." + nombreCampoRutinaCampoBase.Item2);
                        }else {                            
                            // Error.
                            throw new Exception("Hay una condición incorrecta. La misma es la siguiente:" + Environment.NewLine + consulta);
                        }
                    } else {
                        pParametros.Add("#" + ListaCamposRutina[pos]);
                        pos++;
                    }
                }
                return consulta;
            }
            else if (Entidades.Contains("facturas_cabezal") || Entidades.Contains("virtual_cabezal") || ListaCampos.Contains("E1") || ListaCampos.Contains("E2") || ListaCampos.Contains("E3") )
            {
                // Also chosen for E1, E2 or E3 codes even when no field maps to a header entity;
                // line fields cannot be reached from here and throw.
                int pos = 0;
                pParametros.Add("facturas_cabezal");
                foreach (var campo in ListaCampos)
                {
                    Tuple<string, string> nombreCampoRutinaCampoBase = null;
                    bool isCampoBaseOConversion = GetConversionCampoCondicionPsig6Psig7(campo, out nombreCampoRutinaCampoBase);
                    if (isCampoBaseOConversion) {
                        if (nombreCampoRutinaCampoBase.Item1.Equals("virtual_cabezal") || nombreCampoRutinaCampoBase.Item1.Equals("facturas_cabezal") ){
                            pParametros.Add(nombreCampoRutinaCampoBase.Item2);
                        }else if( nombreCampoRutinaCampoBase.Item1.Equals("facturas_enlaces") ){
                            // Enlaces fields are taken from the facturas_enlaces row selected by
                            // fila=1.
                            pParametros.Add("[" + "facturas_enlaces(fila=1)" + "]." + nombreCampoRutinaCampoBase.Item2);
                        } else if(nombreCampoRutinaCampoBase.Item1.Equals("facturas_linea") || Entidades.Contains("virtual_linea")){                            
                                                        // Error.
                            throw new Exception("Hay una condición incorrecta. La misma es la siguiente:" + Environment.NewLine + consulta);
                        }
                        else {                            
                                                        // Error.
                            throw new Exception("Hay una condición incorrecta. La misma es la siguiente:" + Environment.NewLine + consulta);
                        }
                    } else {
                        pParametros.Add("#" + ListaCamposRutina[pos]);
                        pos++;
                    }                    
                }
                return consulta;
            }
        
            // With no listed entity, {0} gets null, which string.Format writes as an empty string,
            // and each code left in ListaCamposRutina fills the next placeholder in order.
            pParametros.Add(null);
            foreach (var campo in ListaCamposRutina) {                
                pParametros.Add("#" + campo);
            }
            return consulta;
        }

        /// <summary>
        /// Scans the grid diferenciador by diferenciador, fila within each, and builds an INSERT
        /// whose fourth value is the condition: cells of one diferenciador are joined by
        /// &amp;&amp;, diferenciadores by ||. Example, ignoring spaces: cells (1,1) tipo N, S, =, 5
        /// and (1,2) tipo A, N, =, X and (2,1) tipo N, S, &gt;, 0 give ({1} == 5.00) &amp;&amp;
        /// ({2} != ''X'') || ({3} &gt; 0.00) inside VALUES ('C','C','{0}','...');.
        /// </summary>
        private string GetInsertConsulta(int pCantDiferenciadores, int pCantFilas, string pCondicion, List<string> pListaCampos, List<string> pListaCamposRutina) {
            string consulta="";
            int cantCampos = 0;
            for (int i = 1; i <= pCantDiferenciadores; i++)
            {
                // This is the placeholder count before this diferenciador; the first cell found in
                // it is the one that brings cantCampos to this plus one.
                int vCamposAntesDelDiferenciador = cantCampos;
                for (int j = 1; j <= pCantFilas; j++)
                {
                    // One query per cell; missing cells are skipped and take no placeholder, so
                    // placeholder numbers follow the cells found, not the grid positions.
                    var decisionTableRow = mUnitOfWork.Repository<PSIGDatos.condiciones_lin>().
                        Where(c => c.condicion == pCondicion && c.diferenciador == i && c.fila == j).FirstOrDefault();

                    string comparador = "";

                    if (decisionTableRow != null)
                    {
                        // comp1 S keeps comp2 as it is, while N negates it, so N< becomes >= and
                        // N> becomes <=. Any other comp1 or comp2 leaves the comparator empty.
                        if (decisionTableRow.comp1 == "S")
                        {
                            if (decisionTableRow.comp2 == "=")
                            {
                                comparador = " == ";
                            }
                            else if (decisionTableRow.comp2 == "<")
                            {
                                comparador = " < ";
                            }
                            else if (decisionTableRow.comp2 == ">")
                            {
                                comparador = " > ";
                            }
                        } else if (decisionTableRow.comp1 == "N")
                        {
                            if (decisionTableRow.comp2 == "=")
                            {
                                comparador = " != ";
                            }
                            else if (decisionTableRow.comp2 == "<")
                            {
                                comparador = " >= ";
                            }
                            else if (decisionTableRow.comp2 == ">")
                            {
                                comparador = " <= ";
                            }
                        }

                        // Placeholders start at {1}, since {0} is left for the base entity name.
                        cantCampos++;                            
                        
                        // Both lists get one entry per cell at the same index, the full code here;
                        // a code shorter than 4 characters makes the Substring calls below throw.
                        pListaCamposRutina.Add(decisionTableRow.campo);

                        // Field codes are read from position 4 on; for the CRE0 family, suffixes
                        // 01 to 07 map to P1 to P7 and any other suffix is kept as it is.
                        if (decisionTableRow.campo.Contains("CRE0"))
                        {
                            if (decisionTableRow.campo.Substring(4) == "01")
                            {
                                pListaCampos.Add("P1");
                            }
                            else if (decisionTableRow.campo.Substring(4) == "02")
                            {
                                pListaCampos.Add("P2");
                            }
                            else if (decisionTableRow.campo.Substring(4) == "03")
                            {
                                pListaCampos.Add("P3");
                            }
                            else if (decisionTableRow.campo.Substring(4) == "04")
                            {
                                pListaCampos.Add("P4");
                            }
                            else if (decisionTableRow.campo.Substring(4) == "05")
                            {
                                pListaCampos.Add("P5");
                            }
                            else if (decisionTableRow.campo.Substring(4) == "06")
                            {
                                pListaCampos.Add("P6");
                            }
                            else if (decisionTableRow.campo.Substring(4) == "07")
                            {
                                pListaCampos.Add("P7");
                            }
                            else
                            {
                                pListaCampos.Add(decisionTableRow.campo.Substring(4));
                            }
                        }
                        else {
                            pListaCampos.Add(decisionTableRow.campo.Substring(4));                                
                        }

                        // The first cell found opens the INSERT, and the first one of each later
                        // diferenciador opens its group with ||, whichever fila they are in.
                        if (string.IsNullOrEmpty(consulta))
                        {
                            // A values are wrapped in doubled quotes to sit inside the quoted SQL
                            // value, with braces doubled so string.Format keeps them; a null
                            // valoralfa leaves nothing between the quotes.
                            if (decisionTableRow.tipo == "A")
                            {
                                consulta += "INSERT into Condicion (Codigo,Descripcion,EntidadBase,StringCondicion) VALUES ('" +
                                pCondicion + "','" + pCondicion + "','{0}','({" + cantCampos + "} " + comparador + " ''" + decisionTableRow.valoralfa?.Replace("{", "{{").Replace("}", "}}") + "'')";
                            }
                            else if (decisionTableRow.tipo == "N")
                            {
                                // N values use two decimals and the invariant culture, so 5
                                // becomes 5.00 whatever the server culture is.
                                consulta += "INSERT into Condicion (Codigo,Descripcion,EntidadBase,StringCondicion) VALUES ('" +
                                pCondicion + "','" + pCondicion + "','{0}','({" + cantCampos + "} " + comparador + " " + decisionTableRow.valornume.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + ")";
                            }
                        }
                        else if (cantCampos == vCamposAntesDelDiferenciador + 1)
                        {
                            if (decisionTableRow.tipo == "A")
                            {
                                consulta += " || ({" + cantCampos + "} " + comparador + " ''" + decisionTableRow.valoralfa?.Replace("{", "{{").Replace("}", "}}") + "'')";
                            }
                            else if (decisionTableRow.tipo == "N")
                            {
                                consulta += " || ({" + cantCampos + "} " + comparador + " " + decisionTableRow.valornume.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + ")";
                            }
                        } else {
                            // Further cells of the same diferenciador are ANDed to the group.
                            // Cells whose tipo is neither A nor N still use a placeholder number
                            // and list entries, but add no text.
                            if (decisionTableRow.tipo == "A")
                            {
                                consulta += " && ({" + cantCampos + "} " + comparador + " ''" + decisionTableRow.valoralfa?.Replace("{", "{{").Replace("}", "}}") + "'')";
                            }
                            else if (decisionTableRow.tipo == "N")
                            {
                                consulta += " && ({" + cantCampos + "} " + comparador + " " + decisionTableRow.valornume.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + ")";
                            }   
                        }                            
                    }
                }
            }                
            // The closing '); ends both the quoted condition and the statement; with no cells the
            // result stays empty, which GetCondicion7FromCondicion6 turns into null.
            if (!string.IsNullOrEmpty(consulta))
            {
                consulta += "');";                
            }
            
            return consulta;
        }

        /// <summary>
        /// Picks the entity stored as entidadbase: any invoice line field wins, then enlaces unless
        /// E1, E2 or E3 appear, then credit lines, then header; it returns null when none applies.
        /// Throws on a mix of credit and invoice lines, quoting pConsulta, and prunes
        /// pListaCamposRutina through GetEntidadesBase.
        /// </summary>
        private string GetEntidadBase(List<string> pListaCampos, List<string> pListaCamposRutina, string pConsulta)
        {
            List<string> Entidades = this.GetEntidadesBase(pListaCampos, pListaCamposRutina);

            if (Entidades.Contains("creditos_lin") && Entidades.Contains("facturas_linea")) {
                // Error.
                throw new Exception("Hay una condición incorrecta. La misma es la siguiente:" + Environment.NewLine + pConsulta);
            }

            if (Entidades.Contains("facturas_linea") || Entidades.Contains("virtual_linea")) {
                return "facturas_linea";
            }else if (Entidades.Contains("facturas_enlaces") && !pListaCampos.Contains("E1") && !pListaCampos.Contains("E2") && !pListaCampos.Contains("E3"))
            {
                return "facturas_enlaces";
            }
            else if (Entidades.Contains("creditos_lin"))
            {
                return "creditos_lin";
            }
            else if (Entidades.Contains("facturas_cabezal") || Entidades.Contains("virtual_cabezal") || pListaCampos.Contains("E1") || pListaCampos.Contains("E2") || pListaCampos.Contains("E3") 
                )
            {
                return "facturas_cabezal";
            }
            return null;
        }

        /// <summary>
        /// Delegates to UtilesCamposFactura; callers use Item1 of the result as the entity name and
        /// Item2 as the field name, and read it only when true is returned.
        /// </summary>
        private bool GetConversionCampoCondicionPsig6Psig7(string pNombreCampo, out Tuple<string, string> pValor)
        {
            return UtilesCamposFactura.GetConversionCampoPsig6Psig7(pNombreCampo, out pValor);
        }

        /// <summary>
        /// Returns the entity of each mapped field, duplicates kept, and removes those fields from
        /// pListaCamposRutina. Both lists must be parallel, as GetInsertConsulta fills them, and a
        /// filled pair may be pruned only once, since a second pass removes the wrong entries.
        /// </summary>
        private List<string> GetEntidadesBase(List<string> pListaCampos, List<string> pListaCamposRutina)
        {            
            List<string> Entidades = new List<string>();
            int pos = 0;
            foreach (var campo in pListaCampos)
            {
                Tuple<string, string> nombreCampoRutinaCampoBase = null;
                if (GetConversionCampoCondicionPsig6Psig7(campo, out nombreCampoRutinaCampoBase))
                {
                    Entidades.Add(nombreCampoRutinaCampoBase.Item1);
                    // RemoveAt shifts later entries down, so pos stays put after a removal; for
                    // example, fields a, b, c with only b mapped leave the list of full codes as
                    // a, c.
                    pListaCamposRutina.RemoveAt(pos);
                }
                else {
                    pos++;
                }
            }
            return Entidades;
        }
    }
}
