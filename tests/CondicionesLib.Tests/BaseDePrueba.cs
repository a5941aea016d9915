/*
 * Builds a new SQLite database for each test and fills it with the rows that every expected result
 * in the other test files is worked out from. CrearArchivo makes a uniquely named file in the temp
 * folder and runs schema.sql on it. Crear adds the seed rows and wraps the file in an
 * AmbienteDeEjecucion, and CrearCondiciones hands that environment to a new Condiciones. Factura
 * and Contar read back through the environment's own context, so they also see rows a test has
 * inserted since. Changing a seeded row here shifts results across all the test classes.
 */
using System;
using System.IO;
using System.Linq;
using PSIGDatos;
using PsigInterfaces;

namespace CondicionesLib.Tests
{
    /// <summary>
    /// Crea una base SQLite nueva con schema.sql y unas pocas filas: tres facturas (F1 USD 150,
    /// F2 EUR 200, F3 USD 50) con enlaces, líneas y créditos, y parstk con largos 2, 2, 2.
    /// </summary>
    public static class BaseDePrueba
    {
        /// <summary>
        /// Fecha1 and Fecha2 are consecutive days of one year and Fecha3 falls in the year before,
        /// so the tests' date comparisons separate invoice 7 from invoices 1 and 2.
        /// </summary>
        public static readonly DateTime Fecha1 = new DateTime(2024, 3, 10);
        public static readonly DateTime Fecha2 = new DateTime(2024, 3, 11);
        public static readonly DateTime Fecha3 = new DateTime(2023, 12, 20);

