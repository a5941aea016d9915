/*
 * Tests storing, changing and removing conditions. Rows written by raw SQL or by
 * EjecutarConsultaInsert, Update and Delete are read back through Utils.ExisteCondicion and
 * GetCondicion. Evaluar is checked both by code and with the code named inside a text, to show
 * that it uses the current stored text after an update.
 */
using PSIGDatos;
using PsigInterfaces;
using Xunit;

namespace CondicionesLib.Tests
{
    public class MantenimientoTests
    {
        [Fact]
        public void ExisteCondicionYGetCondicion_EncuentranLaFilaInsertadaYNadaMas()
        {
            AmbienteDeEjecucion vAmbiente = BaseDePrueba.Crear();
            // The quotes inside the SQL literal are doubled, so the stored text is moneda ==
            // 'USD'.
            vAmbiente.ContextEmpresa.Database.ExecuteSqlCommand("INSERT INTO condicion VALUES ('USD', 'En dólares', 'facturas_cabezal', 'moneda == ''USD''')");
            Utils vUtils = new Utils(vAmbiente);

            Assert.True(vUtils.ExisteCondicion("USD"));
            Assert.False(vUtils.ExisteCondicion("EUR"));
            Assert.Equal("moneda == 'USD'", vUtils.GetCondicion("USD").stringcondicion);
            // An unknown code gives false from ExisteCondicion and null from GetCondicion, not an
            // exception.
            Assert.Null(vUtils.GetCondicion("EUR"));
        }

        [Fact]
        public void InsertUpdateDelete_QuedanEnLaBaseYEvaluarUsaElTextoNuevo()
        {
            AmbienteDeEjecucion vAmbiente;
            Condiciones vCondiciones = BaseDePrueba.CrearCondiciones(out vAmbiente);
            vCondiciones.EjecutarConsultaInsert("A", "Primera", "facturas_cabezal", "moneda == 'EUR'");
            vCondiciones.EjecutarConsultaInsert("B", "Segunda", "facturas_cabezal", "moneda == 'EUR'");
            Utils vUtils = new Utils(vAmbiente);
            Assert.Equal("Primera", vUtils.GetCondicion("A").descripcion);
            // Invoice 1 is USD, so 'moneda == EUR' gives 0 both by code and when named as 'A ==
            // true'.
            Assert.Equal(0, vCondiciones.Evaluar(vAmbiente, "A", BaseDePrueba.Factura(vAmbiente, 1)).resultado);
            Assert.Equal(0, vCondiciones.Evaluar("A == true", BaseDePrueba.Factura(vAmbiente, 1), "facturas_cabezal").resultado);
            vCondiciones.EjecutarConsultaUpdate("A", "Cambiada", "facturas_cabezal", "moneda == 'USD' && total > 100");
            vCondiciones.EjecutarConsultaDelete("B");

            condicion vCondicion = vUtils.GetCondicion("A");
            Assert.Equal(new[] { "Cambiada", "facturas_cabezal", "moneda == 'USD' && total > 100" }, new[] { vCondicion.descripcion, vCondicion.entidadbase, vCondicion.stringcondicion });
            Assert.False(vUtils.ExisteCondicion("B"));
            Assert.Null(vUtils.GetCondicion("B"));
            // After the update, invoice 1 (USD 150) passes and invoice 7 (USD 50) fails, so
            // neither form of Evaluar kept the old text.
            Assert.Equal(1, vCondiciones.Evaluar(vAmbiente, "A", BaseDePrueba.Factura(vAmbiente, 1)).resultado);
            Assert.Equal(0, vCondiciones.Evaluar(vAmbiente, "A", BaseDePrueba.Factura(vAmbiente, 7)).resultado);
            Assert.Equal(1, vCondiciones.Evaluar("A == true", BaseDePrueba.Factura(vAmbiente, 1), "facturas_cabezal").resultado);
        }
    }
}
