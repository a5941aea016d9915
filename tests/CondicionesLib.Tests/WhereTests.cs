/*
 * Tests GetWhereCondicion, which turns a stored facturas_cabezal condition into a SQL clause over
 * a given table alias. Each result is checked by counting the matching rows with
 * BaseDePrueba.Contar and by looking for parts of the SQL text. ConCondicion stores the condition
 * with raw SQL, and the clause comes from both FactoryCondiciones.GetManejadorCondicion() and new
 * Condiciones(). Unknown codes, empty texts, unknown fields and unknown relations throw here,
 * unlike Evaluar, which returns -1.
 */
using System;
using PsigInterfaces;
using Xunit;

namespace CondicionesLib.Tests
{
    public class WhereTests
    {
        /* Un ambiente con la condición C, de facturas_cabezal, guardada con ese texto */
        private static AmbienteDeEjecucion ConCondicion(string pStringCondicion)
        {
            AmbienteDeEjecucion vAmbiente = BaseDePrueba.Crear();
            // The text is passed as a parameter, so its quotes need no doubling.
            vAmbiente.ContextEmpresa.Database.ExecuteSqlCommand("INSERT INTO condicion VALUES ('C', 'd', 'facturas_cabezal', {0})", pStringCondicion);
            return vAmbiente;
        }

        [Fact]
        public void GetWhereCondicion_DaUnWhereQueCuentaLasFacturasQueCumplen()
        {
            AmbienteDeEjecucion vAmbiente = ConCondicion("moneda == 'USD' && numero > 5");

            string vWhere = FactoryCondiciones.GetManejadorCondicion().GetWhereCondicion("C", "fc", vAmbiente);

            // The alias is put before each field, == becomes = and && becomes and. Invoice 7 is
            // the only USD invoice with a number above 5.
            Assert.Contains("fc.moneda = 'USD' and  fc.numero > 5", vWhere);
            Assert.Equal(1, BaseDePrueba.Contar(vAmbiente, "facturas_cabezal fc", vWhere));
        }

        /// <summary>
        /// USD or EUR covers all three invoices. Not USD or total at least 150 covers 1 and 2.
        /// Total up to 150 covers 1 and 7. An R link fits only invoice 1, and an N link with total
        /// under 100 fits only invoice 7.
        /// </summary>
        [Theory]
        [InlineData("moneda == 'USD' || moneda == 'EUR'", 3)]
        [InlineData("moneda != 'USD' || total >= 150", 2)]
        [InlineData("total <= 150", 2)]
        [InlineData("[facturas_enlaces()].tipodocrel == 'R'", 1)]
        [InlineData("[facturas_enlaces()].tipodocrel == 'N' && total < 100", 1)]
        public void GetWhereCondicion_OperadoresOYRelacionCuentanLoQueCumple(string pStringCondicion, int pCantidad)
        {
            AmbienteDeEjecucion vAmbiente = ConCondicion(pStringCondicion);

            string vWhere = new Condiciones().GetWhereCondicion("C", "fc", vAmbiente);

            Assert.Equal(pCantidad, BaseDePrueba.Contar(vAmbiente, "facturas_cabezal fc", vWhere));
            // A relation written as [name()] becomes an exists subquery tied to the alias by the
            // invoice key.
            if (pStringCondicion.StartsWith("["))
            {
                Assert.Contains("exists ( SELECT 1 from facturas_enlaces where facturas_enlaces.fecha = fc.fecha", vWhere);
            }
        }

        [Fact]
        public void GetWhereCondicion_ErroresDeCodigoTextoYCampo()
        {
            ICondiciones vCondiciones = FactoryCondiciones.GetManejadorCondicion();
            // With an empty stored text, C exists but cannot be used, so the second assertion gets
            // the empty-text message and not the missing-code one.
            AmbienteDeEjecucion vAmbiente = ConCondicion("");

            Assert.StartsWith("No existe condición: NINGUNA", Assert.Throws<Exception>(() => vCondiciones.GetWhereCondicion("NINGUNA", "fc", vAmbiente)).Message);
            Assert.EndsWith("es vacía o null", Assert.Throws<Exception>(() => vCondiciones.GetWhereCondicion("C", "fc", vAmbiente)).Message);
            Assert.Contains("no existe en la entidad", Assert.Throws<Exception>(() => vCondiciones.GetWhereCondicion("C", "fc", ConCondicion("moneda == 'USD' && inexistente > 5"))).Message);
            Assert.Contains("No existe la relacion: lineas", Assert.Throws<Exception>(() => vCondiciones.GetWhereCondicion("C", "fc", ConCondicion("[lineas()].familia == '01'"))).Message);
        }
    }
}
