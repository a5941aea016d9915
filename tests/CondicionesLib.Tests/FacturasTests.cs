/*
 * Checks the Obtener methods of Condiciones against the seeded rows. They fetch the header, lines,
 * credit lines and links of one invoice by fecha, tipodoc and numero. A key that matches no
 * invoice gives null for the header and empty lists for the rest. The last step evaluates a text
 * on a returned line with facturas_linea as the base.
 */
using System.Linq;
using PSIGDatos;
using PsigInterfaces;
using Xunit;

namespace CondicionesLib.Tests
{
    public class FacturasTests
    {
        [Fact]
        public void Obtener_LeeCabezalLineasCreditosYEnlacesDeCadaFactura()
        {
            AmbienteDeEjecucion vAmbiente;
            Condiciones vCondiciones = BaseDePrueba.CrearCondiciones(out vAmbiente);

            // Credit lines are reached through creditos_cab: invoice 1 owns credit 100, whose only
            // line is CUOTA.
            Assert.Equal("USD", vCondiciones.ObtenerFacturasCabezal(BaseDePrueba.Fecha1, "FA", 1).moneda);
            Assert.Equal(new[] { "010203", "019988" }, vCondiciones.ObtenerFacturasLineas(BaseDePrueba.Fecha1, "FA", 1).Select(x => x.familia));
            Assert.Equal(new[] { "CUOTA" }, vCondiciones.ObtenerCreditosLin(BaseDePrueba.Fecha1, "FA", 1).Select(x => x.concepto));
            Assert.Equal(new[] { "R", "N" }, vCondiciones.ObtenerFacturasEnlaces(BaseDePrueba.Fecha1, "FA", 1).Select(x => x.tipodocrel));

            Assert.Equal("EUR", vCondiciones.ObtenerFacturasCabezal(BaseDePrueba.Fecha2, "FA", 2).moneda);
            Assert.Equal(new[] { "020304" }, vCondiciones.ObtenerFacturasLineas(BaseDePrueba.Fecha2, "FA", 2).Select(x => x.familia));
            Assert.Equal(new[] { "CONTADO" }, vCondiciones.ObtenerCreditosLin(BaseDePrueba.Fecha2, "FA", 2).Select(x => x.concepto));
            Assert.Empty(vCondiciones.ObtenerFacturasEnlaces(BaseDePrueba.Fecha2, "FA", 2));

            // Fecha1 with number 2 matches nothing, because invoice 2 is dated Fecha2.
            Assert.Null(vCondiciones.ObtenerFacturasCabezal(BaseDePrueba.Fecha1, "FA", 2));
            Assert.Empty(vCondiciones.ObtenerFacturasLineas(BaseDePrueba.Fecha1, "FA", 2));
            Assert.Empty(vCondiciones.ObtenerCreditosLin(BaseDePrueba.Fecha1, "FA", 2));

            // ObtenerFacturasLineas returns lineas_facturas items, and Evaluar takes one with base
            // facturas_linea. The first is servicio S01 on a USD invoice, so the result is 1.
            lineas_facturas vLinea = vCondiciones.ObtenerFacturasLineas(BaseDePrueba.Fecha1, "FA", 1)[0];
            Assert.Equal(1, vCondiciones.Evaluar("servicio == 'S01' && [facturas_cabezal()].moneda == 'USD'", vLinea, "facturas_linea").resultado);
        }
    }
}
