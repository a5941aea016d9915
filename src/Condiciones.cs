/*
 * Parses, checks and evaluates condition strings against an entity, and can also turn them into
 * SQL where fragments. A condition is a chain of comparisons joined by && and ||. Sintaxis, the
 * Evaluar overloads and GetWhereCondicion all reach ParsearYEvaluarCondicion, each with its own
 * mix of flags: evaluate against a live object, check syntax against the entity metadata in
 * entidadpsig, or build query text. That method splits the text, recurses on parenthesized ||
 * groups, follows bracketed relations through ObtenerDatos, expands special operands (family
 * codes, datoaux, servicio, #rutinas, stored condition codes) and hands each remaining comparison
 * to an ExpressionEvaluator CompiledExpression. SetAmbienteDeEjecucion must run first on any path
 * that reads the database or stored conditions, because it sets the context and helper those paths
 * use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic;
using System.Reflection;
using PSIGDatos;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data;
using System.Runtime.CompilerServices;
using EntidadesBases;
using DALUtils;
using Newtonsoft.Json;
using GenericClases;
using System.Collections;
using System.Globalization;
using ExpressionEvaluator;
using PsigInterfaces;
using UtilesGenerales;
using SevenDatos;

namespace CondicionesLib
{
    /// <summary>
    /// Each call overwrites the instance fields below. What one call returns can therefore depend
    /// on the context, original entity and rutina dependencies that an earlier call on the same
    /// instance left in them.
    /// </summary>
    public class Condiciones
    {
        /// <summary>
        /// Root entity of the current Evaluar call. When a property holds the code of another
        /// stored condition, that condition is evaluated against this object instead of the nested
        /// entity being visited.
        /// </summary>
        private Object mEntidadBaseOriginal;
        /// <summary>
        /// Company context. It is set only through SetAmbienteDeEjecucion, which GetWhereCondicion
        /// and the code-based Evaluar also call. Condition lookups, metadata reads, relation
        /// queries and rutina loading all go through it.
        /// </summary>
        private AmbienteDeEjecucion mAmbienteDeEjecucion;
        /// <summary>
        /// Optional system context, set only by the Evaluar overload that receives it and never
        /// cleared. While non-null, table scans and relation queries use it instead of
        /// ContextEmpresa.
        /// </summary>
        private SevenAuthEntities mContextoSistema;
        /// <summary>
        /// Condition lookup helper built from the context in SetAmbienteDeEjecucion.
        /// ParsearYEvaluarCondicion asks it, on every simple comparison, whether the left operand
        /// is a stored condition code.
        /// </summary>
        private Utils mUtilsCond;
        /// <summary>
        /// Manejador handed to rutinas. If it is still null when a rutina is first needed,
        /// GetRutinaCondicion creates a ManejadorFactura and keeps it for later calls.
        /// </summary>
        private ManejadorBase mManejador;
        /// <summary>
        /// Business concept passed to rutinas. When the constructor does not supply it, it is
        /// filled from the manejador's GetConceptoFactura on first use.
        /// </summary>
        private NegocioPSIG mNegocioPSIG;
        /// <summary>
        /// Library that rutinas are loaded from. It defaults to DALRutinasFactura when null or
        /// empty at the time a rutina is loaded.
        /// </summary>
        private string mLibreria;



        /// <summary>
        /// Leaves the rutina dependencies null, so GetRutinaCondicion builds its defaults on first
        /// use. The context still has to be given through SetAmbienteDeEjecucion.
        /// </summary>
        public Condiciones() { }

        /// <summary>
        /// Supplies the manejador, business concept and library used to load #rutinas, so
        /// GetRutinaCondicion does not create its defaults.
        /// </summary>
        public Condiciones(ManejadorBase pManejador, NegocioPSIG pNegocioPSIG, string pLibreria)
        {
            this.mManejador = pManejador;
            this.mNegocioPSIG = pNegocioPSIG;
            this.mLibreria = pLibreria;
        }

        /* Metodo para svalidar solo la sintaxis de la condicion */
        public CondResultado Sintaxis(string pCondicion, Object pEntidadBase, string pNombreEntidad)
        {
            /* Le pasamos false de lo contrario solo va a validar sintaxis al encontrar la primera validacion true y no va a iterar todas las condiciones correctamente. Y por el mismo motivo pasamos mEntidadBaseOriginal como pEntidadBase y pNombreEntidad como mNombreEntidadBaseOriginal */
            return ParsearYEvaluarCondicion(pCondicion, pEntidadBase, pNombreEntidad, false, 0, true, false, true, false, null, null, null);
        }

        /// <summary>
        /// Turns the stored condition with the given code into a SQL boolean fragment whose fields
        /// are qualified with pAliasEntidadBase. It throws when the code is unknown or empty, or
        /// when the condition does not parse.
        /// </summary>
        public string GetWhereCondicion(string pCodigoCondicion, string pAliasEntidadBase, AmbienteDeEjecucion pAmbienteDeEjecucion)
        {
            // Must come before GetQueryCondicion, which reads the condition through the mUtilsCond
            // created here.
            SetAmbienteDeEjecucion(pAmbienteDeEjecucion);
            return GetQueryCondicion(pCodigoCondicion, pAliasEntidadBase);
        }

        /* Metodo para validar sintaxis y evaluar todas las condiciones que estan en la condicion para probarlas con esa entidad */
        public CondResultado Evaluar(AmbienteDeEjecucion pAmbienteDeEjecucion, string pCodigoCondicion, Object pEntidadBase)
        {
            /* Le damos al contextoempresa el contexto correspondiente */
            SetAmbienteDeEjecucion(pAmbienteDeEjecucion);
            // Looks the code up in the company condicion table. FirstOrDefault gives null for an
            // unknown code.
            condicion vCond = mAmbienteDeEjecucion.ContextEmpresa.condicion.Where(cond => cond.codigo == pCodigoCondicion).FirstOrDefault();
            // Kept so that nested stored conditions referenced through a property are evaluated
            // against this root object.
            mEntidadBaseOriginal = pEntidadBase;
            if (vCond != null)
            {
                // Evaluates the stored text with its own entidadbase name. That name is checked
                // against the object's type name before anything else runs.
                return Evaluar(vCond.stringcondicion, pEntidadBase, vCond.entidadbase);
            }
            else
            {
                // An unknown code reaches ParsearYEvaluarCondicion with a null condition and
                // yields resultado 0 with posicion 0, not an error.
                return Evaluar(null, pEntidadBase, null);
            }
        }

        /// <summary>
        /// Evaluates the condition text against the object with pEvaluar set. In that mode ||
        /// alternatives stop at the first true branch and each comparison is actually executed.
        /// SetAmbienteDeEjecucion must have run on this instance first, because every simple
        /// comparison consults mUtilsCond.
        /// </summary>
        public CondResultado Evaluar(string pCondicion, Object pEntidadBase, string pNombreEntidad)
        {
            mEntidadBaseOriginal = pEntidadBase;
            // Flags in order: evaluate, start offset 0, servicio expansion on, entity present, not
            // syntax-only, not query. No alias, no prior query text and no join fields are passed.
            return ParsearYEvaluarCondicion(pCondicion, pEntidadBase, pNombreEntidad, true, 0, true, false, false, false, null, null, null);
        }

        /// <summary>
        /// Same as the previous overload, except that related rows loaded from the database during
        /// evaluation are read through the given system context.
        /// </summary>
        public CondResultado Evaluar(SevenAuthEntities pContextoSistema, string pCondicion, Object pEntidadBase, string pNombreEntidad)
        {
            // Stays set for every later call on this instance, since nothing clears it.
            mContextoSistema = pContextoSistema;
            mEntidadBaseOriginal = pEntidadBase;
            return ParsearYEvaluarCondicion(pCondicion, pEntidadBase, pNombreEntidad, true, 0, true, false, false, false, null, null, null);
        }

        /***************************************METODOS PARA PODER CONSULTAR BASES DE DATOS DESDE LAS CONDICIONES*****************************************/
        public facturas_cabezal ObtenerFacturasCabezal(DateTime pFecha, string pTipoDoc, decimal pNumero)
        {
            // Resolves the invoice manejador through the factory using the current context, so
            // SetAmbienteDeEjecucion must already have run. The key is built from date, document
            // type and number.
            IManejadorFactura vManejadorFactura = (IManejadorFactura)FactoryManejadores.GetManejador(this.mAmbienteDeEjecucion, UtilesGral.GetManejadorClass("ManejadorFactura"), true);
            ClaveFactura vClaveFactura = new ClaveFactura(pFecha, pTipoDoc, pNumero);
            return vManejadorFactura.GetFacturasCabezal(vClaveFactura, ComponentesFacturas.NINGUNO, true);
        }

        /// <summary>
        /// Returns the lines of one invoice in two steps, header first and then lines.
        /// </summary>
        public List<lineas_facturas> ObtenerFacturasLineas(DateTime pFecha, string pTipoDoc, decimal pNumero)
        {
            IManejadorFactura vManejadorFactura = (IManejadorFactura)FactoryManejadores.GetManejador(this.mAmbienteDeEjecucion, UtilesGral.GetManejadorClass("ManejadorFactura"), true);
            ClaveFactura vClaveFactura = new ClaveFactura(pFecha, pTipoDoc, pNumero);
            // The header is read first because the line set to read depends on the virtual routine
            // that GetRutinaVirtualSegunFactura derives from it.
            facturas_cabezal vFacCabezal = vManejadorFactura.GetFacturasCabezal(vClaveFactura, true);
            string vRutinaVirtual = vManejadorFactura.GetRutinaVirtualSegunFactura(vFacCabezal);
            return vManejadorFactura.GetLineasFacturas(vRutinaVirtual, vClaveFactura, true);
        }

        /// <summary>
        /// Credit lines of the invoice identified by the same three-part key, read through the same
        /// factory-made manejador.
        /// </summary>
        public List<creditos_lin> ObtenerCreditosLin(DateTime pFecha, string pTipoDoc, decimal pNumero)
        {
            IManejadorFactura vManejadorFactura = (IManejadorFactura)FactoryManejadores.GetManejador(this.mAmbienteDeEjecucion, UtilesGral.GetManejadorClass("ManejadorFactura"), true);
            ClaveFactura vClaveFactura = new ClaveFactura(pFecha, pTipoDoc, pNumero);
            return vManejadorFactura.GetCreditosLin(vClaveFactura);
        }

        /// <summary>
        /// Links of the invoice identified by date, document type and number, read through the same
        /// manejador.
        /// </summary>
        public List<facturas_enlaces> ObtenerFacturasEnlaces(DateTime pFecha, string pTipoDoc, decimal pNumero)
        {
            IManejadorFactura vManejadorFactura = (IManejadorFactura)FactoryManejadores.GetManejador(this.mAmbienteDeEjecucion, UtilesGral.GetManejadorClass("ManejadorFactura"), true);
            ClaveFactura vClaveFactura = new ClaveFactura(pFecha, pTipoDoc, pNumero);
            return vManejadorFactura.GetFacturasEnlaces(vClaveFactura);
        }
        /***************************************METODOS PARA PODER CONSULTAR BASES DE DATOS DESDE LAS CONDICIONES*****************************************/

        public void EjecutarConsultaDelete(string pCodigo)
        {
            // ExecuteSqlCommand fills the {0} placeholder with pCodigo as a command parameter, not
            // by string formatting.
            string vQueryDelete = "DELETE from condicion where codigo = {0};";
            // The command runs immediately and bypasses the context's change tracker. Condicion
            // entities already loaded in the context keep the values they had.
            mAmbienteDeEjecucion.ContextEmpresa.Database.ExecuteSqlCommand(vQueryDelete, pCodigo);
        }

        public void EjecutarConsultaUpdate(string pCodigo, string pDescripcion, Object pEntidadBase, string pStringCond)
        {
            // Placeholders {0} to {3} bind positionally to the four values that follow.
            string vQueryUpdate = "UPDATE condicion SET descripcion = {0}, entidadbase = {1}, stringcondicion = {2} where codigo = {3};";
            // entidadbase is stored as pEntidadBase.ToString(), so a null pEntidadBase throws
            // before the command runs.
            mAmbienteDeEjecucion.ContextEmpresa.Database.ExecuteSqlCommand(vQueryUpdate, pDescripcion, pEntidadBase.ToString(), pStringCond, pCodigo);
        }

        public void EjecutarConsultaInsert(string pCodigo, string pDescripcion, Object pEntidadBase, string pStringCond)
        {
            string vQueryInsert = "INSERT into condicion (codigo, descripcion, entidadbase, stringcondicion) VALUES ({0},{1},{2},{3});";

            // Same columns and parameter binding as the update. The entity name is again taken
            // from ToString.
            mAmbienteDeEjecucion.ContextEmpresa.Database.ExecuteSqlCommand(vQueryInsert, pCodigo, pDescripcion, pEntidadBase.ToString(), pStringCond);
        }

        /// <summary>
        /// Replaces the context and rebuilds the condition helper from it, so both always refer to
        /// the same database. It must be called before any path that reads stored conditions,
        /// metadata or related rows.
        /// </summary>
        public void SetAmbienteDeEjecucion(AmbienteDeEjecucion pAmbienteDeEjecucion)
        {
            this.mAmbienteDeEjecucion = pAmbienteDeEjecucion;
            this.mUtilsCond = new Utils(this.mAmbienteDeEjecucion);
        }

        /* El pedazoquery se agrega aca para que quede claro que el replace al query solo se hace cuando la entidad de la query es la misma que la de la condicion */
        private CondResultado ParsearYEvaluarCondicion(string pCondicion, Object pEntidadBase, string pNombreEntidad, bool pEvaluar, int pPosicion,
            bool pPrimeraVezServicio, bool pVieneEntidadBaseNull, bool pSintaxis, bool pGetQuery, string pAliasEntidadBase, string pPedazoQuery, string pCamposJoin)
        {
            // Result codes: 1 means the condition holds, or passed its checks in syntax and query
            // modes; 0 means it evaluated false; -1 means an error, with text in mensaje. posicion
            // is an offset into the top-level text, built by adding pPosicion and the lengths of
            // the pieces to its left. In query mode vPedazoQuery accumulates SQL. Recursive calls
            // receive it and return the extended text in mensaje, which the caller then adopts.
            string vPedazoQuery = string.IsNullOrEmpty(pPedazoQuery) ? "" : pPedazoQuery;

            /* Si lo que esta pasando como entidadbase es un decimal no hay q chequearlo si coincide con la condicion porque necesitamos pasarlo por parametros */
            if (!string.IsNullOrEmpty(pNombreEntidad) && !pVieneEntidadBaseNull && (!pEntidadBase.GetType().FullName.Contains(pNombreEntidad)))
            {
                // The check passes when the object's full type name contains pNombreEntidad, or
                // when the object is a string equal to it. The string case serves syntax and query
                // modes, where ObtenerDatos returns the related table name as the entity. No check
                // is made when the name is null or empty, or when pVieneEntidadBaseNull is set.
                if (!pEntidadBase.GetType().FullName.Equals("System.String") || !pEntidadBase.Equals(pNombreEntidad))
                {
                    return (new CondResultado() { resultado = -1, posicion = -1, mensaje = "La entidad pasada por parámetro no coincide con la necesaria de la condición a evaluar" });
                }
            }

            /* Si llego un null esa condicion va a ser valida */
            if (pCondicion == null)
            {
                // Null and empty text both return resultado 0 with posicion 0, and nothing below
                // runs.
                return (new CondResultado() { resultado = 0, posicion = 0, mensaje = "" });
            }

            if (pCondicion.Equals(String.Empty))
            {
                return (new CondResultado() { resultado = 0, posicion = 0, mensaje = "" });
            }

            // Any exception below, such as reflection on a missing property, a null lookup result
            // or an expression parse error, becomes resultado -1 with posicion -1 in the catch at
            // the end.
            try
            {
                /* Si tiene custom parts (||) las analizamos aparte y no bajamos recursivamente */
                if (pCondicion.Contains("||"))
                {
                    // Only the first || is split here. Later ones stay in the second part and are
                    // handled when that part recurses.
                    int vIndiceCustomPart = pCondicion.IndexOf("||");
                    // The slices assume one character on each side of the operator: the character
                    // before || and the one after it are dropped. Example: in a == 1 || b == 2 the
                    // operator is at 7, giving a == 1 and b == 2.
                    string vFirstPart = pCondicion.Substring(0, vIndiceCustomPart - 1);
                    string vSecondPart = pCondicion.Substring(vIndiceCustomPart + 3, pCondicion.Length - vIndiceCustomPart - 3);

                    /* Chequeamos si en las partes de la condición hay paréntesis */
                    int vCountParentesisApertura = vFirstPart.Count(x => x == '(') - vFirstPart.Count(x => x == ')');
                    // These count the unclosed opening parentheses in the first part and the
                    // unmatched closing ones in the second. Equal positive counts mean the || sits
                    // inside a parenthesized group, which is resolved on its own before the
                    // surrounding && chain.
                    int vCountParentesisCierre = vSecondPart.Count(x => x == ')') - vSecondPart.Count(x => x == '(');
                    if (vCountParentesisApertura > 0 && (vCountParentesisApertura == vCountParentesisCierre))
                    {
                        // Backward scan for the opening parenthesis of the group that directly
                        // encloses the ||. When the last ( at or before the index comes before the
                        // last ), that ( opens a pair already closed, so the scan resumes just
                        // before it.
                        int indexUltimoParentesisApertura = vFirstPart.Length - 1;
                        int indexPrimerParentesisCierre = 0;
                        bool finded = false;

                        while (!finded)
                        {
                            if (vFirstPart.LastIndexOf('(', indexUltimoParentesisApertura) < vFirstPart.LastIndexOf(')', indexUltimoParentesisApertura))
                            {
                                indexUltimoParentesisApertura = vFirstPart.LastIndexOf('(', indexUltimoParentesisApertura) - 1;
                            }
                            else
                            {
                                indexUltimoParentesisApertura = vFirstPart.LastIndexOf('(', indexUltimoParentesisApertura);
                                finded = true;
                            }
                        }

                        finded = false;
                        // Forward scan for the matching closing parenthesis. While an ( appears
                        // before the next ), that nested pair is stepped over by moving just past
                        // its ).
                        while (!finded)
                        {
                            if (vSecondPart.IndexOf('(', indexPrimerParentesisCierre) != -1 && vSecondPart.IndexOf('(', indexPrimerParentesisCierre) < vSecondPart.IndexOf(')', indexPrimerParentesisCierre))
                            {
                                indexPrimerParentesisCierre = vSecondPart.IndexOf(')', indexPrimerParentesisCierre) + 1;
                            }
                            else
                            {
                                indexPrimerParentesisCierre = vSecondPart.IndexOf(')', indexPrimerParentesisCierre);
                                finded = true;
                            }
                        }

                        /* Las partes comunes las mando en true */
                        CondResultado vRecursiveResultTrue = ParsearYEvaluarCondicion((vFirstPart.Substring(indexUltimoParentesisApertura + 1) + " || " + vSecondPart.Substring(0, indexPrimerParentesisCierre)), pEntidadBase, pNombreEntidad, pEvaluar, indexUltimoParentesisApertura + 1 + pPosicion, pPrimeraVezServicio, pVieneEntidadBaseNull, pSintaxis, pGetQuery, pAliasEntidadBase, (vPedazoQuery), pCamposJoin);
                        // Example: x == 1 && (a == 2 || b == 3) splits into x == 1 && (a == 2 and
                        // b == 3). The scans find ( at 10 and ) at 6, so the group text a == 2 ||
                        // b == 3 is parsed with offset pPosicion + 11. The text x == 1 && true, or
                        // x == 1 && false, is then parsed in place of the whole.
                        if (vRecursiveResultTrue.resultado == 1)
                        {
                            // In query mode the group's SQL, returned in mensaje, becomes the
                            // starting query text of the outer pass. Otherwise the current text is
                            // passed on unchanged.
                            CondResultado vRecursiveResultTrue2 = ParsearYEvaluarCondicion((vFirstPart.Substring(0, indexUltimoParentesisApertura)) + " true " + (vSecondPart.Substring(indexPrimerParentesisCierre + 1)), pEntidadBase, pNombreEntidad, pEvaluar, pPosicion, pPrimeraVezServicio, pVieneEntidadBaseNull, pSintaxis, pGetQuery, pAliasEntidadBase, (pGetQuery ? vRecursiveResultTrue.mensaje : vPedazoQuery), pCamposJoin);
                            if (vRecursiveResultTrue2.resultado == 1)
                            {
                                return vRecursiveResultTrue2;
                            }
                            else if (vRecursiveResultTrue2.posicion > indexUltimoParentesisApertura)
                            {
                                // The outer text lacks the group's inner slices. A failure
                                // reported after the replaced group is therefore shifted right by
                                // the lengths of both slices, so it points back into the original
                                // text.
                                return (new CondResultado() { resultado = vRecursiveResultTrue2.resultado, posicion = (vRecursiveResultTrue2.posicion + vFirstPart.Substring(indexUltimoParentesisApertura + 1).Length + vSecondPart.Substring(0, indexPrimerParentesisCierre).Length), mensaje = vRecursiveResultTrue2.mensaje });
                            }
                            else
                            {
                                return vRecursiveResultTrue2;
                            }
                        }
                        else
                        {
                            /* Las partes comunes las mando en false */
                            CondResultado vRecursiveResultFalse = ParsearYEvaluarCondicion((vFirstPart.Substring(0, indexUltimoParentesisApertura)) + " false " + (vSecondPart.Substring(indexPrimerParentesisCierre + 1)), pEntidadBase, pNombreEntidad, pEvaluar, pPosicion, pPrimeraVezServicio, pVieneEntidadBaseNull, pSintaxis, pGetQuery, pAliasEntidadBase, (pGetQuery ? vRecursiveResultTrue.mensaje : vPedazoQuery), pCamposJoin);
                            // Same as the true branch, with the group replaced by false. Offsets
                            // are corrected in the same way.
                            if (vRecursiveResultFalse.resultado == 1)
                            {
                                return vRecursiveResultFalse;
                            }
                            else if (vRecursiveResultFalse.posicion > indexUltimoParentesisApertura)
                            {
                                return (new CondResultado() { resultado = vRecursiveResultFalse.resultado, posicion = (vRecursiveResultFalse.posicion + vFirstPart.Substring(indexUltimoParentesisApertura + 1).Length + vSecondPart.Substring(0, indexPrimerParentesisCierre).Length), mensaje = vRecursiveResultFalse.mensaje });
                            }
                            else
                            {
                                return vRecursiveResultFalse;
                            }
                        }
                    }
                    else
                    {
                        // No enclosing group: the || splits the text into two alternatives,
                        // evaluated left first.
                        CondResultado vRecursiveResultFirstPart = ParsearYEvaluarCondicion(vFirstPart, pEntidadBase, pNombreEntidad, pEvaluar, pPosicion, pPrimeraVezServicio, pVieneEntidadBaseNull, pSintaxis, pGetQuery, pAliasEntidadBase, vPedazoQuery, pCamposJoin);
                        if (vRecursiveResultFirstPart.resultado == 1)
                        {
                            // When evaluating, a true first alternative decides the whole
                            // disjunction and the second is not run.
                            if (pEvaluar)
                            {
                                return (vRecursiveResultFirstPart);
                            }
                            // In syntax and query modes both alternatives are always processed. In
                            // query mode the first part's SQL followed by or becomes the prefix of
                            // the second, so the final mensaje reads first or second.
                            return (ParsearYEvaluarCondicion(vSecondPart, pEntidadBase, pNombreEntidad, pEvaluar, vFirstPart.Length + pPosicion, pPrimeraVezServicio, pVieneEntidadBaseNull, pSintaxis, pGetQuery, pAliasEntidadBase, (pGetQuery ? vRecursiveResultFirstPart.mensaje + " or " : vPedazoQuery + " or "), pCamposJoin));
                        }
                        else
                        {
                            // Any first result other than 1, including -1, leads here, and the
                            // second alternative's result is returned. Its offset starts after the
                            // first part.
                            return (ParsearYEvaluarCondicion(vSecondPart, pEntidadBase, pNombreEntidad, pEvaluar, vFirstPart.Length + pPosicion, pPrimeraVezServicio, pVieneEntidadBaseNull, pSintaxis, pGetQuery, pAliasEntidadBase, (pGetQuery ? vRecursiveResultFirstPart.mensaje + " or " : vPedazoQuery + " or "), pCamposJoin));
                        }
                    }
                }

                /* Split de los pedazos de condiciones */
                string[] vSplittersResult = pCondicion.Split(new string[] { "&&", "||" }, StringSplitOptions.None);
                // Every branch above returns, so no || reaches this split and it yields the &&
                // conjuncts, each of which must hold. This running offset adds each piece's
                // length; the lengths of the && separators between pieces are not added.
                int vInicioConPosicion = 0;

                /* Recorremos los pedazos de condiciones resultantes del split */
                for (int vCont = 0; vCont < vSplittersResult.Length; vInicioConPosicion += vSplittersResult[vCont].Length, vCont++)
                {
                    // Set once a decimal comparison has been resolved to the literal true; or
                    // false;, so the compile step parses it without the entity prefix.
                    bool vPrimeraVezBaseNull = false;
                    /* Separamos la atributo a comparar de la comparacion. Lo que esta a la izq - casteado a un objecto, lo de la der el string */
                    string[] vSplit;
                    // A [ marks relation navigation. Splitting on dots with a limit of one more
                    // than the number of [ keeps dots in the final comparison intact. Example:
                    // [lineas(codigo='A')].importe > 5 has one [, so the split gives
                    // [lineas(codigo='A')] and importe > 5.
                    if (vSplittersResult[vCont].Contains('['))
                    {
                        vSplit = vSplittersResult[vCont].Split(new char[] { '.' }, vSplittersResult[vCont].Split('[').Length);
                    }
                    else
                    {
                        // Without a [ this split returns the whole piece as one element, so the
                        // relation block below is skipped.
                        vSplit = vSplittersResult[vCont].Split('[');
                    }

                    /**********PARTE PARA COMPARAR ATRIBUTOS DE TABLAS RELACIONADAS***********/
                    if (vSplit.Length > 1)
                    {
                        // Walks the relation segments in turn. The entity and entity name found by
                        // one segment become the starting point for the next.
                        ResultadoObtenerDatos vEntidadResultado = null;
                        // Sum of the segment lengths, added to the offset of anything reported
                        // from the final comparison.
                        int vEntidadYParentesisLengthSumada = 0;
                        /* Chequeamos si el primer valor de la condicion es de composicion para trabajar sobre la identidad que nos pasa por parametro */
                        for (int vIndexSplit = 0; vIndexSplit < vSplit.Length - 1; vIndexSplit++)
                        {
                            if ((vEntidadResultado == null))
                            {
                                // The first segment starts from the entity passed in. In syntax
                                // and query modes ObtenerDatos returns a table name string here,
                                // not an object.
                                vEntidadResultado = ObtenerDatos(vSplit[vIndexSplit], pEntidadBase, pEvaluar, pPosicion, pNombreEntidad, pSintaxis, pGetQuery, pAliasEntidadBase);
                            }
                            else if ((vEntidadResultado.resultado))
                            {
                                vEntidadResultado = ObtenerDatos(vSplit[vIndexSplit], vEntidadResultado.entidad, pEvaluar, pPosicion, vEntidadResultado.nombreEntidad, pSintaxis, pGetQuery, pAliasEntidadBase);
                            }
                            else
                            {
                                // A failed segment stops the walk before the next segment runs,
                                // and reports ObtenerDatos's offset and message.
                                return (new CondResultado() { resultado = -1, posicion = vEntidadResultado.posicion, mensaje = vEntidadResultado.mensaje });
                            }
                            vEntidadYParentesisLengthSumada += vSplit[vIndexSplit].Length;
                        }
                        // Checks the last segment's outcome, which the loop itself does not test.
                        if (!(vEntidadResultado.resultado))
                            return (new CondResultado() { resultado = -1, posicion = vEntidadResultado.posicion, mensaje = vEntidadResultado.mensaje });

                        CondResultado vRecursiveResult = null;
                        // Count is read by reflection, so any collection type works. Null and
                        // objects without a Count property are treated as single entities.
                        int vCount = -1;
                        if (vEntidadResultado.entidad != null && vEntidadResultado.entidad.GetType().GetProperty("Count") != null)
                        {
                            vCount = (int)vEntidadResultado.entidad.GetType().GetProperty("Count").GetValue(vEntidadResultado.entidad, null);
                        }
                        else
                        {
                            vCount = 0;
                        }

                        /* Haremos esto si la entidad la podemos iterar */
                        if (vCount > 0)
                        {
                            // Non-empty collection: the final comparison is applied to each
                            // element in turn.
                            IEnumerable vEnumerableEntidad = (vEntidadResultado.entidad) as IEnumerable;
                            if (vEnumerableEntidad != null)
                            {
                                foreach (object vEntidad in vEnumerableEntidad)
                                {
                                    if (pEvaluar)
                                    {
                                        // Evaluation works like exists over the collection: it
                                        // stops at the first element whose comparison gives 1. If
                                        // none matches, the last element's result is kept and
                                        // returned below.
                                        vRecursiveResult = ParsearYEvaluarCondicion(vSplit.Last(), vEntidad, vEntidadResultado.nombreEntidad, pEvaluar, pPosicion + vInicioConPosicion + vEntidadYParentesisLengthSumada, pPrimeraVezServicio, pVieneEntidadBaseNull, pSintaxis, pGetQuery, pAliasEntidadBase, (vPedazoQuery), vEntidadResultado.camposJoin);
                                        /* Si evaluar es true con uno que se cumpla nos alcanza para seguir con la evaluacion de las demas condiciones del servicio */
                                        if (vRecursiveResult.resultado == 1)
                                        {
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // In syntax mode every element is checked and only the
                                        // last result is kept.
                                        if (pSintaxis)
                                        {
                                            vRecursiveResult = ParsearYEvaluarCondicion(vSplit.Last(), vEntidad, vEntidadResultado.nombreEntidad, pEvaluar, pPosicion + vInicioConPosicion + vEntidadYParentesisLengthSumada, pPrimeraVezServicio, pVieneEntidadBaseNull, pSintaxis, pGetQuery, pAliasEntidadBase, (vPedazoQuery), vEntidadResultado.camposJoin);
                                        }
                                        /* Si la entidadbase es igual a la que llego como parametro, chequeamos con la variable del iterador */
                                        else if (pNombreEntidad.Equals(vEntidadResultado.nombreEntidad))
                                        {
                                            // Same entity as the caller's, so the outer alias
                                            // still applies and fields can be written as
                                            // alias.field.
                                            vRecursiveResult = ParsearYEvaluarCondicion(vSplit.Last(), vEntidad, vEntidadResultado.nombreEntidad, pEvaluar, pPosicion + vInicioConPosicion + vEntidadYParentesisLengthSumada, pPrimeraVezServicio, pVieneEntidadBaseNull, pSintaxis, pGetQuery, pAliasEntidadBase, (vPedazoQuery), vEntidadResultado.camposJoin);
                                        }
                                        else
                                        {
                                            // A different table: the alias is dropped, so the
                                            // query text for this comparison is built as an exists
                                            // subquery correlated through camposJoin.
                                            vRecursiveResult = ParsearYEvaluarCondicion(vSplit.Last(), vEntidad, vEntidadResultado.nombreEntidad, pEvaluar, pPosicion + vInicioConPosicion + vEntidadYParentesisLengthSumada, pPrimeraVezServicio, pVieneEntidadBaseNull, pSintaxis, pGetQuery, null, (vPedazoQuery), vEntidadResultado.camposJoin);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                vRecursiveResult.resultado = -1;
                                vRecursiveResult.posicion = vEntidadResultado.posicion;
                                vRecursiveResult.mensaje = "No se pudo iterar en la entidad base: " + vEntidadResultado.nombreEntidad;
                            }
                        }
                        else
                        {
                            // Single entity or empty collection: the comparison runs once. A null
                            // entity sets pVieneEntidadBaseNull, so property lookups on it are
                            // skipped.
                            if (pEvaluar)
                            {
                                vRecursiveResult = ParsearYEvaluarCondicion(vSplit.Last(), vEntidadResultado.entidad, vEntidadResultado.nombreEntidad, pEvaluar, pPosicion + vInicioConPosicion + vEntidadYParentesisLengthSumada, pPrimeraVezServicio, vEntidadResultado.entidad == null, pSintaxis, pGetQuery, pAliasEntidadBase, (vPedazoQuery), vEntidadResultado.camposJoin);
                            }
                            else
                            {
                                // Same alias rule as for collections: the alias is kept only while
                                // the related entity has the caller's name.
                                if (pNombreEntidad.Equals(vEntidadResultado.nombreEntidad))
                                {
                                    vRecursiveResult = ParsearYEvaluarCondicion(vSplit.Last(), vEntidadResultado.entidad, vEntidadResultado.nombreEntidad, pEvaluar, pPosicion + vInicioConPosicion + vEntidadYParentesisLengthSumada, pPrimeraVezServicio, vEntidadResultado.entidad == null, pSintaxis, pGetQuery, pAliasEntidadBase, (vPedazoQuery), vEntidadResultado.camposJoin);
                                }
                                else
                                {
                                    vRecursiveResult = ParsearYEvaluarCondicion(vSplit.Last(), vEntidadResultado.entidad, vEntidadResultado.nombreEntidad, pEvaluar, pPosicion + vInicioConPosicion + vEntidadYParentesisLengthSumada, pPrimeraVezServicio, vEntidadResultado.entidad == null, pSintaxis, pGetQuery, null, (vPedazoQuery), vEntidadResultado.camposJoin);
                                }
                            }
                        }

                        // A relation comparison whose result is not 1 ends this && chain with that
                        // result.
                        if (vRecursiveResult.resultado != 1)
                        {
                            return (vRecursiveResult);
                        }
                        else if (vRecursiveResult.resultado == 1 && pGetQuery)
                        {
                            // In query mode the nested call's mensaje already holds the earlier
                            // text plus this comparison, so it replaces the accumulator.
                            vPedazoQuery = vRecursiveResult.mensaje;
                        }
                        continue;
                    }
                    /**********PARTE PARA COMPARAR ATRIBUTOS DE TABLAS RELACIONADAS***********/

                    /* Inicializamos el Registry sobre el cual el compilador va a buscar tipos */
                    TypeRegistry vRegistry = new TypeRegistry();
                    // Exposes the entity under its own name, so expressions written as Name.field
                    // resolve against the object.
                    vRegistry.RegisterSymbol(pNombreEntidad, pEntidadBase);
                    CompiledExpression vCompiled = new CompiledExpression();

                    string vCond;
                    // Parentheses are kept only when CompareTo is used, because that is a method
                    // call. Otherwise all of them are blanked out, removing any grouping left over
                    // from the split.
                    if (vSplittersResult[vCont].Contains("CompareTo"))
                    {
                        vCond = vSplittersResult[vCont].Trim(' ') + ";";
                    }
                    else
                    {
                        vCond = (vSplittersResult[vCont].Trim(' ').Replace('(', ' ').Replace(')', ' ').Trim(' ') + ";");
                    }
                    // Set by the family-code expansions below, which are checked and evaluated on
                    // a path of their own.
                    bool vSintaxisSiempreVerdadera = false;

                    // DateTime.Parse lost its parentheses above. They are restored by opening one
                    // after Parse and closing it before the trailing semicolon.
                    if (vSplittersResult[vCont].Contains("DateTime.Parse"))
                    {
                        vCond = vCond.Replace("Parse", "Parse(").Replace(";", ");");
                    }

                    /* El string a comparar */
                    /* Hacemos el split en dos partes. O(2) */
                    string[] vSplitComparaciones = vCond.Replace(";", "").Split(new string[] { "&&", "||", ">=", ">", "<=", "<", "==", "!=" }, StringSplitOptions.None);
                    // vSplitComparaciones[0] is the left operand and [1] the right, without the
                    // semicolon. The separator array lists >= before > and <= before <. At each
                    // position the separators are tried in array order, so the two-character forms
                    // win.
                    string vDatoAuxQueryPart = "";

                    /* DATO AUXILIAR */
                    if (vSplitComparaciones[0].Trim(' ').Equals("FamiliaGrupoItem"))
                    {
                        // Family keywords are rewritten into substrings of the entity's familia
                        // field, using the segment lengths from parstk. A length guard in front
                        // keeps Substring from running past the end. Example with lengths 2, 3 and
                        // 4: Familia == "AB" becomes familia.Length >= 2 &&
                        // Name.familia.Substring(0, 2) == "AB". FamiliaGrupoItem uses Substring(0,
                        // 2 + 3 + 4), the first nine characters.
                        FamiliaGrupoSubGrupo vCaracteristicasFamiliaGrupoItem = GetFamiliaGrupoItem();
                        vCond = vCond.Replace(vSplitComparaciones[0], "familia.Length >= " + vCaracteristicasFamiliaGrupoItem.familia + " + " + vCaracteristicasFamiliaGrupoItem.grupo + " + " + vCaracteristicasFamiliaGrupoItem.subgrupo + " && " + pNombreEntidad + ".familia.Substring(0, " + vCaracteristicasFamiliaGrupoItem.familia + " + " + vCaracteristicasFamiliaGrupoItem.grupo + " + " + vCaracteristicasFamiliaGrupoItem.subgrupo + ")");
                        vSintaxisSiempreVerdadera = true;

                    }
                    else if (vSplitComparaciones[0].Trim(' ').Equals("FamiliaGrupo"))
                    {
                        FamiliaGrupoSubGrupo vCaracteristicasFamiliaGrupoItem = GetFamiliaGrupoItem();
                        // FamiliaGrupo takes the first familia + grupo characters: five with
                        // lengths 2 and 3.
                        vCond = vCond.Replace(vSplitComparaciones[0], "familia.Length >= " + vCaracteristicasFamiliaGrupoItem.familia + " + " + vCaracteristicasFamiliaGrupoItem.grupo + " && " + pNombreEntidad + ".familia.Substring(0, " + vCaracteristicasFamiliaGrupoItem.familia + " + " + vCaracteristicasFamiliaGrupoItem.grupo + ")");
                        vSintaxisSiempreVerdadera = true;
                    }
                    else if (vSplitComparaciones[0].Trim(' ').Equals("GrupoItem"))
                    {
                        FamiliaGrupoSubGrupo vCaracteristicasFamiliaGrupoItem = GetFamiliaGrupoItem();
                        // GrupoItem skips the family characters and takes grupo + subgrupo after
                        // them, which is characters 2 to 8 with lengths 2, 3 and 4. The guard
                        // still requires all nine.
                        vCond = vCond.Replace(vSplitComparaciones[0], "familia.Length >= " + vCaracteristicasFamiliaGrupoItem.familia + " + " + vCaracteristicasFamiliaGrupoItem.grupo + " + " + vCaracteristicasFamiliaGrupoItem.subgrupo + " && " + pNombreEntidad + ".familia.Substring( " + vCaracteristicasFamiliaGrupoItem.familia + ", " + vCaracteristicasFamiliaGrupoItem.grupo + " + " + vCaracteristicasFamiliaGrupoItem.subgrupo + ")");
                        vSintaxisSiempreVerdadera = true;
                    }
                    else if (vSplitComparaciones[0].Trim(' ').Equals("Familia"))
                    {
                        FamiliaGrupoSubGrupo vCaracteristicasFamiliaGrupoItem = GetFamiliaGrupoItem();
                        // Familia takes only the family prefix, guarded by the family length
                        // alone.
                        vCond = vCond.Replace(vSplitComparaciones[0], "familia.Length >= " + vCaracteristicasFamiliaGrupoItem.familia + " && " + pNombreEntidad + ".familia.Substring(0, " + vCaracteristicasFamiliaGrupoItem.familia + ")");
                        vSintaxisSiempreVerdadera = true;
                    }
                    else if (vSplitComparaciones[0].Trim(' ').Equals("Grupo"))
                    {
                        FamiliaGrupoSubGrupo vCaracteristicasFamiliaGrupoItem = GetFamiliaGrupoItem();
                        // Grupo takes the grupo characters after the family prefix, Substring(2,
                        // 3) with lengths 2 and 3. The guard requires only familia + grupo.
                        vCond = vCond.Replace(vSplitComparaciones[0], "familia.Length >= " + vCaracteristicasFamiliaGrupoItem.familia + " + " + vCaracteristicasFamiliaGrupoItem.grupo + " && " + pNombreEntidad + ".familia.Substring( " + vCaracteristicasFamiliaGrupoItem.familia + ", " + vCaracteristicasFamiliaGrupoItem.grupo + ")");
                        vSintaxisSiempreVerdadera = true;
                    }
                    else if (vSplitComparaciones[0].Trim(' ').Equals("Item"))
                    {
                        FamiliaGrupoSubGrupo vCaracteristicasFamiliaGrupoItem = GetFamiliaGrupoItem();
                        // Item takes the subgrupo characters after family and group, Substring(2 +
                        // 3, 4), guarded by the full length.
                        vCond = vCond.Replace(vSplitComparaciones[0], "familia.Length >= " + vCaracteristicasFamiliaGrupoItem.familia + " + " + vCaracteristicasFamiliaGrupoItem.grupo + " + " + vCaracteristicasFamiliaGrupoItem.subgrupo + " && " + pNombreEntidad + ".familia.Substring( " + vCaracteristicasFamiliaGrupoItem.familia + " + " + vCaracteristicasFamiliaGrupoItem.grupo + ", " + vCaracteristicasFamiliaGrupoItem.subgrupo + ")");
                        vSintaxisSiempreVerdadera = true;
                    }

                    // Family expansions skip the stored-condition, rutina and decimal handling
                    // below. They are evaluated or checked here and then the loop moves to the
                    // next conjunct.
                    if (vSintaxisSiempreVerdadera)
                    {
                        /* Si es una siempre verdadera SOLO es valida la sintaxis porque el resultado siempre va a ser verdadero y no tiene sentido evaluar */
                        if (vSplittersResult[vCont].Replace('(', ' ').Replace(')', ' ').Contains("false") ||
                            vSplittersResult[vCont].Replace('(', ' ').Replace(')', ' ').Contains("true") || vPrimeraVezBaseNull)
                        {
                            // With a literal true or false in the piece the text is parsed as it
                            // is. Otherwise the entity name is prefixed, which also qualifies the
                            // leading familia.Length of the expansion.
                            vCompiled.StringToParse = vCond;
                            vCompiled.TypeRegistry = vRegistry;
                        }
                        else
                        {
                            vCompiled.StringToParse = pNombreEntidad + "." + vCond;
                            vCompiled.TypeRegistry = vRegistry;
                        }
                        vCompiled.TypeRegistry.RegisterDefaultTypes();
                        vCompiled.ExpressionType = CompiledExpressionType.BooleanExpression;
                        if (pEvaluar)
                        {
                            // Only a result whose text is True lets the loop continue. Any other
                            // value ends the chain with resultado 0 at this call's offset.
                            object result = vCompiled.Eval();
                            if (result.ToString() == "True")
                            {
                                continue;
                            }
                            else
                            {
                                return (new CondResultado() { resultado = 0, posicion = pPosicion, mensaje = "" });
                            }
                        }
                        // Syntax and query modes: the operand left of the first comparison
                        // operator must name a field in the entity's entidadpsig metadata.
                        string[] vOperadores = { "==", "!=", "<=", "<", ">=", ">" };
                        string[] vResultadoOperadores = vCond.Split(vOperadores, StringSplitOptions.None);

                        if (vResultadoOperadores.Count() > 1)
                        {
                            // Metadata lookup by exact entity name. A missing row is reported as
                            // an error.
                            PSIGDatos.entidadpsig vEntidadpsig = mAmbienteDeEjecucion.ContextEmpresa.entidadpsig.Where(x => x.entidad == pNombreEntidad).FirstOrDefault();
                            if (vEntidadpsig == null)
                            {
                                return (new CondResultado() { resultado = -1, posicion = pPosicion, mensaje = "No existe la entidad: " + pNombreEntidad });
                            }

                            // entidadpsigjson holds the entity description as JSON, including the
                            // Campos list used for the field check.
                            PSIGEntidadPSIG vPsigEntidad = JsonConvert.DeserializeObject<PSIGEntidadPSIG>(vEntidadpsig.entidadpsigjson);
                            bool vCampoExiste = false;
                            string vNombreCampo = null;
                            foreach (CMCampoPSIG vCampoMetadata in vPsigEntidad.Campos)
                            {
                                // For CompareTo calls only the text before .CompareTo is the field
                                // name. Matching ignores case, and the lowercased metadata name is
                                // the one written into the SQL.
                                if (vResultadoOperadores[0].Trim(' ').IndexOf(".CompareTo") != -1)
                                {
                                    if (vCampoMetadata.NombreCampo.ToLowerInvariant() == vResultadoOperadores[0].Trim(' ').Substring(0, vResultadoOperadores[0].Trim(' ').IndexOf(".CompareTo")).ToLowerInvariant())
                                    {
                                        vCampoExiste = true;
                                        vNombreCampo = vCampoMetadata.NombreCampo.ToLowerInvariant();
                                        break;
                                    }
                                    // A CompareTo operand that does not match this field moves on
                                    // to the next field without trying the plain comparison below.
                                    continue;
                                }

                                if (vCampoMetadata.NombreCampo.ToLowerInvariant() == vResultadoOperadores[0].Trim(' ').ToLowerInvariant())
                                {
                                    vCampoExiste = true;
                                    vNombreCampo = vCampoMetadata.NombreCampo.ToLowerInvariant();
                                    break;
                                }
                            }

                            if (!vCampoExiste)
                            {
                                return (new CondResultado() { resultado = -1, posicion = pPosicion, mensaje = "El campo: " + vResultadoOperadores[0].Trim(' ') + " no existe en la entidad " + pNombreEntidad });
                            }

                            if (pGetQuery)
                            {
                                // GetOperador returns null when none of the six supported
                                // operators appears. That is reported as an error before any SQL
                                // is added.
                                string vOperador = GetOperador(vCond);
                                if (string.IsNullOrEmpty(vOperador))
                                {
                                    return (new CondResultado() { resultado = -1, posicion = (pPosicion), mensaje = "El operador de la condición: " + vCond + " no es soportado" });
                                }

                                // With an alias the field is qualified by it: alias f, field
                                // importe and > 5 give f.importe > 5. Without an alias the
                                // comparison becomes an exists subquery on the entity's own table,
                                // correlated through pCamposJoin.
                                if (!(string.IsNullOrEmpty(pAliasEntidadBase)))
                                {
                                    vPedazoQuery = vPedazoQuery + " " + pAliasEntidadBase + "." + vNombreCampo + " " + GetOperadorQuery(vOperador) + " " + vResultadoOperadores[1].Trim();
                                }
                                else
                                {
                                    vPedazoQuery = vPedazoQuery + " exists ( SELECT 1 from " + pNombreEntidad + " where " + pCamposJoin + " and " + pNombreEntidad + "." + vNombreCampo + " " + GetOperadorQuery(vOperador) + " " + (vResultadoOperadores[1].Trim()) + " ) ";
                                }
                            }
                            continue;
                        }
                        // No comparison operator was found in the expanded text.
                        return (new CondResultado() { resultado = -1, posicion = pPosicion, mensaje = "La condición se encuentra mal formada" });
                    }

                    /* VARIABLE AUXILIAR DE CLASE, LA PARTE DE ARRIBA TIENE PRIORIDAD PORQUE EL CAMPO "FECHA" O "PERIODOFIS" PERTENECEN LOS FILTROS O DOCINTERNOS */
                    if (vCond.Length > 6 && vCond.Substring(0, 7).Equals("datoaux"))
                    {
                        // datoaux operands resolve through three fields named by prefixing the
                        // operand. When t+operand is F the f+operand field is compared, otherwise
                        // the s+operand field. Example: datoaux1 == 5 becomes (tdatoaux1 == "F" &&
                        // fdatoaux1 == 5) || (tdatoaux1 != "F" && sdatoaux1 == 5). The length test
                        // before Substring keeps the seven-character prefix check from throwing.
                        if (vCond.Contains("=="))
                        {
                            vDatoAuxQueryPart = "(t" + vSplitComparaciones[0] + " == \"F\" &&  f" + vSplitComparaciones[0] + " == " + vSplitComparaciones[1] + ")";
                            vDatoAuxQueryPart = vDatoAuxQueryPart + " || (t" + vSplitComparaciones[0] + " != \"F\" &&  s" + vSplitComparaciones[0] + " == " + vSplitComparaciones[1] + ")";
                        }
                        else if (vCond.Contains("!="))
                        {
                            vDatoAuxQueryPart = "(t" + vSplitComparaciones[0] + " == \"F\" &&  f" + vSplitComparaciones[0] + " != " + vSplitComparaciones[1] + ")";
                            vDatoAuxQueryPart = vDatoAuxQueryPart + " || (t" + vSplitComparaciones[0] + " != \"F\" &&  s" + vSplitComparaciones[0] + " != " + vSplitComparaciones[1] + ")";
                        }
                        else if (vCond.Contains("&&"))
                        {
                            vDatoAuxQueryPart = "(t" + vSplitComparaciones[0] + " == \"F\" &&  f" + vSplitComparaciones[0] + " && " + vSplitComparaciones[1] + ")";
                            vDatoAuxQueryPart = vDatoAuxQueryPart + " || (t" + vSplitComparaciones[0] + " != \"F\" &&  s" + vSplitComparaciones[0] + " && " + vSplitComparaciones[1] + ")";
                        }
                        else if (vCond.Contains("||"))
                        {
                            vDatoAuxQueryPart = "(t" + vSplitComparaciones[0] + " == \"F\" &&  f" + vSplitComparaciones[0] + " || " + vSplitComparaciones[1] + ")";
                            vDatoAuxQueryPart = vDatoAuxQueryPart + " || (t" + vSplitComparaciones[0] + " != \"F\" &&  s" + vSplitComparaciones[0] + " || " + vSplitComparaciones[1] + ")";
                        }
                        else if (vCond.Contains(">="))
                        {
                            // Tested before > because a >= comparison also contains >. For the
                            // same reason <= is tested before <.
                            vDatoAuxQueryPart = "(t" + vSplitComparaciones[0] + " == \"F\" &&  f" + vSplitComparaciones[0] + " >= " + vSplitComparaciones[1] + ")";
                            vDatoAuxQueryPart = vDatoAuxQueryPart + " || (t" + vSplitComparaciones[0] + " != \"F\" &&  s" + vSplitComparaciones[0] + " >= " + vSplitComparaciones[1] + ")";
                        }
                        else if (vCond.Contains(">"))
                        {
                            vDatoAuxQueryPart = "(t" + vSplitComparaciones[0] + " == \"F\" &&  f" + vSplitComparaciones[0] + " > " + vSplitComparaciones[1] + ")";
                            vDatoAuxQueryPart = vDatoAuxQueryPart + " || (t" + vSplitComparaciones[0] + " != \"F\" &&  s" + vSplitComparaciones[0] + " > " + vSplitComparaciones[1] + ")";
                        }
                        else if (vCond.Contains("<="))
                        {
                            vDatoAuxQueryPart = "(t" + vSplitComparaciones[0] + " == \"F\" &&  f" + vSplitComparaciones[0] + " <= " + vSplitComparaciones[1] + ")";
                            vDatoAuxQueryPart = vDatoAuxQueryPart + " || (t" + vSplitComparaciones[0] + " != \"F\" &&  s" + vSplitComparaciones[0] + " <= " + vSplitComparaciones[1] + ")";
                        }
                        else if (vCond.Contains("<"))
                        {
                            vDatoAuxQueryPart = "(t" + vSplitComparaciones[0] + " == \"F\" &&  f" + vSplitComparaciones[0] + " < " + vSplitComparaciones[1] + ")";
                            vDatoAuxQueryPart = vDatoAuxQueryPart + " || (t" + vSplitComparaciones[0] + " != \"F\" &&  s" + vSplitComparaciones[0] + " < " + vSplitComparaciones[1] + ")";
                        }

                        // The expansion contains ||, so the recursive call takes the disjunction
                        // path above. In query mode and is placed before the expansion's SQL.
                        CondResultado vRecursiveResult = ParsearYEvaluarCondicion(vDatoAuxQueryPart, pEntidadBase, pNombreEntidad, pEvaluar, pPosicion, pPrimeraVezServicio, pVieneEntidadBaseNull, pSintaxis, pGetQuery, pAliasEntidadBase, (vPedazoQuery + " and "), pCamposJoin);
                        if (vRecursiveResult.resultado == 1)
                        {
                            continue;
                        }
                        return vRecursiveResult;
                    }

                    /* VARIABLE AUXILIAR DE CLASE, LA PARTE DE ARRIBA TIENE PRIORIDAD PORQUE EL CAMPO "FECHA" O "PERIODOFIS" PERTENECEN LOS FILTROS O DOCINTERNOS */
                    if (vSplitComparaciones[0].Trim(' ') == "servicio" && pPrimeraVezServicio != false)
                    {
                        // servicio operands are expanded once. For lines whose codlinea is S the
                        // servicio field is compared, for other lines the rubro field. With
                        // ordering operators, rubro is compared through CompareTo(...) against 0.
                        if (vCond.Contains("=="))
                        {
                            vDatoAuxQueryPart = "(codlinea == \"S\" &&  " + vSplitComparaciones[0] + " == " + vSplitComparaciones[1] + ")";
                            vDatoAuxQueryPart = vDatoAuxQueryPart + " || (codlinea != \"S\" &&  rubro == " + vSplitComparaciones[1] + ")";
                        }
                        else if (vCond.Contains("!="))
                        {
                            vDatoAuxQueryPart = "(codlinea == \"S\" &&  " + vSplitComparaciones[0] + " != " + vSplitComparaciones[1] + ")";
                            vDatoAuxQueryPart = vDatoAuxQueryPart + " || (codlinea != \"S\" &&  rubro != " + vSplitComparaciones[1] + ")";
                        }
                        else if (vCond.Contains("&&"))
                        {
                            vDatoAuxQueryPart = "(codlinea == \"S\" &&  " + vSplitComparaciones[0] + " && " + vSplitComparaciones[1] + ")";
                            vDatoAuxQueryPart = vDatoAuxQueryPart + " || (codlinea != \"S\" &&  rubro && " + vSplitComparaciones[1] + ")";
                        }
                        else if (vCond.Contains("||"))
                        {
                            vDatoAuxQueryPart = "(codlinea == \"S\" &&  " + vSplitComparaciones[0] + " || " + vSplitComparaciones[1] + ")";
                            vDatoAuxQueryPart = vDatoAuxQueryPart + " || (codlinea != \"S\" &&  rubro || " + vSplitComparaciones[1] + ")";
                        }
                        else if (vCond.Contains(">="))
                        {
                            vDatoAuxQueryPart = "(codlinea == \"S\" &&  " + vSplitComparaciones[0] + " >= " + vSplitComparaciones[1] + ")";
                            vDatoAuxQueryPart = vDatoAuxQueryPart + " || (codlinea != \"S\" &&  rubro.CompareTo(" + vSplitComparaciones[1] + ") >= 0";
                        }
                        else if (vCond.Contains(">"))
                        {
                            vDatoAuxQueryPart = "(codlinea == \"S\" &&  " + vSplitComparaciones[0] + " > " + vSplitComparaciones[1] + ")";
                            vDatoAuxQueryPart = vDatoAuxQueryPart + " || (codlinea != \"S\" &&  rubro.CompareTo(" + vSplitComparaciones[1] + ") > 0";
                        }
                        else if (vCond.Contains("<="))
                        {
                            vDatoAuxQueryPart = "(codlinea == \"S\" &&  " + vSplitComparaciones[0] + " <= " + vSplitComparaciones[1] + ")";
                            vDatoAuxQueryPart = vDatoAuxQueryPart + " || (codlinea != \"S\" &&  rubro.CompareTo(" + vSplitComparaciones[1] + ") <= 0";
                        }
                        else if (vCond.Contains("<"))
                        {
                            vDatoAuxQueryPart = "(codlinea == \"S\" &&  " + vSplitComparaciones[0] + " < " + vSplitComparaciones[1] + ")";
                            vDatoAuxQueryPart = vDatoAuxQueryPart + " || (codlinea != \"S\" &&  rubro.CompareTo(" + vSplitComparaciones[1] + ") < 0";
                        }

                        // Passes pPrimeraVezServicio as false, so the servicio comparison inside
                        // the expansion is not expanded again, which would recurse without end.
                        CondResultado vRecursiveResult = ParsearYEvaluarCondicion(vDatoAuxQueryPart, pEntidadBase, pNombreEntidad, pEvaluar, pPosicion, false, pVieneEntidadBaseNull, pSintaxis, pGetQuery, pAliasEntidadBase, (vPedazoQuery + " and "), pCamposJoin);
                        if (vRecursiveResult.resultado == 1)
                        {
                            continue;
                        }
                        return vRecursiveResult;
                    }

                    /* Si es siempre verdadera va a pasar al CompiledExpression igual, esto les afecta solo para verificar la sintaxis */
                    if ((!(vSplitComparaciones[0].Trim().Equals("false") || vSplitComparaciones[0].Trim().Equals("true"))) && !pVieneEntidadBaseNull &&
                        pEntidadBase.GetType().GetProperty(vSplitComparaciones[0].Trim()) != null &&
                        pEntidadBase.GetType().GetProperty(vSplitComparaciones[0].Trim()).GetValue(pEntidadBase, null) != null &&
                        (pEntidadBase.GetType().GetProperty(vSplitComparaciones[0].Trim()).GetValue(pEntidadBase, null).GetType().FullName.Equals("System.DateTime")) &&
                        !(vCond.Contains("DateTime.Parse")) && !(vCond.Contains("null")))
                    {
                        // The entity's current value for this field is a DateTime. A plain right
                        // operand is read as eight digits YYYYMMDD and rewritten as
                        // DateTime.Parse("YYYY-MM-DD"). An operand starting with # is a rutina
                        // whose result is computed now and inserted in the same form.
                        if (vSplitComparaciones[1].Trim(' ')[0] != '#')/* Si no terminan con # son fechas */
                        {
                            vCond = vCond.Replace(vSplitComparaciones[1].Trim(' '), "DateTime.Parse(\"" + vSplitComparaciones[1].Trim(' ').Substring(0, 4) + "-" + vSplitComparaciones[1].Trim(' ').Substring(4, 2) + "-" + vSplitComparaciones[1].Trim(' ').Substring(6, 2) + "\")");
                        }
                        else
                        {
                            /* Es una condicion y tenemos q agarrar y Evaluar para sacar la fecha */
                            string vFecha = ((DateTime)GetRutinaCondicion(vSplitComparaciones[1]).Evaluar(pEntidadBase)).ToString("yyyy-MM-dd");
                            // The rutina receives the entity under evaluation and its result is
                            // cast to DateTime. A result of another type throws and is reported by
                            // the catch.
                            vCond = vCond.Replace(vSplitComparaciones[1].Trim(' '), "DateTime.Parse(\"" + vFecha + "\")");
                        }
                    }

                    /* Si viene pEntidadBase != null y esa entidadbase no tiene esa propiedad seteada */
                    /* Si lo que ponemos por defecto en un campo, le estamos pasando un valor en la condicion y este es el primer campo el que estamos comparando, si no tiene valor no vale la condicion */
                    if ((!vSplitComparaciones[0].Trim().Equals("false") && !vSplitComparaciones[0].Trim().Equals("true")) && !pVieneEntidadBaseNull &&
                        pEntidadBase.GetType().GetProperty(vSplitComparaciones[0].Trim()) != null &&
                        pEntidadBase.GetType().GetProperty(vSplitComparaciones[0].Trim()).GetValue(pEntidadBase, null) == null)
                    {
                        // In evaluation mode, a null property compared with anything but the
                        // literal null is an error. In other modes, or when compared against null,
                        // processing continues.
                        if (pEvaluar && (vSplitComparaciones[1].Trim(' ') != "null"))
                        {
                            return (new CondResultado() { resultado = -1, posicion = pPosicion, mensaje = "La propiedad " + vSplitComparaciones[0].Trim(' ') + "es null y se quiere comparar su valor con " + vSplitComparaciones[1].Trim(' ') });
                        }
                    }
                    else if ((!vSplitComparaciones[0].Trim().Equals("false") && !vSplitComparaciones[0].Trim().Equals("true")) && !pVieneEntidadBaseNull &&
                      pEntidadBase.GetType().GetProperty(vSplitComparaciones[0].Trim()) != null &&
                      pEntidadBase.GetType().GetProperty(vSplitComparaciones[0].Trim()).PropertyType.IsGenericType &&
                      (pEntidadBase.GetType().GetProperty(vSplitComparaciones[0].Trim()).PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>)))
                    {
                        // A Nullable property that currently has a value is compared through
                        // .Value, so the expression sees the underlying type. The replace affects
                        // every occurrence of the operand text in the condition.
                        vCond = vCond.Replace(vSplitComparaciones[0].Trim(' '), vSplitComparaciones[0].Trim(' ') + ".Value");
                    }

                    bool esRutina = false;
                    PropertyInfo vPropiedad = null;
                    CMCampoPSIG vAtributoMetadata = null;
                    bool vPropiedadEsRutinaCondicion;
                    bool vPropiedadRutinaEsCondicion;
                    // Field name with any # removed. The property, metadata and stored-condition
                    // checks below all use it.
                    string nombreCampo = vSplitComparaciones[0].Trim().Replace("#", String.Empty);

                    /* Si estamos evaluando estas cosas no van a ser null nunca, estan en el EntidadBase o en el EntidadPSIG */
                    if (pEvaluar)
                    {
                        // In evaluation mode only the object's own property counts. In other modes
                        // the metadata field is looked up instead, except for the
                        // ParametrosSistema tables, which have no metadata row.
                        vPropiedad = pVieneEntidadBaseNull ? null : pEntidadBase.GetType().GetProperty(nombreCampo);
                    }
                    else if (!EsTablaEspecial(pNombreEntidad))
                    {
                        // For an entity with no entidadpsig row, FirstOrDefault gives null and
                        // reading entidadpsigjson throws, which the catch reports as -1.
                        PSIGEntidadPSIG vEntidadPsig = JsonConvert.DeserializeObject<PSIGEntidadPSIG>(
                            mAmbienteDeEjecucion.ContextEmpresa.entidadpsig.Where(x => x.entidad == pNombreEntidad).FirstOrDefault().entidadpsigjson);
                        vAtributoMetadata = vEntidadPsig.Campos.Where(x => x.NombreCampo == nombreCampo).FirstOrDefault();
                    }
                    PropertyInfo vPropiedadParam = pVieneEntidadBaseNull ? null : pEntidadBase.GetType().GetProperty(nombreCampo);
                    // True when the left operand itself is the code of a stored condition.
                    vPropiedadRutinaEsCondicion = mUtilsCond.ExisteCondicion(nombreCampo);

                    if (vSplitComparaciones[0].Trim().Contains("#"))
                    {
                        if (pEvaluar)
                        {
                            /* True if EntidadBase has a property that contains a condition root inside */
                            if (vPropiedadParam != null)
                            {
                                // With #, the operand names a property whose string value may be a
                                // condition code. This checks that the code exists.
                                vPropiedadEsRutinaCondicion = mUtilsCond.ExisteCondicion((string)vPropiedadParam.GetValue(pEntidadBase, null));
                            }
                            else
                            {
                                vPropiedadEsRutinaCondicion = false;
                            }
                        }
                        else
                        {
                            /* True if EntidadBase has a property that contains a condition root inside */
                            PSIGEntidadPSIG vEntidadPsig = JsonConvert.DeserializeObject<PSIGEntidadPSIG>(
                                mAmbienteDeEjecucion.ContextEmpresa.entidadpsig.Where(x => x.entidad == pNombreEntidad).FirstOrDefault().entidadpsigjson);
                            // Without an object to read, any metadata field with this name is
                            // taken to hold a condition code.
                            vPropiedadEsRutinaCondicion = vEntidadPsig.Campos.Where(x => x.NombreCampo == nombreCampo).FirstOrDefault() != null ? true : false;
                        }
                    }
                    else
                    {
                        vPropiedadEsRutinaCondicion = false;
                    }

                    // A referenced condition is resolved to true or false and put in place of the
                    // operand, so #condfact == true becomes true == true before the compile step.
                    if (vPropiedadRutinaEsCondicion || vPropiedadEsRutinaCondicion)
                    {
                        CondResultado vRecursiveResult2 = null;
                        /* Si está en la definiciones de las condiciones como propiedad necesitamos evaluar un camino correspondiente a lo que hay ahí */
                        if (vPropiedadRutinaEsCondicion)
                        {
                            // A stored condition named directly is parsed against the same entity,
                            // with servicio expansion turned on again.
                            vRecursiveResult2 = ParsearYEvaluarCondicion(mUtilsCond.GetCondicion(vSplitComparaciones[0].Trim()).stringcondicion, pEntidadBase, pNombreEntidad, pEvaluar, pPosicion, true, pVieneEntidadBaseNull, pSintaxis, pGetQuery, pAliasEntidadBase, (vPedazoQuery + " and "), pCamposJoin);
                        }
                        else if (pEvaluar)
                        {
                            /* Evalua si está en la condicion aplicada a la entidadbase: Negocio.condfact, Recibo.condact, Recibo.condrta, etc */
                            condicion vCondicion = mUtilsCond.GetCondicion((string)vPropiedadParam.GetValue(pEntidadBase, null));
                            // The property value is a condition code. That condition is evaluated
                            // against the root object in mEntidadBaseOriginal, under its own
                            // entidadbase name, not against the nested entity.
                            vRecursiveResult2 = ParsearYEvaluarCondicion(vCondicion.stringcondicion, mEntidadBaseOriginal,
                            vCondicion.entidadbase, pEvaluar, pPosicion, true, pVieneEntidadBaseNull, pSintaxis, pGetQuery, pAliasEntidadBase, (vPedazoQuery + " and "), pCamposJoin);
                        }
                        else if (pGetQuery)
                        {
                            // Query mode reads every row of the entity's table. Each row whose
                            // field holds a condition code adds that condition's SQL, and the
                            // alternatives are joined by or inside one exists subquery.
                            Type vEntType = DALUtils.Utiles.GetTipoEntidad(pNombreEntidad);
                            IQueryable vIQueryable = null;
                            if (mContextoSistema != null)
                            {
                                vIQueryable = mContextoSistema.Set(vEntType);
                            }
                            else
                            {
                                vIQueryable = mAmbienteDeEjecucion.ContextEmpresa.Set(vEntType);
                            }

                            bool vPrimeraVez = false;
                            foreach (var vEntidadDB in vIQueryable)
                            {
                                string vCondicionDB = (string)vEntidadDB.GetType().GetProperty(nombreCampo).GetValue(vEntidadDB, null);
                                if (!string.IsNullOrEmpty(vCondicionDB))
                                {
                                    if (!vPrimeraVez)
                                    {
                                        vPedazoQuery = vPedazoQuery + " exists ( SELECT 1 from " + pNombreEntidad + " where " + "( ";
                                        vPrimeraVez = true;
                                    }
                                    // Each alternative is (camposJoin and condition SQL).
                                    // GetQueryCondicion throws for unknown or empty codes, and the
                                    // catch turns that into -1.
                                    vPedazoQuery = vPedazoQuery + "(" + (pCamposJoin) + " and " + GetQueryCondicion(vCondicionDB, pAliasEntidadBase) + ")" + " or ";
                                }
                            }

                            if (vPrimeraVez)
                            {
                                // Removes the final three characters, the or and the space after
                                // it, and then closes the inner group and the exists.
                                vPedazoQuery = vPedazoQuery.Remove(vPedazoQuery.Length - 3) + " )" + " )";
                            }

                            vRecursiveResult2 = new CondResultado();
                            vRecursiveResult2.resultado = 1;
                            vRecursiveResult2.mensaje = vPedazoQuery;
                        }
                        else
                        {
                            // Syntax mode only checks that the reference is well formed, so it
                            // counts as true.
                            vRecursiveResult2 = new CondResultado();
                            vRecursiveResult2.resultado = 1;
                        }
                        if (vRecursiveResult2.resultado == -1)
                        {
                            return vRecursiveResult2;
                        }
                        /* True or False */
                        if (vRecursiveResult2.resultado == 1)
                        {
                            // The outcome replaces the operand text. The rest of the comparison
                            // then goes through the normal compile step below.
                            vCond = vCond.Replace(vSplitComparaciones[0].Trim(), "true");
                        }
                        else
                        {
                            vCond = vCond.Replace(vSplitComparaciones[0].Trim(), "false");
                        }
                    }
                    else
                    {
                        /* Fijarse que se altera la comparación, por ejemplo Descri = RojO, 'R' se convierte en 'r' */
                        if (vPropiedad != null || (vAtributoMetadata != null && vSplitComparaciones[1].Trim()[0] != '#'))
                        {
                            /* Los decimales se comparan aca y la condicion queda resuelta como true o false */
                            if (pEvaluar && vPropiedad.GetValue(pEntidadBase, null) != null && vPropiedad.GetValue(pEntidadBase, null).GetType().FullName.Equals("System.Decimal"))
                            {
                                // Decimal properties are compared here in C#, not in the
                                // expression. The right operand is parsed with the invariant
                                // culture, so a decimal point is a dot, and vCond becomes true; or
                                // false;. Example: importe 12.00 with importe >= 10 gives true;.
                                // The flag makes the compile step parse that literal without the
                                // entity prefix.
                                vPrimeraVezBaseNull = true;
                                decimal vValorCondicion = System.Convert.ToDecimal(vSplitComparaciones[1].Trim(' '), CultureInfo.InvariantCulture);
                                decimal vValorEntidad = (decimal)pEntidadBase.GetType().InvokeMember(vSplitComparaciones[0].Trim(' '), BindingFlags.GetProperty, null, pEntidadBase, null);
                                if (vCond.Contains("=="))
                                {
                                    vCond = (vValorEntidad == vValorCondicion) ? "true;" : "false;";
                                }
                                else if (vCond.Contains("!="))
                                {
                                    vCond = (vValorEntidad != vValorCondicion) ? "true;" : "false;";
                                }
                                else if (vCond.Contains(">="))
                                {
                                    // Checked before > because >= also contains >. Likewise <= is
                                    // checked before <.
                                    vCond = (vValorEntidad >= vValorCondicion) ? "true;" : "false;";
                                }
                                else if (vCond.Contains(">"))
                                {
                                    vCond = (vValorEntidad > vValorCondicion) ? "true;" : "false;";
                                }
                                else if (vCond.Contains("<="))
                                {
                                    vCond = (vValorEntidad <= vValorCondicion) ? "true;" : "false;";
                                }
                                else if (vCond.Contains("<"))
                                {
                                    vCond = (vValorEntidad < vValorCondicion) ? "true;" : "false;";
                                }
                            }
                        }
                        else if (!EsTablaEspecial(pNombreEntidad))
                        {
                            // Neither a property nor a metadata field: a side starting with # is a
                            // rutina call.
                            if (vSplitComparaciones[0].Trim()[0] == '#' || (vSplitComparaciones.Length > 1 && vSplitComparaciones[1].Trim()[0] == '#'))
                            {
                                esRutina = true;
                                if (pEvaluar)
                                {
                                    // In evaluation the rutina comparison's result is returned
                                    // directly. Conjuncts after this one in the same && chain are
                                    // not processed on this path.
                                    return (EvaluarRutina(vSplitComparaciones,
                                        pPosicion, vCond, pEntidadBase, pNombreEntidad, pPrimeraVezServicio, pVieneEntidadBaseNull, pAliasEntidadBase, (vPedazoQuery), pCamposJoin));
                                }
                                if (pGetQuery)
                                {
                                    // Query mode appends and plus the rutina's own SQL in place of
                                    // the # operand.
                                    vPedazoQuery = GetQueryRutina((vPedazoQuery + " and "), vSplitComparaciones, vCond, pNombreEntidad);
                                }
                            }
                        }
                        else
                        {
                            string vNombrePropiedad = vSplitComparaciones[0].Trim();
                            // ParametrosSistema operands must match a public property name of the
                            // system-parameter manejador. In query mode the comparison text is
                            // appended as written.
                            PropertyInfo vPropiedadExistente = EntidadesBases.FactoryManejadores.GetManejador(mAmbienteDeEjecucion, UtilesGral.GetManejadorClass("ManejadorParametrosSistemaCondicion"), false).GetType().GetProperties().Where(x => x.Name == vNombrePropiedad).FirstOrDefault();
                            if (vPropiedadExistente == null)
                            {
                                return (new CondResultado() { resultado = -1, posicion = pPosicion, mensaje = "El parámetro del sistema: " + vNombrePropiedad + " no existe o no es soportado" });
                            }

                            if (pGetQuery)
                            {
                                vPedazoQuery = vPedazoQuery + vCond;
                            }
                        }
                    }

                    /* Casteamos a obj */
                    if (!esRutina)
                    {
                        // A literal true or false, a decimal already resolved, or a null entity
                        // means the text is parsed without the entity prefix. Otherwise the piece
                        // is prefixed with the entity name, so field names resolve through the
                        // registered symbol.
                        if ((vSplittersResult[vCont].Replace('(', ' ').Replace(')', ' ').Contains("false") ||
                            vSplittersResult[vCont].Replace('(', ' ').Replace(')', ' ').Contains("true")) || vPrimeraVezBaseNull || pVieneEntidadBaseNull)
                        {
                            /* Si la Entidadbase es null, en el where mando todo null y sigo concatenando ands */
                            if (pVieneEntidadBaseNull)
                            {
                                /* Only left part */
                                string[] vOperadores = { "==", "!=", "<", "<=", ">=", ">" };
                                // With no entity the left operand is replaced by the empty string
                                // literal '', so the expression parses without reading any
                                // property.
                                string[] vResultadoOperadores = vCond.Split(vOperadores, StringSplitOptions.None);
                                vCompiled.StringToParse = vCond.Replace(vResultadoOperadores[0].Trim(), "''");
                                vCompiled.TypeRegistry = vRegistry;
                            }
                            else
                            {
                                vCompiled.StringToParse = vCond;
                                vCompiled.TypeRegistry = vRegistry;
                            }
                        }
                        else
                        {
                            vCompiled.StringToParse = pNombreEntidad + "." + vCond;
                            vCompiled.TypeRegistry = vRegistry;
                        }
                        vCompiled.TypeRegistry.RegisterDefaultTypes();
                        vCompiled.ExpressionType = CompiledExpressionType.BooleanExpression;

                        /* Si es el evaluador lo hacemos aca y retornamos si no pasa y si no seguimos con las condiciones */
                        if (pEvaluar)
                        {
                            // Evaluation ends here for a normal comparison. True moves on to the
                            // next conjunct; anything else returns resultado 0 with this call's
                            // offset.
                            object result = vCompiled.Eval();
                            if (result.ToString() == "True")
                            {
                                continue;
                            }
                            else
                            {
                                return (new CondResultado() { resultado = 0, posicion = pPosicion, mensaje = "" });
                            }
                        }

                        /* Si no tiene que evaluar no lo va a evaluar! lo va a dejar siempre valido, SOLO chequea sintaxis de lo que va a escribir en el archivo */
                        /* vCond es la condición completa, la necesito parser y tomar el primer operador */
                        string[] vOperadores2 = { "==", "!=", "<=", "<", ">=", ">" };
                        // Split on the six comparison operators. Element 0 is the field side and
                        // element 1 the value side, which still carries the trailing semicolon.
                        string[] vResultadoOperadores2 = vCond.Split(vOperadores2, StringSplitOptions.None);

                        /* InicioIndex + la posicion dt este string + length de los splitters */
                        int vInicioPosicionCondicion = pPosicion;
                        // Same value as vInicioConPosicion: the call's own offset plus the lengths
                        // of the earlier pieces.
                        for (int i = 0; i < vCont; i++)
                        {
                            vInicioPosicionCondicion += vSplittersResult[i].Length;
                        }

                        if (vResultadoOperadores2.Count() > 1)
                        {
                            /* Comprobamos si existe el campo en la entidad. */
                            if (!EsTablaEspecial(pNombreEntidad))
                            {
                                // An entity missing from entidadpsig is an error in syntax and
                                // query modes.
                                PSIGDatos.entidadpsig vEntidadpsig = mAmbienteDeEjecucion.ContextEmpresa.entidadpsig.Where(x => x.entidad == pNombreEntidad).FirstOrDefault();
                                if (vEntidadpsig == null)
                                {
                                    return (new CondResultado() { resultado = -1, posicion = vInicioPosicionCondicion, mensaje = "No existe la entidad: " + pNombreEntidad });
                                }
                                // A literal true or false on the left, for example after a
                                // resolved reference, needs no field check.
                                if (!string.Equals(vResultadoOperadores2[0].Trim(' ').ToLowerInvariant(), "true") && !string.Equals(vResultadoOperadores2[0].Trim(' ').ToLowerInvariant(), "false"))
                                {
                                    PSIGEntidadPSIG vPsigEntidad = JsonConvert.DeserializeObject<GenericClases.PSIGEntidadPSIG>(vEntidadpsig.entidadpsigjson);
                                    bool vCampoExiste = false;
                                    foreach (CMCampoPSIG vCampoMetadata in vPsigEntidad.Campos)
                                    {
                                        /* Si el campo contiene CompareTo (es lo que armamos al parsear las condiciones en Eval() ) pues debemos controlar solo hasta CompareTo */
                                        if (vResultadoOperadores2[0].Trim(' ').IndexOf(".CompareTo") != -1)
                                        {
                                            // As in the family path, a CompareTo operand is
                                            // matched on the text before .CompareTo. Otherwise the
                                            // whole left operand must equal a metadata field name,
                                            // ignoring case.
                                            if (vCampoMetadata.NombreCampo.ToLowerInvariant() == vResultadoOperadores2[0].Trim(' ').Substring(0, vResultadoOperadores2[0].Trim(' ').IndexOf(".CompareTo")).ToLowerInvariant())
                                            {
                                                vCampoExiste = true;
                                                break;
                                            }
                                            continue;
                                        }

                                        if (vCampoMetadata.NombreCampo.ToLowerInvariant() == vResultadoOperadores2[0].Trim(' ').ToLowerInvariant())
                                        {
                                            vCampoExiste = true;
                                            break;
                                        }
                                    }

                                    if (!vCampoExiste)
                                    {
                                        return (new CondResultado() { resultado = -1, posicion = vInicioPosicionCondicion, mensaje = "El campo: " + vResultadoOperadores2[0].Trim(' ') + " no existe en la entidad: " + pNombreEntidad });
                                    }

                                    if (pGetQuery)
                                    {
                                        string vOperador = GetOperador(vCond);
                                        if (string.IsNullOrEmpty(vOperador))
                                        {
                                            return (new CondResultado() { resultado = -1, posicion = (pPosicion), mensaje = "El operador de la condición: " + vCond + " no es soportado" });
                                        }
                                        if (!(string.IsNullOrEmpty(pAliasEntidadBase)))
                                        {
                                            // Conjuncts after the first are joined with and. The
                                            // first one follows whatever the caller already put in
                                            // the accumulator.
                                            if (vCont > 0)
                                            {
                                                vPedazoQuery = vPedazoQuery + " and ";
                                            }
                                            // The value side still ends with the semicolon added
                                            // for the expression parser, so it is removed before
                                            // the value goes into SQL. Example: alias c and codigo
                                            // == "A"; give c.codigo = "A".
                                            if (vResultadoOperadores2[1].EndsWith(";"))
                                            {
                                                vPedazoQuery = vPedazoQuery + " " + pAliasEntidadBase + "." + nombreCampo + " " + GetOperadorQuery(vOperador) + " " + vResultadoOperadores2[1].Trim().Remove(vResultadoOperadores2[1].Trim().Length - 1);
                                            }
                                            else
                                            {
                                                vPedazoQuery = vPedazoQuery + " " + pAliasEntidadBase + "." + nombreCampo + " " + GetOperadorQuery(vOperador) + " " + vResultadoOperadores2[1].Trim();
                                            }
                                        }
                                        else
                                        {
                                            // Without an alias the comparison becomes an exists
                                            // subquery on the related table, correlated by the
                                            // pCamposJoin text from ObtenerDatos.
                                            if (vResultadoOperadores2[1].EndsWith(";"))
                                            {
                                                vPedazoQuery = vPedazoQuery + " exists ( SELECT 1 from " + pNombreEntidad + " where " + pCamposJoin + " and " + pNombreEntidad + "." + nombreCampo + " " + GetOperadorQuery(vOperador) + " " + vResultadoOperadores2[1].Trim().Remove(vResultadoOperadores2[1].Trim().Length - 1) + " ) ";
                                            }
                                            else
                                            {
                                                vPedazoQuery = vPedazoQuery + " exists ( SELECT 1 from " + pNombreEntidad + " where " + pCamposJoin + " and " + pNombreEntidad + "." + nombreCampo + " " + GetOperadorQuery(vOperador) + " " + vResultadoOperadores2[1].Trim() + " ) ";
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // ParametrosSistema tables are checked against the manejador's
                                // property names instead of metadata.
                                string vNombrePropiedad = vResultadoOperadores2[0].Trim(' ');
                                PropertyInfo vPropiedadExistente = EntidadesBases.FactoryManejadores.GetManejador(mAmbienteDeEjecucion, UtilesGral.GetManejadorClass("ManejadorParametrosSistemaCondicion"), false).GetType().GetProperties().Where(x => x.Name == vNombrePropiedad).FirstOrDefault();
                                if (vPropiedadExistente == null)
                                {
                                    return (new CondResultado() { resultado = -1, posicion = pPosicion, mensaje = "El parámetro del sistema: " + vNombrePropiedad + " no existe o no es soportado" });
                                }

                                if (pGetQuery)
                                {
                                    vPedazoQuery = vPedazoQuery + vCond;
                                }
                            }
                            continue;
                        }

                        // A piece without any comparison operator is rejected with that piece's
                        // offset.
                        return (new CondResultado() { resultado = -1, posicion = vInicioPosicionCondicion, mensaje = "La condición se encuentra mal formada" });
                    }
                }

                /* TODA RUTINAS DE CONDICIONES POR SEGURIDAD RETORNA TRUE POR SI ESA RUTINA NO LA AGARRA EL COMPILADOR EN EL DLL DE FACTHOMOLOGADA */
                if (!pGetQuery)
                {
                    // Every conjunct held, or passed its checks.
                    return (new CondResultado() { resultado = 1, posicion = pPosicion, mensaje = "" });
                }
                // Query mode returns the accumulated SQL fragment in mensaje.
                return (new CondResultado() { resultado = 1, posicion = pPosicion, mensaje = (vPedazoQuery) });
            }
            catch (Exception ex)
            {
                // Any exception in this call becomes resultado -1 with posicion -1, the message
                // and the inner exception text. Each recursive call catches its own exceptions in
                // the same way.
                return (new CondResultado() { resultado = -1, posicion = -1, mensaje = "MESSAGE: " + ex.Message + " INNER EXCEPTION: " + ex.InnerException });
            }
        }

        /// <summary>
        /// Runs the rutina on the entity, then writes its value in lowercase followed by the
        /// operator and the right operand, and evaluates that text as a new condition. Lowercasing
        /// turns a boolean True into the literal true, which the compile step parses without the
        /// entity prefix. Example: a rutina returning True with #r == true becomes true == true.
        /// </summary>
        private CondResultado EvaluarRutina(string[] pCondSplit, int pPosicion, string pCond, Object pEntidadBase,
            string pNombreEntidad, bool pPrimeraVezServicio, bool pVieneEntidadBaseNull, string pAliasEntidadBase, string pPedazoQuery, string pCamposJoin)
        {

            IRutinaCondicion vRutina = GetRutinaCondicion(pCondSplit);

            // The operator is checked before the rutina runs, so an unsupported operator never
            // invokes it.
            string vOperador = GetOperador(pCond);
            if (string.IsNullOrEmpty(vOperador))
            {
                return (new CondResultado() { resultado = -1, posicion = (pPosicion), mensaje = "El operador de la condición: " + pCond + " no es soportado" });
            }
            Object vRetorno = vRutina.Evaluar(pEntidadBase);
            string vCondRutina = vRetorno.ToString().ToLowerInvariant() + " " + vOperador + " " + pCondSplit[1].Trim();

            /* Por que el primer servicio siempre va a ser uno de componente y no de click contrario tenemos que evitar las incongruencias del flag */
            return (ParsearYEvaluarCondicion(vCondRutina, pEntidadBase, pNombreEntidad, true, pPosicion, pPrimeraVezServicio, pVieneEntidadBaseNull, false, false, pAliasEntidadBase, pPedazoQuery, pCamposJoin));
        }

        /// <summary>
        /// Picks the operand to load as a rutina: the left one when it starts with #, otherwise the
        /// right one.
        /// </summary>
        private IRutinaCondicion GetRutinaCondicion(string[] pCondSplit)
        {
            /* Solo para evaluar, muy importante que no reinicialize esto en el query */
            if (pCondSplit[0].Trim()[0] == '#')
            {
                return GetRutinaCondicion(pCondSplit[0]);
            }

            return GetRutinaCondicion(pCondSplit[1]);
        }

        /// <summary>
        /// Builds the SQL for a rutina comparison. The rutina's GetQuery text takes the place of
        /// the # operand and the operator is mapped to SQL. Example: #r == 1 gives the prefix
        /// followed by the rutina SQL, then = 1.
        /// </summary>
        private string GetQueryRutina(string pPedazoQuery, string[] pCondSplit, string pCond, string pNombreEntidadBase)
        {
            string vRetorno = GetRutinaCondicion(pCondSplit).GetQuery(pNombreEntidadBase);
            string vOperador = GetOperador(pCond);

            if (pCondSplit[0].Trim()[0] == '#')
            {
                return (pPedazoQuery + vRetorno + " " + GetOperadorQuery(vOperador) + " " + pCondSplit[1].Trim());
            }

            return (pPedazoQuery + pCondSplit[0].Trim() + " " + GetOperadorQuery(vOperador) + " " + vRetorno);
        }

        /// <summary>
        /// Returns the first operator found in the order &gt;=, &gt;, &lt;=, &lt;, ==, !=, or null
        /// when none is present. The two-character forms come first because text containing &gt;=
        /// also contains &gt;.
        /// </summary>
        private string GetOperador(string pCond)
        {
            if (pCond.Contains(">="))
            {
                return ">=";
            }
            if (pCond.Contains(">"))
            {
                return ">";
            }
            if (pCond.Contains("<="))
            {
                return "<=";
            }
            if (pCond.Contains("<"))
            {
                return "<";
            }
            if (pCond.Contains("=="))
            {
                return "==";
            }
            if (pCond.Contains("!="))
            {
                return "!=";
            }

            return null;
        }

        /// <summary>
        /// Maps C# equality operators to SQL: == becomes = and != becomes &lt;&gt;. The ordering
        /// operators are written the same in both.
        /// </summary>
        private string GetOperadorQuery(string pOperador)
        {
            if (pOperador.Equals("=="))
            {
                return "=";
            }
            if (pOperador.Equals("!="))
            {
                return "<>";
            }
            return pOperador;

        }

        /// <summary>
        /// Copies caractfami, caractgrupo and caractsubgrupo from the first parstk row; the
        /// family-code expansions use them as segment lengths. With no parstk row, reading them
        /// throws.
        /// </summary>
        private FamiliaGrupoSubGrupo GetFamiliaGrupoItem()
        {
            parstk vParametrosStock = mAmbienteDeEjecucion.ContextEmpresa.parstk.FirstOrDefault();
            return new FamiliaGrupoSubGrupo() { familia = vParametrosStock.caractfami, grupo = vParametrosStock.caractgrupo, subgrupo = vParametrosStock.caractsubgrupo };
        }

        /// <summary>
        /// Resolves one relation segment of the form [name(filter)]. In evaluation mode it returns
        /// the related object or collection reached from pClave, reading rows from the database
        /// when the navigation property is an empty collection. In syntax and query modes it only
        /// checks the relation in the metadata. It then returns the related table name as both
        /// entity and name, plus the SQL join text in query mode.
        /// </summary>
        private ResultadoObtenerDatos ObtenerDatos(string pEntidad, Object pClave, bool pEvaluar, int pPosicion, string pNombreEntidad, bool pSintaxis, bool pGetQuery, string pAliasEntidadBase)
        {
            ResultadoObtenerDatos vResultado = new ResultadoObtenerDatos();
            // Text between [ and (. Example: [lineas(codigo='A')] gives lineas.
            string vNombreEntidad = pEntidad.Split('[')[1].Split('(')[0].Trim();
            object vEntidadDevuelta = null;
            string vNombreEntidadParametrosSistema = "ManejadorParametrosSistemaCondicion";

            if (pEvaluar)
            {
                if (EsTablaEspecial(vNombreEntidad))
                {
                    // ParametrosSistema segments resolve to the system-parameter manejador, whose
                    // properties are then compared like fields.
                    vEntidadDevuelta = EntidadesBases.FactoryManejadores.GetManejador(mAmbienteDeEjecucion, UtilesGral.GetManejadorClass("ManejadorParametrosSistemaCondicion"), false);
                }
                else
                {
                    // Reads the navigation property of that name by reflection. A missing property
                    // throws and is reported by the caller's catch.
                    vEntidadDevuelta = pClave.GetType().InvokeMember(vNombreEntidad, System.Reflection.BindingFlags.GetProperty, null, pClave, null);
                }

                if (vEntidadDevuelta == null)
                {
                    vResultado.resultado = false;
                    vResultado.posicion = pPosicion;
                    vResultado.mensaje = "Entidad null: " + vNombreEntidad;
                    vResultado.entidad = null;
                    vResultado.nombreEntidad = vNombreEntidad;
                    return (vResultado);
                }
                /* Si es una lista y no tiene elementos la buscamos en la base de datos */
                else if (vEntidadDevuelta.GetType().GetProperty("Count") != null &&
                    ((int)vEntidadDevuelta.GetType().GetProperty("Count").GetValue(vEntidadDevuelta, null)) == 0)
                {
                    Object vEntidadDependiente = null;
                    string vNombreEntidadRelacionada = "";
                    List<CampoRelacion> vCamposJoin = null;
                    string vRelacionesWhere = "";

                    // An empty navigation collection may simply not be loaded. The relation is
                    // therefore looked up in the current entity's metadata by navigable name,
                    // ignoring case, to get the destination table and join fields.
                    PSIGEntidadPSIG vEntidadPsig = JsonConvert.DeserializeObject<PSIGEntidadPSIG>(
                        mAmbienteDeEjecucion.ContextEmpresa.entidadpsig.Where(x => x.entidad == pNombreEntidad).FirstOrDefault().entidadpsigjson);
                    foreach (EntidadRelacionPSIG vRelacion in vEntidadPsig.ListaRelaciones)
                    {
                        if (vRelacion.EntidadNavegable.ToLowerInvariant() == vNombreEntidad.ToLowerInvariant())
                        {
                            vNombreEntidadRelacionada = vRelacion.TablaDestino;
                            vCamposJoin = vRelacion.CamposJoin;
                            break;
                        }
                    }

                    /* Asignamos los valores del join */
                    List<object> vValoresJoin = new List<object>();
                    // Positional parameter index. Each join field gets the next @n, valued from
                    // the matching Origen property of pClave.
                    int vCount = 0;
                    foreach (CampoRelacion vRelacionesJoin in vCamposJoin)
                    {
                        vRelacionesWhere = vRelacionesWhere + " " + vRelacionesJoin.Destino + " == @" + vCount + " && ";
                        vValoresJoin.Add(pClave.GetType().GetProperty(vRelacionesJoin.Origen).GetValue(pClave, null));
                        vCount++;
                    }
                    // Drops the trailing space-&&-space left by the loop. Example with two join
                    // fields: codigo == @0 && fecha == @1.
                    vRelacionesWhere = vRelacionesWhere.Remove(vRelacionesWhere.Length - 4);

                    /* Verificamos si tiene condición la relación */
                    if (!string.IsNullOrEmpty(pEntidad.Split('[')[1].Split('(')[1].Split(')')[0]))
                    {
                        // Any filter inside the parentheses is appended with single quotes turned
                        // into double quotes, which Dynamic LINQ uses for string literals.
                        vRelacionesWhere = vRelacionesWhere + " && " + pEntidad.Split('[')[1].Split('(')[1].Split(')')[0].Replace("'", "\"");
                    }

                    Type vEntType = DALUtils.Utiles.GetTipoEntidad(vNombreEntidadRelacionada);
                    IQueryable vIQueryable = null;
                    if (mContextoSistema != null)
                    {
                        // The query runs on the system context when set, otherwise on the company
                        // context.
                        vIQueryable = mContextoSistema.Set(vEntType).Where(vRelacionesWhere, vValoresJoin.ToArray());
                    }
                    else
                    {
                        vIQueryable = mAmbienteDeEjecucion.ContextEmpresa.Set(vEntType).Where(vRelacionesWhere, vValoresJoin.ToArray());
                    }

                    if (pEvaluar)
                    {
                        // Enumerating keeps only the last row. With no rows the entity stays null,
                        // and the caller then treats it as a null entity.
                        foreach (object vEntidad in vIQueryable)
                        {
                            vEntidadDependiente = vEntidad;
                        }
                        vResultado.resultado = true;
                        vResultado.posicion = pPosicion;
                        vResultado.mensaje = "";
                        vResultado.entidad = vEntidadDependiente;
                        vResultado.nombreEntidad = vNombreEntidadRelacionada;
                        return (vResultado);
                    }

                    if (vIQueryable.Count() == 0)
                    {
                        vResultado.resultado = true;
                        vResultado.posicion = pPosicion;
                        vResultado.mensaje = "";
                        vResultado.entidad = vEntidadDependiente;
                        vResultado.nombreEntidad = vNombreEntidadRelacionada;

                        return vResultado;
                    }
                    else
                    {
                        vResultado.resultado = false;
                        vResultado.posicion = pPosicion;
                        vResultado.mensaje = "No se proporcionó una clave única para la proyección";
                        vResultado.entidad = null;
                        vResultado.nombreEntidad = vNombreEntidadRelacionada;
                        return vResultado;
                    }
                }
                else if (vEntidadDevuelta.GetType().GetProperty("Count") == null)
                {
                    vResultado.resultado = true;
                    vResultado.posicion = pPosicion;
                    vResultado.mensaje = "";
                    vResultado.entidad = vEntidadDevuelta;
                    // For the special table the manejador's name is used, otherwise the name of
                    // the object's base class.
                    vResultado.nombreEntidad = EsTablaEspecial(vNombreEntidad) ? vNombreEntidadParametrosSistema : vEntidadDevuelta.GetType().BaseType.Name;

                    /* 29/12/2015 - PARA CASOS ESPECIALES COMO CHEQUEAR ALGUN PARAMETRO QUE ESTA EN PARSTK  */
                    return vResultado;
                }
                else if ((int)vEntidadDevuelta.GetType().GetProperty("Count").GetValue(vEntidadDevuelta, null) > 1)
                {
                    /* Verificamos que sea una lista enumerable */
                    IEnumerable vEnumerableEntidad = (vEntidadDevuelta) as IEnumerable;
                    // With several elements and an = filter, the first element whose property
                    // equals the filter value is returned. Without a filter the whole list is
                    // returned for the caller to iterate.
                    if (vEnumerableEntidad != null)
                    {
                        /* 24/02/2015 - NOS TIENE QUE DEVOLVER CUANDO ENCUENTRE LA PRIMERA ENTIDAD CON QUE CUMPLA LA PARTE DE LA LISTA */
                        if (pEntidad.Split('[')[1].Split('(')[1].Contains('='))
                        {
                            foreach (object vEntidad in vEnumerableEntidad)
                            {
                                // Filter syntax is property=value: the property is the text before
                                // = and the value the text after it, up to ).
                                Object vValorAComparar = vEntidad.GetType().GetProperty(pEntidad.Split('[')[1].Split('(')[1].Split('=')[0].Trim()).GetValue(vEntidad, null);
                                if (vValorAComparar.GetType().FullName.Equals("System.String"))
                                {
                                    // String values are compared with the text between the first
                                    // pair of single quotes, case-sensitively. Example:
                                    // (codigo='A1') matches codigo A1.
                                    if (vValorAComparar.Equals(pEntidad.Split('[')[1].Split('(')[1].Split('=')[1].Split(')')[0].Split('\'')[1]))
                                    {
                                        vResultado.resultado = true;
                                        vResultado.posicion = pPosicion;
                                        vResultado.mensaje = "";
                                        vResultado.entidad = vEntidad;
                                        vResultado.nombreEntidad = pEntidad.Split('[')[1].Split('(')[0];
                                        return vResultado;
                                    }
                                }
                                else if (vValorAComparar.GetType().FullName.Equals("System.Decimal"))
                                {
                                    // Decimal, DateTime and int values use the unquoted text,
                                    // converted with the current culture.
                                    if ((decimal)vValorAComparar == System.Convert.ToDecimal(pEntidad.Split('[')[1].Split('(')[1].Split('=')[1].Split(')')[0].Split('\'')[0]))
                                    {
                                        vResultado.resultado = true;
                                        vResultado.posicion = pPosicion;
                                        vResultado.mensaje = "";
                                        vResultado.entidad = vEntidad;
                                        vResultado.nombreEntidad = pEntidad.Split('[')[1].Split('(')[0];
                                        return vResultado;
                                    }
                                }
                                else if (vValorAComparar.GetType().FullName.Equals("System.DateTime"))
                                {
                                    if (DateTime.Compare((System.DateTime)vValorAComparar, System.Convert.ToDateTime(pEntidad.Split('[')[1].Split('(')[1].Split('=')[1].Split(')')[0].Split('\'')[0])) == 0)
                                    {
                                        vResultado.resultado = true;
                                        vResultado.posicion = pPosicion;
                                        vResultado.mensaje = "";
                                        vResultado.entidad = vEntidad;
                                        vResultado.nombreEntidad = pEntidad.Split('[')[1].Split('(')[0];
                                        return vResultado;
                                    }
                                }
                                else if (vValorAComparar.GetType().FullName.Equals("System.Int32"))
                                {
                                    if ((int)vValorAComparar == System.Convert.ToInt32(pEntidad.Split('[')[1].Split('(')[1].Split('=')[1].Split(')')[0].Split('\'')[0]))
                                    {
                                        vResultado.resultado = true;
                                        vResultado.posicion = pPosicion;
                                        vResultado.mensaje = "";
                                        vResultado.entidad = vEntidad;
                                        vResultado.nombreEntidad = pEntidad.Split('[')[1].Split('(')[0];
                                        return vResultado;
                                    }
                                }
                            }
                        }
                        else
                        {
                            vResultado.resultado = true;
                            vResultado.posicion = pPosicion;
                            vResultado.mensaje = "";
                            vResultado.entidad = vEntidadDevuelta;
                            vResultado.nombreEntidad = pEntidad.Split('[')[1].Split('(')[0];
                            return vResultado;
                        }
                    }
                }
                else
                {
                    /* Lleva a un solo resultado lo que quedo dentro del parentesis si es que hay algo */
                    if (pEntidad.Split('[')[1].Split('(')[1].Contains('='))
                    {
                        // A single-element list with a filter yields that one element. The filter
                        // value is not compared on this path.
                        IEnumerable vEnumerableEntidad = (vEntidadDevuelta) as IEnumerable;
                        if (vEnumerableEntidad != null)
                        {
                            foreach (object vEntidad in vEnumerableEntidad)
                            {
                                vResultado.entidad = vEntidad;
                            }
                        }
                        else
                        {
                            vResultado.entidad = null;
                        }
                    }
                    else
                    {
                        vResultado.resultado = true;
                        vResultado.posicion = pPosicion;
                        vResultado.mensaje = "";
                        vResultado.entidad = vEntidadDevuelta;
                        vResultado.nombreEntidad = pEntidad.Split('[')[1].Split('(')[0];
                        return vResultado;
                    }
                }

                // Reached when no list element matched the filter, or when the value was not
                // enumerable. The segment still counts as found, with whatever entity was set, or
                // null if none was.
                vResultado.resultado = true;
                vResultado.posicion = pPosicion;
                vResultado.mensaje = "";
                vResultado.nombreEntidad = pEntidad.Split('[')[1].Split('(')[0];
                return vResultado;
            }
            else
            {
                // Syntax and query modes: the relation name is taken from the segment, lowercased,
                // with any alprincipal or aldependiente suffix removed.
                string vNombreEntidadRelacionada = RelacionConsigoMisma(pEntidad);
                PSIGDatos.entidadpsig vEntidadpsig = mAmbienteDeEjecucion.ContextEmpresa.entidadpsig.Where(x => x.entidad == pNombreEntidad).FirstOrDefault();
                if (vEntidadpsig == null)
                {
                    vResultado.resultado = false;
                    vResultado.posicion = pPosicion;
                    vResultado.mensaje = "No existe la entidad: " + pNombreEntidad;
                    vResultado.entidad = null;
                    vResultado.nombreEntidad = vNombreEntidad;
                    return vResultado;
                }
                PSIGEntidadPSIG vPsigEntidad = JsonConvert.DeserializeObject<PSIGEntidadPSIG>(vEntidadpsig.entidadpsigjson);

                bool vExisteNombreRelacion = false;
                string vNombreRelacion = "";
                string vWhereRelacionDepen = "";

                /* Verificamos si la entidad nos tira error porque la propiedad no existe */
                foreach (EntidadRelacionPSIG vRelacion in vPsigEntidad.ListaRelaciones)
                {
                    // Compared exactly against the lowercased name, so only relations whose
                    // navigable name is lowercase in the metadata match here.
                    if (vRelacion.EntidadNavegable == vNombreEntidadRelacionada)
                    {
                        vNombreRelacion = vRelacion.TablaDestino;
                        vExisteNombreRelacion = true;
                        if (pGetQuery)
                        {
                            foreach (CampoRelacion vCamposJoin in vRelacion.CamposJoin)
                            {
                                // Join text for the exists subqueries: each destination field
                                // equals the alias's origin field, and the pairs are joined by
                                // AND. Remove drops the trailing AND and its space. Example:
                                // lineas.codigo = f.codigo AND lineas.fecha = f.fecha.
                                vWhereRelacionDepen = vWhereRelacionDepen + vNombreRelacion + "." + vCamposJoin.Destino + " = " + pAliasEntidadBase + "." + vCamposJoin.Origen + " AND ";
                            }
                            vWhereRelacionDepen = vWhereRelacionDepen.Remove(vWhereRelacionDepen.Length - 4);
                        }
                        break;
                    }
                }

                /* Si es una tabla especial no va a encontrarlo porque es una relacion que armamos nosotros psig.ev */
                if (!vExisteNombreRelacion && EsTablaEspecial(vNombreEntidad))
                {
                    // ParametrosSistema has no metadata relation, so the manejador name is used as
                    // the table name.
                    vNombreRelacion = vNombreEntidadParametrosSistema;
                    vExisteNombreRelacion = true;
                }

                if (!vExisteNombreRelacion)
                {
                    vResultado.resultado = false;
                    vResultado.posicion = pPosicion;
                    vResultado.mensaje = "No existe la relacion: " + vNombreEntidadRelacionada;
                    vResultado.entidad = null;
                    vResultado.nombreEntidad = pEntidad.Split('[')[1].Split('(')[0];
                    return vResultado;
                }

                vResultado.resultado = true;
                vResultado.posicion = pPosicion;
                vResultado.mensaje = "";
                // The entity is the table name string. For this reason the type check at the start
                // of ParsearYEvaluarCondicion accepts a string equal to the entity name.
                vResultado.entidad = vNombreRelacion;
                vResultado.nombreEntidad = vNombreRelacion;
                vResultado.camposJoin = vWhereRelacionDepen;
                return vResultado;
            }
        }

        /* Ej Recibo.renDesdePrincipal[ accede la entidad recursiva true ] lo de adelante del principal, reemplazo por Recibo y me fijo */
        private string RelacionConsigoMisma(string pEntidad)
        {
            // Example: [lineasaldependiente(x)] gives lineas. The whole name is lowercased first,
            // and only the first matching suffix is removed.
            string[] vPrincipalDependiente = new string[] { "alprincipal", "aldependiente" };
            string vEntidadCondicion = pEntidad.Split('[')[1].Split('(')[0].ToLowerInvariant();

            foreach (string vPrinDepen in vPrincipalDependiente)
            {
                if (vEntidadCondicion.EndsWith(vPrinDepen))
                {
                    vEntidadCondicion = vEntidadCondicion.Remove(vEntidadCondicion.Length - vPrinDepen.Length);
                    break;
                }
            }
            return vEntidadCondicion;
        }

        private bool EsTablaEspecial(string pNombreEntidad)
        {
            // Both names refer to the system-parameter manejador: the name written in conditions
            // and the name ObtenerDatos returns for the entity.
            return (pNombreEntidad.Equals("ParametrosSistema") || pNombreEntidad.Equals("ManejadorParametrosSistemaCondicion"));
        }

        /// <summary>
        /// Loads the rutina named by the operand after its leading #; for example, #calc loads
        /// calc. Dependencies not supplied to the constructor are created on first use and kept in
        /// the fields for later calls: a ManejadorFactura from the factory, the DALRutinasFactura
        /// library name, and the business concept from GetConceptoFactura.
        /// </summary>
        private IRutinaCondicion GetRutinaCondicion(string pCond)
        {
            if (this.mManejador == null)
            {
                this.mManejador = EntidadesBases.FactoryManejadores.GetManejador(mAmbienteDeEjecucion, UtilesGral.GetManejadorClass("ManejadorFactura"), true);
            }
            if (string.IsNullOrEmpty(this.mLibreria))
            {
                this.mLibreria = "DALRutinasFactura";
            }
            if (this.mNegocioPSIG == null)
            {
                // The manejador must implement IManejadorFactura for this cast, including one
                // supplied through the constructor.
                this.mNegocioPSIG = (NegocioPSIG)((IManejadorFactura)this.mManejador).GetConceptoFactura(this.mAmbienteDeEjecucion, false);
            }

            return ((IRutinaCondicion)UtilesRutinas.GetRutina(pCond.Trim().Substring(1), this.mAmbienteDeEjecucion, this.mManejador, this.mNegocioPSIG, this.mLibreria));
        }

        /// <summary>
        /// Fetches the stored condition and parses it in query mode with no entity
        /// (pVieneEntidadBaseNull set), so field checks rely on metadata only. Missing or empty
        /// conditions throw, and so does any result other than 1, carrying the parser's message.
        /// The fragment is wrapped in parentheses so it can be combined with other clauses.
        /// </summary>
        private string GetQueryCondicion(string pCodigoCondicion, string pAliasEntidadBase)
        {
            condicion vCond = mUtilsCond.GetCondicion(pCodigoCondicion);
            if (vCond == null)
            {
                throw new Exception("No existe condición: " + pCodigoCondicion + " en la base de datos: " + mAmbienteDeEjecucion.ContextEmpresa.Database.Connection.Database + " en el servidor: " + mAmbienteDeEjecucion.ContextEmpresa.Database.Connection.DataSource);
            }
            if (string.IsNullOrEmpty(vCond.stringcondicion))
            {
                throw new Exception("La condición: " + pCodigoCondicion + " en la base de datos: " + mAmbienteDeEjecucion.ContextEmpresa.Database.Connection.Database + " en el servidor: " + mAmbienteDeEjecucion.ContextEmpresa.Database.Connection.DataSource + " es vacía o null");
            }
            CondResultado vRetorno = ParsearYEvaluarCondicion(vCond.stringcondicion, null, vCond.entidadbase, false, 0, true, true, false, true, pAliasEntidadBase, null, null);
            if (vRetorno.resultado == 1)
            {
                return " ( " + vRetorno.mensaje + " ) ";
            }
            throw new Exception(vRetorno.mensaje);
        }
    }
}