        public static string CrearArchivo()
        {
            // The GUID in the name gives each call its own file, so one test's inserts do not
            // reach another's database.
            string vArchivo = Path.Combine(Path.GetTempPath(), "condiciones_" + Guid.NewGuid().ToString("N") + ".db");
            using (EmpresaEntities vContexto = new EmpresaEntities(vArchivo))
            {
                // schema.sql is read from a PSIGDatos folder beside the test binaries, so it has
                // to be copied to the output directory.
                vContexto.Database.ExecuteSqlCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "PSIGDatos", "schema.sql")));
            }
            return vArchivo;
        }

        public static AmbienteDeEjecucion Crear()
        {
            string vArchivo = CrearArchivo();
            using (EmpresaEntities vContexto = new EmpresaEntities(vArchivo))
            {
                // The three lengths of 2 split a six-character familia code into pairs, so
                // '010203' gives Familia '01', Grupo '02' and Item '03' in EvaluarTests.
                vContexto.parstk.Add(new parstk() { codigo = "1", caractfami = 2, caractgrupo = 2, caractsubgrupo = 2 });
                // Invoice 1 is USD 150 with vendedor 3 and condfact OTRA. tdatoaux1 'S' goes with
                // the text value in sdatoaux1, and 'F' on invoice 2 goes with the date in
                // fdatoaux1. The tests expect datoaux1 to read whichever of the two the flag
                // selects.
                vContexto.facturas_cabezal.Add(new facturas_cabezal() { fecha = Fecha1, tipodoc = "FA", numero = 1, moneda = "USD", total = 150, cliente = "C1", vendedor = 3, condfact = "OTRA", tdatoaux1 = "S", sdatoaux1 = "ABC" });
                // Invoice 2 leaves vendedor unset, and the tests expect 'vendedor == 3' to give -1
                // on it and 'vendedor == null' to give 1.
                vContexto.facturas_cabezal.Add(new facturas_cabezal() { fecha = Fecha2, tipodoc = "FA", numero = 2, moneda = "EUR", total = 200, cliente = "C2", tdatoaux1 = "F", fdatoaux1 = Fecha1 });
                // Invoice 7 is the only one dated in the earlier year and the only one with a
                // total below 100, and the date and total cases single it out by that.
                vContexto.facturas_cabezal.Add(new facturas_cabezal() { fecha = Fecha3, tipodoc = "FA", numero = 7, moneda = "USD", total = 50, cliente = "C1", condfact = "OTRA" });
                // Invoice 1 has links of type R at fila 1 and N at fila 2, invoice 7 has one N
                // link and invoice 2 has none, which gives the relation counts in WhereTests.
                vContexto.facturas_enlaces.Add(new facturas_enlaces() { fecha = Fecha1, tipodoc = "FA", numero = 1, fila = 1, tipodocrel = "R", numerorel = 10, fecharel = Fecha1 });
                vContexto.facturas_enlaces.Add(new facturas_enlaces() { fecha = Fecha1, tipodoc = "FA", numero = 1, fila = 2, tipodocrel = "N", numerorel = 11, fecharel = Fecha1 });
                vContexto.facturas_enlaces.Add(new facturas_enlaces() { fecha = Fecha3, tipodoc = "FA", numero = 7, fila = 1, tipodocrel = "N", numerorel = 12, fecharel = Fecha3 });
                // On invoice 1, fila 1 has servicio S01 and fila 2 has no servicio but rubro S01,
                // and EvaluarTests expects 'servicio == S01' to hold for both.
                vContexto.facturas_linea.Add(new facturas_linea() { fecha = Fecha1, tipodoc = "FA", numero = 1, fila = 1, codlinea = "S", servicio = "S01", rubro = "R9", familia = "010203", cantidad = 2, importe = 100 });
                vContexto.facturas_linea.Add(new facturas_linea() { fecha = Fecha1, tipodoc = "FA", numero = 1, fila = 2, codlinea = "A", rubro = "S01", familia = "019988", cantidad = 1, importe = 50 });
                vContexto.facturas_linea.Add(new facturas_linea() { fecha = Fecha2, tipodoc = "FA", numero = 2, fila = 1, codlinea = "A", rubro = "R1", familia = "020304", cantidad = 5, importe = 200 });
                // Credits 100 and 200 hang from invoices 1 and 2 through fecha, tipodoc and
                // numero. Their lines carry the conceptos CUOTA and CONTADO that
                // ObtenerCreditosLin reads back.
                vContexto.creditos_cab.Add(new creditos_cab() { numerocredito = 100, fecha = Fecha1, tipodoc = "FA", numero = 1 });
                vContexto.creditos_cab.Add(new creditos_cab() { numerocredito = 200, fecha = Fecha2, tipodoc = "FA", numero = 2 });
                vContexto.creditos_lin.Add(new creditos_lin() { numerocredito = 100, fila = 1, concepto = "CUOTA", importe = 75, moneda = "USD", cuotas = 2, fechavto = Fecha2 });
                vContexto.creditos_lin.Add(new creditos_lin() { numerocredito = 200, fila = 1, concepto = "CONTADO", importe = 200, moneda = "EUR", cuotas = 1, fechavto = Fecha2 });
                // A single SaveChanges writes all the seeded rows before the context is closed and
                // the file is handed on.
                vContexto.SaveChanges();
            }
            return new AmbienteDeEjecucion(vArchivo);
        }

        /// <summary>
        /// Condiciones sobre una base nueva, como las usan sus llamadores: SetAmbienteDeEjecucion primero.
        /// </summary>
        public static Condiciones CrearCondiciones(out AmbienteDeEjecucion pAmbiente)
        {
            pAmbiente = Crear();
            Condiciones vCondiciones = new Condiciones();
            vCondiciones.SetAmbienteDeEjecucion(pAmbiente);
            return vCondiciones;
        }

        /// <summary>
        /// La factura FA de ese número, leída por el contexto del ambiente (un proxy de EF).
        /// </summary>
        public static facturas_cabezal Factura(AmbienteDeEjecucion pAmbiente, decimal pNumero)
        {
            // Single matches on numero alone and ignores fecha and tipodoc, so it throws if a test
            // adds a second invoice with a seeded number.
            return pAmbiente.ContextEmpresa.facturas_cabezal.Single(x => x.numero == pNumero);
        }

        public static int Contar(AmbienteDeEjecucion pAmbiente, string pTabla, string pWhere)
        {
            // pTabla carries the alias, as in 'facturas_cabezal fc', and it must match the alias
            // given to GetWhereCondicion. pWhere is appended right after 'WHERE', so the clause
            // has to begin with a space or a bracket.
            return pAmbiente.ContextEmpresa.Database.SqlQuery<int>("SELECT count(*) FROM " + pTabla + " WHERE" + pWhere).Single();
        }
    }
}
