/*
 * Entity classes for the invoice tables: header, links, lines, credit header and credit lines.
 * Their keys and foreign keys are declared in EmpresaEntities.OnModelCreating, not here. The three
 * invoice-key fields repeat in every dependent table except the credit lines, which join through
 * numerocredito.
 */
using System;
using System.Collections.Generic;

namespace PSIGDatos
{
    public partial class facturas_cabezal
    {
        public facturas_cabezal()
        {
            // Even an invoice built in memory and never loaded gets an empty link set instead of
            // null.
            this.facturas_enlaces = new HashSet<facturas_enlaces>();
        }

        public DateTime fecha { get; set; }
        public string tipodoc { get; set; }
        /// <summary>
        /// numero is decimal here and in every table that copies the invoice key. Comparisons
        /// against it must use decimal values.
        /// </summary>
        public decimal numero { get; set; }
        public string moneda { get; set; }
        public decimal total { get; set; }
        public string cliente { get; set; }
        public Nullable<int> vendedor { get; set; }
        public string condfact { get; set; }
        public string tdatoaux1 { get; set; }
        public string sdatoaux1 { get; set; }
        public Nullable<DateTime> fdatoaux1 { get; set; }

        /// <summary>
        /// virtual lets EF6 lazy-load the links through a proxy when the invoice was read from a
        /// context.
        /// </summary>
        public virtual ICollection<facturas_enlaces> facturas_enlaces { get; set; }
    }

    public partial class facturas_enlaces
    {
        public DateTime fecha { get; set; }
        public string tipodoc { get; set; }
        public decimal numero { get; set; }
        public int fila { get; set; }
        public string tipodocrel { get; set; }
        public decimal numerorel { get; set; }
        public DateTime fecharel { get; set; }
    }

    /// <summary>
    /// Línea de factura. Las condiciones y la conversión la llaman facturas_linea, que es la
    /// entidad de la tabla.
    /// </summary>
    public partial class lineas_facturas
    {
        public DateTime fecha { get; set; }
        public string tipodoc { get; set; }
        public decimal numero { get; set; }
        public int fila { get; set; }
        public string codlinea { get; set; }
        public string servicio { get; set; }
        public string rubro { get; set; }
        public string familia { get; set; }
        public decimal cantidad { get; set; }
        public decimal importe { get; set; }

        /// <summary>
        /// Required navigation, mapped on the facturas_linea subclass, that joins to the invoice
        /// through fecha, tipodoc and numero.
        /// </summary>
        public virtual facturas_cabezal facturas_cabezal { get; set; }
    }

    public partial class facturas_linea : lineas_facturas
    {
    }

    public partial class creditos_cab
    {
        public decimal numerocredito { get; set; }
        public DateTime fecha { get; set; }
        public string tipodoc { get; set; }
        public decimal numero { get; set; }

        public virtual facturas_cabezal facturas_cabezal { get; set; }
    }

    public partial class creditos_lin
    {
        /// <summary>
        /// Together with fila, this forms the key, and it is also the foreign key to creditos_cab.
        /// </summary>
        public decimal numerocredito { get; set; }
        public int fila { get; set; }
        public string concepto { get; set; }
        public decimal importe { get; set; }
        public string moneda { get; set; }
        public int cuotas { get; set; }
        public decimal tasa { get; set; }
        public int plazo { get; set; }
        public DateTime fechavto { get; set; }

        public virtual creditos_cab creditos_cab { get; set; }
    }
}
