/*
 * Defines routine classes that conditions call as '#NAME', and tests that the namespace given to
 * Condiciones decides which class answers. Each routine's Evaluar supplies the value when a
 * condition is evaluated on an entity. Its GetQuery supplies SQL text that goes into the clause
 * from GetWhereCondicion. DALRutinasFactura is the namespace searched by a Condiciones made
 * without arguments, and OtraLibreria is passed by name to the three-argument constructor.
 */
using System;
using EntidadesBases;
using PSIGDatos;
using PsigInterfaces;
using UtilesGenerales;
using Xunit;

namespace DALRutinasFactura
{
    /* Rutinas de la librería por defecto: exportación es toda factura que no es en pesos */
    public class ESEXPORTACION : IRutinaCondicion
    {
        /// <summary>
        /// These routines ignore all three constructor arguments.
        /// </summary>
        public ESEXPORTACION(AmbienteDeEjecucion pAmbiente, ManejadorBase pManejador, NegocioPSIG pNegocio)
        {
        }

        public object Evaluar(object pEntidad)
        {
            // The cast limits this routine to conditions over invoice headers. Here invoice 2
            // (EUR) counts as export.
            return ((facturas_cabezal)pEntidad).moneda != "UYU";
        }

        public string GetQuery(string pNombreEntidadBase)
        {
            // This is SQL, so it uses <>, and the WHERE test expects it to appear as '(moneda <>
            // 'UYU') = true'.
            return "(moneda <> 'UYU')";
        }
    }

    public class FECHACIERRE : IRutinaCondicion
    {
        public FECHACIERRE(AmbienteDeEjecucion pAmbiente, ManejadorBase pManejador, NegocioPSIG pNegocio)
        {
        }

        public object Evaluar(object pEntidad)
        {
            // Returning a DateTime lets 'fecha > #FECHACIERRE' compare dates: invoice 1 is dated
            // after this value and invoice 7 before it.
            return new DateTime(2024, 1, 1);
        }

        public string GetQuery(string pNombreEntidadBase)
        {
            // A quoted SQL date literal for use inside a WHERE clause.
            return "'2024-01-01'";
        }
    }
}

namespace OtraLibreria
{
    /* En esta librería sólo los dólares son exportación */
    public class ESEXPORTACION : IRutinaCondicion
    {
        public ESEXPORTACION(AmbienteDeEjecucion pAmbiente, ManejadorBase pManejador, NegocioPSIG pNegocio)
        {
        }

        public object Evaluar(object pEntidad)
        {
            // Here only USD counts as export, so invoice 2 (EUR) gives 0 and invoice 1 gives 1.
            return ((facturas_cabezal)pEntidad).moneda == "USD";
        }

        public string GetQuery(string pNombreEntidadBase)
        {
            return "(moneda = 'USD')";
        }
    }
}

namespace CondicionesLib.Tests
{
    public class RutinasTests
    {
        [Fact]
        public void Rutinas_SeEvaluanConLaLibreriaPorDefectoOLaDelLlamador()
        {
            AmbienteDeEjecucion vAmbiente;
            Condiciones vPorDefecto = BaseDePrueba.CrearCondiciones(out vAmbiente);
            // The manejador comes from FactoryManejadores for ManejadorFactura, and the last
            // argument names the namespace searched for routines. SetAmbienteDeEjecucion is still
            // called, as for the default instance.
            Condiciones vOtra = new Condiciones(FactoryManejadores.GetManejador(vAmbiente, UtilesGral.GetManejadorClass("ManejadorFactura"), true), new NegocioPSIG(), "OtraLibreria");
            vOtra.SetAmbienteDeEjecucion(vAmbiente);

            Assert.Equal(1, vPorDefecto.Evaluar("#ESEXPORTACION == true", BaseDePrueba.Factura(vAmbiente, 2), "facturas_cabezal").resultado);
            Assert.Equal(0, vOtra.Evaluar("#ESEXPORTACION == true", BaseDePrueba.Factura(vAmbiente, 2), "facturas_cabezal").resultado);
            Assert.Equal(1, vOtra.Evaluar("#ESEXPORTACION == true", BaseDePrueba.Factura(vAmbiente, 1), "facturas_cabezal").resultado);
            Assert.Equal(1, vPorDefecto.Evaluar("fecha > #FECHACIERRE", BaseDePrueba.Factura(vAmbiente, 1), "facturas_cabezal").resultado);
            Assert.Equal(0, vPorDefecto.Evaluar("fecha > #FECHACIERRE", BaseDePrueba.Factura(vAmbiente, 7), "facturas_cabezal").resultado);
        }

        [Fact]
        public void Rutinas_LaQueNoExisteDaErrorYElWhereLlevaSuQuery()
        {
            AmbienteDeEjecucion vAmbiente;
            Condiciones vCondiciones = BaseDePrueba.CrearCondiciones(out vAmbiente);
            vCondiciones.EjecutarConsultaInsert("EXPO", "d", "facturas_cabezal", "total > 100 && #ESEXPORTACION == true");

            CondResultado vResultado = vCondiciones.Evaluar("#NOEXISTE == true", BaseDePrueba.Factura(vAmbiente, 1), "facturas_cabezal");
            Assert.Equal(-1, vResultado.resultado);
            Assert.Contains("No existe la rutina: NOEXISTE en la librería: DALRutinasFactura", vResultado.mensaje);
            // EXPO joins total > 100 with the routine's query. Invoices 1 (USD 150) and 2 (EUR
            // 200) meet both, which gives the count of 2.
            string vWhere = FactoryCondiciones.GetManejadorCondicion().GetWhereCondicion("EXPO", "fc", vAmbiente);
            Assert.Contains("(moneda <> 'UYU') = true", vWhere);
            Assert.Equal(2, BaseDePrueba.Contar(vAmbiente, "facturas_cabezal fc", vWhere));
        }
    }
}
