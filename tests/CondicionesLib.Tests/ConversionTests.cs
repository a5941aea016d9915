/*
 * Tests turning an old-style condition, stored as rows of condiciones_lin, into a condicion with
 * text, description and base entity. Each test seeds rows through ConCondicionesViejas, calls
 * Utils.GetCondicion7FromCondicion6 and checks the result. The first test also stores the
 * converted condition and runs it through Evaluar and GetWhereCondicion against the seeded
 * invoices.
 */
using System;
using System.Linq;
using PSIGDatos;
using PsigInterfaces;
using Xunit;

namespace CondicionesLib.Tests
{
    public class ConversionTests
    {
        /* Un ambiente con las celdas (condicion, diferenciador, fila, campo, tipo, comp1, comp2, valor) de condiciones viejas */
        private static AmbienteDeEjecucion ConCondicionesViejas(params string[] pCeldas)
        {
            AmbienteDeEjecucion vAmbiente = BaseDePrueba.Crear();
            // Each cell is split on single spaces, and only the first eight tokens are used. A
            // value with a comma, such as 'U,S', passes whole, and a trailing space leaves an
            // empty eighth token as the value.
            foreach (string[] vCelda in pCeldas.Select(x => x.Split(' ')))
            {
                // The value goes to valoralfa when tipo is A and to valornume when tipo is N, and
                // the other column gets '' or 0. For 'C6 2 1 CAB_TOT N N < 100', valornume is 100.
                vAmbiente.ContextEmpresa.Database.ExecuteSqlCommand("INSERT INTO condiciones_lin (condicion, diferenciador, fila, campo, tipo, comp1, comp2, valoralfa, valornume) VALUES ({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8})",
                    vCelda[0], int.Parse(vCelda[1]), int.Parse(vCelda[2]), vCelda[3], vCelda[4], vCelda[5], vCelda[6], vCelda[4] == "A" ? vCelda[7] : "", vCelda[4] == "N" ? decimal.Parse(vCelda[7]) : 0m);
            }
            return vAmbiente;
        }

        [Fact]
        public void GetCondicion7FromCondicion6_ConvierteLaTablaEnUnaCondicionQueEvaluaYDaWhere()
        {
            // The two rows have different diferenciador values, so they become groups joined by
            // ||. comp1 N on '<' is expected to come out as '>=', with the number written as
            // 100.00.
            AmbienteDeEjecucion vAmbiente = ConCondicionesViejas("C6 1 1 CAB_MON A S = EUR", "C6 2 1 CAB_TOT N N < 100");
            // condiciones_cab supplies the description. In the theory below, which has no such
            // row, the description falls back to the code 'C'.
            vAmbiente.ContextEmpresa.Database.ExecuteSqlCommand("INSERT INTO condiciones_cab VALUES ('C6', 'Euros o grandes')");

            condicion vNueva = new Utils(vAmbiente).GetCondicion7FromCondicion6("C6");
            Condiciones vCondiciones = new Condiciones();
            vCondiciones.SetAmbienteDeEjecucion(vAmbiente);
            vCondiciones.EjecutarConsultaInsert(vNueva.codigo, vNueva.descripcion, vNueva.entidadbase, vNueva.stringcondicion);

            Assert.Equal(new[] { "Euros o grandes", "facturas_cabezal", "(moneda  ==  'EUR') || (total  >=  100.00)" }, new[] { vNueva.descripcion, vNueva.entidadbase, vNueva.stringcondicion });
            // Invoices 1 (USD 150) and 2 (EUR) meet the converted text and invoice 7 (USD 50) does
            // not, which also gives the count of 2 on the next line.
            Assert.Equal(new[] { 1, 1, 0 }, new[] { 1, 2, 7 }.Select(x => vCondiciones.Evaluar(vAmbiente, "C6", BaseDePrueba.Factura(vAmbiente, x)).resultado));
            Assert.Equal(2, BaseDePrueba.Contar(vAmbiente, "facturas_cabezal fc", vCondiciones.GetWhereCondicion("C6", "fc", vAmbiente)));
        }

        /// <summary>
        /// Rows with the same diferenciador join with &amp;&amp; and different ones with ||, and
        /// comp1 N negates the comparator, so '=' becomes '!='. A line field makes the base
        /// facturas_linea, reaching the header through [facturas_cabezal()]. A credit field makes
        /// it creditos_lin, going through creditos_cab. An unknown prefix gives no base and a '#'
        /// reference.
        /// </summary>
        [Theory]
        [InlineData("facturas_linea", "(familia  ==  '01') && ([facturas_cabezal()].moneda  ==  'USD')", "C 1 1 LIN_FAM A S = 01", "C 1 2 CAB_MON A S = USD")]
        [InlineData("facturas_cabezal", "([facturas_enlaces(fila=1)].tipodocrel  ==  'R')", "C 1 1 ENL_E1 A S = R")]
        [InlineData("creditos_lin", "(concepto  ==  'CUOTA') && ([creditos_cab()].[facturas_cabezal()].moneda  ==  'USD')", "C 1 1 CRE001 A S = CUOTA", "C 1 2 CAB_MON A S = USD")]
        [InlineData(null, "(#XXX_RUT  !=  '')", "C 1 1 XXX_RUT A N = ")]
        [InlineData("facturas_cabezal", "(moneda  ==  'U,S')", "C 1 1 CAB_MON A S = U,S")]
        [InlineData("facturas_cabezal", "(moneda  ==  'USD') || (total  >  100.00)", "C 1 1 CAB_MON A S = USD", "C 2 2 CAB_TOT N S > 100")]
        public void GetCondicion7FromCondicion6_LaEntidadBaseSigueLaPrioridadDeLosCampos(string pEntidadBase, string pStringCondicion, params string[] pCeldas)
        {
            condicion vNueva = new Utils(ConCondicionesViejas(pCeldas)).GetCondicion7FromCondicion6("C");

            Assert.Equal(new[] { "C", pEntidadBase, pStringCondicion }, new[] { vNueva.descripcion, vNueva.entidadbase, vNueva.stringcondicion });
        }

        [Fact]
        public void GetCondicion7FromCondicion6_CreditoConLineaEsIncorrectaYSinFilasNoHayCondicion()
        {
            // The test expects a credit field mixed with a line field to throw. An unknown code
            // returns null instead of throwing.
            AmbienteDeEjecucion vAmbiente = ConCondicionesViejas("C 1 1 CRE001 A S = CUOTA", "C 1 2 LIN_FAM A S = 01");

            Assert.StartsWith("Hay una condición incorrecta", Assert.Throws<Exception>(() => new Utils(vAmbiente).GetCondicion7FromCondicion6("C")).Message);
            Assert.Null(new Utils(vAmbiente).GetCondicion7FromCondicion6("NINGUNA"));
        }
    }
}
