/*
 * Builds two SQLite files from schema.sql in the example's datos folder and seeds them. The
 * company base gets stock parameters, two invoices with their dependent rows, two expression
 * conditions and one old decision-table condition. The system base holds a single link for an
 * invoice 3 that the company base lacks. An AmbienteDeEjecucion then reopens the company file, and
 * Condiciones runs against it: WHERE texts, evaluations, syntax checks, invoice reads, condition
 * maintenance, the conversion of the old condition and a #-routine. Each seeding context is
 * disposed before the ambiente opens its own. Each condition is inserted before it is updated,
 * deleted or evaluated by code.
 */
using System;
using System.IO;
using System.Linq;
using CondicionesLib;
using EntidadesBases;
using PSIGDatos;
using PsigInterfaces;
using SevenDatos;

namespace DALRutinasFactura
{
    /// <summary>
    /// La rutina del ejemplo: una factura es de exportación si no es en pesos.
    /// </summary>
    public class ESEXPORTACION : IRutinaCondicion
    {
        /// <summary>
        /// UtilesRutinas.GetRutina builds routines with Activator.CreateInstance(ambiente,
        /// manejador, negocio), so this constructor must keep these three parameter types. It finds
        /// the class by the name namespace + "." + class, so renaming either one breaks the lookup
        /// of #ESEXPORTACION.
        /// </summary>
        public ESEXPORTACION(AmbienteDeEjecucion pAmbiente, ManejadorBase pManejador, NegocioPSIG pNegocio)
        {
        }

        /// <summary>
        /// The cast throws InvalidCastException for any entity that is not a facturas_cabezal, and
        /// a null moneda counts as not "UYU". Invoice 1 ("USD") gives true and invoice 2 ("UYU")
        /// gives false.
        /// </summary>
        public object Evaluar(object pEntidad)
        {
            return ((facturas_cabezal)pEntidad).moneda != "UYU";
        }

        /// <summary>
        /// The SQL counterpart of Evaluar. The column is left unqualified, so the text is the same
        /// whatever entity name or alias the caller passes.
        /// </summary>
        public string GetQuery(string pNombreEntidadBase)
        {
            return "(moneda <> 'UYU')";
        }
    }
}

namespace CondicionesEjemplo
{
    public static class Program
    {
        /// <summary>
        /// Every seeded row uses this one date. The invoice key is fecha + tipodoc + numero, so
        /// links, lines and credits join to their invoice only when the dates are equal.
        /// </summary>
        private static readonly DateTime mFecha = new DateTime(2024, 5, 2);

