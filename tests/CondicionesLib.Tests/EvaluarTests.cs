/*
 * Tests Condiciones.Evaluar and Sintaxis on the seeded invoices, their lines and their links. A
 * result of 1 means the entity meets the condition and 0 that it does not. -1 means the evaluation
 * failed, with a message and, from Sintaxis, a position. The theories cover the text language case
 * by case: yyyymmdd numbers compared with dates, null, brackets, relations written as
 * [name(filter)], family slices sized by parstk, aux data, stored conditions named inside a text,
 * and '#' references. One test shows relation lookups for an unsaved invoice going to the
 * database, either the company one or a system context passed in.
 */
using System.Linq;
using PSIGDatos;
using PsigInterfaces;
using SevenDatos;
using Xunit;

namespace CondicionesLib.Tests
{
    public class EvaluarTests
    {
        [Fact]
        public void EvaluarPorCodigo_DaUnoSoloALaFacturaQueCumple_EnCualquierOrden()
        {
            AmbienteDeEjecucion vAmbiente;
            Condiciones vCondiciones = BaseDePrueba.CrearCondiciones(out vAmbiente);
            // The same two clauses in either order must give the same answer, and invoice 1 is the
            // only USD invoice with a total above 100.
            vCondiciones.EjecutarConsultaInsert("DOLARES", "d", "facturas_cabezal", "moneda == 'USD' && total > 100");
            vCondiciones.EjecutarConsultaInsert("DOLARES2", "d", "facturas_cabezal", "total > 100 && moneda == 'USD'");

            foreach (string vCodigo in new[] { "DOLARES", "DOLARES2" })
            {
                Assert.Equal(new[] { 1, 0, 0 }, new[] { 1, 2, 7 }.Select(x => vCondiciones.Evaluar(vAmbiente, vCodigo, BaseDePrueba.Factura(vAmbiente, x)).resultado));
            }
            // A facturas_enlaces handed to a condition based on facturas_cabezal gives -1 with a
            // mismatch message, not an exception.
            CondResultado vOtraClase = vCondiciones.Evaluar(vAmbiente, "DOLARES", vAmbiente.ContextEmpresa.facturas_enlaces.First());
            Assert.Equal(-1, vOtraClase.resultado);
            Assert.StartsWith("La entidad pasada por parámetro no coincide", vOtraClase.mensaje);
        }

        /// <summary>
        /// fila=3 matches no link and gives 0 rather than an error. Invoices 1 and 7 both have
        /// condfact OTRA, so '#condfact' giving 1 and 0 follows OTRA's total &gt; 100 on 150 and
        /// 50.
        /// </summary>
        [Theory]
        [InlineData("fecha > 20240101", 1, 1)]
        [InlineData("fecha > 20240101", 7, 0)]
        [InlineData("vendedor == 3", 1, 1)]
        [InlineData("vendedor == 3", 2, -1)]
        [InlineData("vendedor == null", 2, 1)]
        [InlineData("moneda == 'EUR' || total < 100", 7, 1)]
        [InlineData("moneda == 'EUR' || total < 100", 1, 0)]
        [InlineData("(moneda == 'X' || total > 100) && cliente == 'C1'", 1, 1)]
        [InlineData("(moneda == 'X' || total > 100) && cliente == 'C1'", 7, 0)]
        [InlineData("[facturas_enlaces(fila=1)].tipodocrel == 'R'", 1, 1)]
        [InlineData("[facturas_enlaces(fila=2)].tipodocrel == 'R'", 1, 0)]
        [InlineData("[facturas_enlaces(fila=3)].tipodocrel == 'R'", 1, 0)]
        [InlineData("[ParametrosSistema()].caractfami == 2", 1, 1)]
        [InlineData("datoaux1 == 'ABC'", 1, 1)]
        [InlineData("datoaux1 == 20240310", 2, 1)]
        [InlineData("datoaux1 >= 20240301", 2, 1)]
        [InlineData("OTRA == true && moneda == 'USD'", 1, 1)]
        [InlineData("OTRA == true && moneda == 'USD'", 7, 0)]
        [InlineData("#condfact == true", 1, 1)]
        [InlineData("#condfact == true", 7, 0)]
        public void EvaluarTexto_ReglasSobreElCabezal(string pCondicion, int pNumero, int pResultado)
        {
            AmbienteDeEjecucion vAmbiente;
            Condiciones vCondiciones = BaseDePrueba.CrearCondiciones(out vAmbiente);
            // OTRA is stored directly in the condicion table so that the texts 'OTRA == true' and
            // '#condfact == true' have a stored condition to resolve.
            vAmbiente.ContextEmpresa.Database.ExecuteSqlCommand("INSERT INTO condicion VALUES ('OTRA', 'd', 'facturas_cabezal', 'total > 100')");

            // This overload takes the condition text, the entity and the base entity name instead
            // of a stored code.
            Assert.Equal(pResultado, vCondiciones.Evaluar(pCondicion, BaseDePrueba.Factura(vAmbiente, pNumero), "facturas_cabezal").resultado);
        }