        /* Crea una base vacía desde schema.sql, en la carpeta del ejemplo */
        private static EmpresaEntities CrearBase(string pArchivo)
        {
            // Removes the previous run's file so that schema.sql runs on an empty base.
            // File.Delete does nothing when the file is not there.
            File.Delete(pArchivo);
            EmpresaEntities vContexto = new EmpresaEntities(pArchivo);
            // EmpresaEntities has a null initializer, so the tables exist only because this script
            // runs. The caller owns the returned context and must dispose it.
            vContexto.Database.ExecuteSqlCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "PSIGDatos", "schema.sql")));
            return vContexto;
        }

        /// <summary>
        /// A result of -1 also prints its position and message, as in "-1 (posición 5: ...)". Any
        /// other value prints on its own.
        /// </summary>
        private static string Texto(CondResultado pResultado)
        {
            return pResultado.resultado + (pResultado.resultado == -1 ? " (posición " + pResultado.posicion + ": " + pResultado.mensaje + ")" : "");
        }

        public static void Main()
        {
            string vCarpeta = Path.Combine(AppContext.BaseDirectory, "datos");
            Directory.CreateDirectory(vCarpeta);
            string vEmpresa = Path.Combine(vCarpeta, "empresa.db");
            string vSistemaDb = Path.Combine(vCarpeta, "sistema.db");
            // The using block disposes the context, which owns its connection, so the seed is
            // written and the file closed before the ambiente reopens it.
            using (EmpresaEntities vContexto = CrearBase(vEmpresa))
            {
                // Per parstk, family, group and subgroup are 2 characters each, so the familia
                // "010203" of the seeded line splits as 01 / 02 / 03. That is the value the
                // Familia == '01' test further down is written against.
                vContexto.parstk.Add(new parstk() { codigo = "1", caractfami = 2, caractgrupo = 2, caractsubgrupo = 2 });
                // Invoice 1 is USD for 150 and invoice 2 is UYU for 80. These two rows drive every
                // expected result below.
                vContexto.facturas_cabezal.Add(new facturas_cabezal() { fecha = mFecha, tipodoc = "FA", numero = 1, moneda = "USD", total = 150, cliente = "C1" });
                vContexto.facturas_cabezal.Add(new facturas_cabezal() { fecha = mFecha, tipodoc = "FA", numero = 2, moneda = "UYU", total = 80, cliente = "C2" });
                // The link, the line and the credit all belong to invoice 1, so invoice 2 has no
                // dependent rows.
                vContexto.facturas_enlaces.Add(new facturas_enlaces() { fecha = mFecha, tipodoc = "FA", numero = 1, fila = 1, tipodocrel = "R", numerorel = 50, fecharel = mFecha });
                vContexto.facturas_linea.Add(new facturas_linea() { fecha = mFecha, tipodoc = "FA", numero = 1, fila = 1, codlinea = "S", servicio = "S01", familia = "010203", cantidad = 1, importe = 150 });
                // The credit line reaches the invoice only through this header, joined on
                // numerocredito 10.
                vContexto.creditos_cab.Add(new creditos_cab() { numerocredito = 10, fecha = mFecha, tipodoc = "FA", numero = 1 });
                vContexto.creditos_lin.Add(new creditos_lin() { numerocredito = 10, fila = 1, concepto = "CUOTA", importe = 75, moneda = "USD", cuotas = 2, fechavto = mFecha });
                // DOLARES: invoice 1 passes ("USD" and 150 > 100) and invoice 2 fails on moneda.
                vContexto.Set<condicion>().Add(new condicion() { codigo = "DOLARES", descripcion = "En dólares y más de 100", entidadbase = "facturas_cabezal", stringcondicion = "moneda == 'USD' && total > 100" });
                // EXPO: both invoices pass total > 10 (150 and 80), so the ESEXPORTACION routine
                // decides, giving true for 1 and false for 2.
                vContexto.Set<condicion>().Add(new condicion() { codigo = "EXPO", descripcion = "Exportación", entidadbase = "facturas_cabezal", stringcondicion = "total > 10 && #ESEXPORTACION == true" });
                // VIEJA is stored only in the old tables. Its two cells share fila 1 in columns 1
                // and 2, on the codes CAB_MON and CAB_TOT. Past the 4-letter prefix,
                // UtilesCamposFactura maps these to facturas_cabezal.moneda and
                // facturas_cabezal.total.
                vContexto.condiciones_cab.Add(new condiciones_cab() { condicion = "VIEJA", descripcion = "Condición vieja: pesos o menos de 100" });
                vContexto.condiciones_lin.Add(new condiciones_lin() { condicion = "VIEJA", diferenciador = 1, fila = 1, campo = "CAB_MON", tipo = "A", comp1 = "S", comp2 = "=", valoralfa = "UYU" });
                vContexto.condiciones_lin.Add(new condiciones_lin() { condicion = "VIEJA", diferenciador = 2, fila = 1, campo = "CAB_TOT", tipo = "N", comp1 = "S", comp2 = "<", valornume = 100 });
                vContexto.SaveChanges();
            }
            using (EmpresaEntities vContexto = CrearBase(vSistemaDb))
            {
                // Invoice 3 has a link only in this system base, and no invoice 3 exists in either
                // file.
                vContexto.facturas_enlaces.Add(new facturas_enlaces() { fecha = mFecha, tipodoc = "FA", numero = 3, fila = 1, tipodocrel = "R", numerorel = 90, fecharel = mFecha });
                vContexto.SaveChanges();
            }
            AmbienteDeEjecucion vAmbiente = new AmbienteDeEjecucion(vEmpresa);
            SevenAuthEntities vSistema = new SevenAuthEntities(vSistemaDb);
            Condiciones vCondiciones = new Condiciones();
            // The ambiente is set before any Condiciones call that does not receive it as an
            // argument.
            vCondiciones.SetAmbienteDeEjecucion(vAmbiente);
            // Single throws unless exactly one invoice has that number, which the seed ensures.
            facturas_cabezal vFactura1 = vAmbiente.ContextEmpresa.facturas_cabezal.Single(x => x.numero == 1);
            facturas_cabezal vFactura2 = vAmbiente.ContextEmpresa.facturas_cabezal.Single(x => x.numero == 2);

            // The alias "fc" matches the alias used in the FROM clause of the count query that
            // follows.
            string vWhere = FactoryCondiciones.GetManejadorCondicion().GetWhereCondicion("DOLARES", "fc", vAmbiente);
            Console.WriteLine("WHERE de DOLARES:" + vWhere + "-> " + vAmbiente.ContextEmpresa.Database.SqlQuery<int>("SELECT count(*) FROM facturas_cabezal fc WHERE" + vWhere).Single() + " factura(s)");
            Console.WriteLine("Evaluar DOLARES: factura 1 = " + Texto(vCondiciones.Evaluar(vAmbiente, "DOLARES", vFactura1)) + ", factura 2 = " + Texto(vCondiciones.Evaluar(vAmbiente, "DOLARES", vFactura2)));
            // The expression starts from the seeded line of invoice 1 and navigates to its
            // invoice, then to that invoice's link with fila 1.
            Console.WriteLine("Evaluar [facturas_cabezal()].[facturas_enlaces(fila=1)].tipodocrel == 'R' && Familia == '01' en la línea de la factura 1: "
                + Texto(vCondiciones.Evaluar("[facturas_cabezal()].[facturas_enlaces(fila=1)].tipodocrel == 'R' && Familia == '01'", vAmbiente.ContextEmpresa.facturas_linea.First(), "facturas_linea")));
            // This invoice is never saved and carries only its key. Its link can be found only
            // through the vSistema context passed next.
            facturas_cabezal vSinEnlaces = new facturas_cabezal() { fecha = mFecha, tipodoc = "FA", numero = 3 };
            Console.WriteLine("Evaluar con la base del sistema, enlaces de la factura 3: " + Texto(vCondiciones.Evaluar(vSistema, "[facturas_enlaces(fila=1)].tipodocrel == 'R'", vSinEnlaces, "facturas_cabezal")));
            // color is not a property of facturas_cabezal, so only the second text refers to a
            // field the entity lacks.
            Console.WriteLine("Sintaxis: moneda == 'USD' -> " + Texto(vCondiciones.Sintaxis("moneda == 'USD'", "facturas_cabezal", "facturas_cabezal"))
                + "; moneda == 'USD' && color == 'rojo' -> " + Texto(vCondiciones.Sintaxis("moneda == 'USD' && color == 'rojo'", "facturas_cabezal", "facturas_cabezal")));
            // Invoice 1 was seeded with one line, one credit line and one link, so each count read
            // here comes from those rows.
            Console.WriteLine("Factura 1: moneda " + vCondiciones.ObtenerFacturasCabezal(mFecha, "FA", 1).moneda
                + ", líneas " + vCondiciones.ObtenerFacturasLineas(mFecha, "FA", 1).Count + ", créditos " + vCondiciones.ObtenerCreditosLin(mFecha, "FA", 1).Count
                + ", enlaces " + vCondiciones.ObtenerFacturasEnlaces(mFecha, "FA", 1).Count);

            Utils vUtils = new Utils(vAmbiente);
            // NUEVA and BORRAR must exist before the update and delete that follow. Because
            // condicion is read without tracking, GetCondicion sees the rows as these SQL
            // statements left them.
            vCondiciones.EjecutarConsultaInsert("NUEVA", "Nueva", "facturas_cabezal", "cliente == 'C1'");
            vCondiciones.EjecutarConsultaInsert("BORRAR", "A borrar", "facturas_cabezal", "cliente == 'C2'");
            vCondiciones.EjecutarConsultaUpdate("NUEVA", "Nueva cambiada", "facturas_cabezal", "cliente == 'C2'");
            vCondiciones.EjecutarConsultaDelete("BORRAR");
            condicion vNueva = vUtils.GetCondicion("NUEVA");
            Console.WriteLine("NUEVA: " + vNueva.descripcion + " / " + vNueva.stringcondicion + "; existe BORRAR: " + vUtils.ExisteCondicion("BORRAR"));

            condicion vConvertida = vUtils.GetCondicion7FromCondicion6("VIEJA");
            // The converted condition is saved under its own code so that Evaluar can find "VIEJA"
            // by code.
            vCondiciones.EjecutarConsultaInsert(vConvertida.codigo, vConvertida.descripcion, vConvertida.entidadbase, vConvertida.stringcondicion);
            Console.WriteLine("VIEJA convertida: " + vConvertida.entidadbase + " / " + vConvertida.stringcondicion + "; factura 1 = " + Texto(vCondiciones.Evaluar(vAmbiente, "VIEJA", vFactura1))
                + ", factura 2 = " + Texto(vCondiciones.Evaluar(vAmbiente, "VIEJA", vFactura2)));
            // The same routine feeds both Evaluar, through Evaluar(entity), and the WHERE text,
            // through GetQuery.
            Console.WriteLine("EXPO con la rutina #ESEXPORTACION: factura 1 = " + Texto(vCondiciones.Evaluar(vAmbiente, "EXPO", vFactura1)) + ", factura 2 = " + Texto(vCondiciones.Evaluar(vAmbiente, "EXPO", vFactura2))
                + "; WHERE:" + FactoryCondiciones.GetManejadorCondicion().GetWhereCondicion("EXPO", "fc", vAmbiente));
        }
    }
}