        [Theory]
        [InlineData("[facturas_cabezal()].moneda == 'USD'", 1, 1, 1)]
        [InlineData("[facturas_cabezal()].moneda == 'USD'", 2, 1, 0)]
        [InlineData("Familia == '01'", 1, 2, 1)]
        [InlineData("Familia == '01'", 2, 1, 0)]
        [InlineData("Grupo == '02'", 1, 1, 1)]
        [InlineData("Grupo == '02'", 1, 2, 0)]
        [InlineData("Item == '03'", 1, 1, 1)]
        [InlineData("FamiliaGrupo == '0102'", 1, 1, 1)]
        [InlineData("GrupoItem == '0203'", 1, 1, 1)]
        [InlineData("FamiliaGrupoItem == '010203'", 1, 2, 0)]
        [InlineData("servicio == 'S01'", 1, 1, 1)]
        [InlineData("servicio == 'S01'", 1, 2, 1)]
        [InlineData("servicio == 'S01'", 2, 1, 0)]
        [InlineData("servicio >= 'S01'", 1, 2, 1)]
        public void EvaluarTexto_ReglasSobreLaLinea(string pCondicion, int pNumero, int pFila, int pResultado)
        {
            AmbienteDeEjecucion vAmbiente;
            Condiciones vCondiciones = BaseDePrueba.CrearCondiciones(out vAmbiente);
            facturas_linea vLinea = vAmbiente.ContextEmpresa.facturas_linea.Single(x => x.numero == pNumero && x.fila == pFila);

            Assert.Equal(pResultado, vCondiciones.Evaluar(pCondicion, vLinea, "facturas_linea").resultado);
        }

        /// <summary>
        /// vNueva is never saved, yet fila=1 finds invoice 1's seeded R link, so the relation is
        /// looked up in the database by fecha, tipodoc and numero. fila=2 matches the N link and
        /// gives 0.
        /// </summary>
        [Fact]
        public void EvaluarTexto_ListaVaciaSeBuscaEnLaBaseDeLaEmpresaODelSistema()
        {
            AmbienteDeEjecucion vAmbiente;
            Condiciones vCondiciones = BaseDePrueba.CrearCondiciones(out vAmbiente);
            facturas_cabezal vNueva = new facturas_cabezal() { fecha = BaseDePrueba.Fecha1, tipodoc = "FA", numero = 1 };
            // A second file with the same schema serves as the system database, holding a single X
            // link for the same invoice key.
            string vSistema = BaseDePrueba.CrearArchivo();
            using (SevenAuthEntities vContexto = new SevenAuthEntities(vSistema))
            {
                vContexto.facturas_enlaces.Add(new facturas_enlaces() { fecha = BaseDePrueba.Fecha1, tipodoc = "FA", numero = 1, fila = 1, tipodocrel = "X", fecharel = BaseDePrueba.Fecha1 });
                vContexto.SaveChanges();
            }

            Assert.Equal(1, vCondiciones.Evaluar("[facturas_enlaces(fila=1)].tipodocrel == 'R'", vNueva, "facturas_cabezal").resultado);
            Assert.Equal(0, vCondiciones.Evaluar("[facturas_enlaces(fila=2)].tipodocrel == 'R'", vNueva, "facturas_cabezal").resultado);
            // With the system context passed in, X matches and R does not, so only that database
            // is consulted for the relation.
            Assert.Equal(1, vCondiciones.Evaluar(new SevenAuthEntities(vSistema), "[facturas_enlaces(fila=1)].tipodocrel == 'X'", vNueva, "facturas_cabezal").resultado);
            Assert.Equal(0, vCondiciones.Evaluar(new SevenAuthEntities(vSistema), "[facturas_enlaces(fila=1)].tipodocrel == 'R'", vNueva, "facturas_cabezal").resultado);
        }

        [Fact]
        public void Sintaxis_AceptaCamposConocidosYSenalaElCampoQueNoExiste()
        {
            AmbienteDeEjecucion vAmbiente;
            Condiciones vCondiciones = BaseDePrueba.CrearCondiciones(out vAmbiente);

            // Sintaxis accepts either an entity or a base entity name as its second argument. An
            // unknown field gives -1, a position and a message naming the field and the entity. An
            // unknown relation gets its own message.
            Assert.Equal(1, vCondiciones.Sintaxis("moneda == 'USD' && [facturas_enlaces()].tipodocrel == 'R' && [ParametrosSistema()].caractfami == 2", "facturas_cabezal", "facturas_cabezal").resultado);
            CondResultado vMal = vCondiciones.Sintaxis("moneda == 'USD' && inexistente == 1", BaseDePrueba.Factura(vAmbiente, 1), "facturas_cabezal");
            Assert.Equal(new object[] { -1, 16, "El campo: inexistente no existe en la entidad: facturas_cabezal" }, new object[] { vMal.resultado, vMal.posicion, vMal.mensaje });
            Assert.Equal("No existe la relacion: lineas", vCondiciones.Sintaxis("[lineas()].familia == '01'", "facturas_cabezal", "facturas_cabezal").mensaje);
        }
    }
}
