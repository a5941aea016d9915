/*
 * Reads one invoice and its dependent rows from the ambiente's company context. Every query
 * filters on the three fields of ClaveFactura. FactoryManejadores.GetManejador creates it by
 * reflection, passing only the ambiente, so all reads share that single context.
 */
using System.Collections.Generic;
using System.Linq;
using PsigInterfaces;
using PSIGDatos;

namespace EntidadesBases
{
    /// <summary>
    /// Lee las facturas de la base de la empresa.
    /// </summary>
    public class ManejadorFactura : ManejadorBase, IManejadorFactura
    {
        /// <summary>
        /// Activator.CreateInstance(vTipo, pAmbiente) in GetManejador needs this exact one-argument
        /// constructor.
        /// </summary>
        public ManejadorFactura(AmbienteDeEjecucion pAmbienteDeEjecucion) : base(pAmbienteDeEjecucion)
        {
        }

        public facturas_cabezal GetFacturasCabezal(ClaveFactura pClaveFactura, ComponentesFacturas pComponentes, bool pSoloLectura)
        {
            return GetFacturasCabezal(pClaveFactura, pSoloLectura);
        }

        public facturas_cabezal GetFacturasCabezal(ClaveFactura pClaveFactura, bool pSoloLectura)
        {
            // FirstOrDefault returns null when no invoice has that date, tipodoc and numero.
            return mAmbienteDeEjecucion.ContextEmpresa.facturas_cabezal.Where(x => x.fecha == pClaveFactura.fecha && x.tipodoc == pClaveFactura.tipodoc && x.numero == pClaveFactura.numero).FirstOrDefault();
        }

        /// <summary>
        /// La rutina de los campos virtuales de las líneas, o null si no hay factura.
        /// </summary>
        public string GetRutinaVirtualSegunFactura(facturas_cabezal pFacturaCabezal)
        {
            // Returns null for a null invoice and the fixed name "virtual_linea" for any other.
            return pFacturaCabezal == null ? null : "virtual_linea";
        }

        public List<lineas_facturas> GetLineasFacturas(string pRutinaVirtual, ClaveFactura pClaveFactura, bool pSoloLectura)
        {
            // ToList<lineas_facturas>() turns the facturas_linea rows into a list of the base
            // class, ordered by fila. With no lines the list is empty.
            return mAmbienteDeEjecucion.ContextEmpresa.facturas_linea.Where(x => x.fecha == pClaveFactura.fecha && x.tipodoc == pClaveFactura.tipodoc && x.numero == pClaveFactura.numero)
                .OrderBy(x => x.fila).ToList<lineas_facturas>();
        }

        public List<creditos_lin> GetCreditosLin(ClaveFactura pClaveFactura)
        {
            // Credit lines carry no invoice key of their own, so the filter goes through the
            // creditos_cab navigation, which EF turns into a join. Credit 10, fila 1, is returned
            // for invoice 1.
            return mAmbienteDeEjecucion.ContextEmpresa.creditos_lin.Where(x => x.creditos_cab.fecha == pClaveFactura.fecha && x.creditos_cab.tipodoc == pClaveFactura.tipodoc && x.creditos_cab.numero == pClaveFactura.numero)
                .OrderBy(x => x.numerocredito).ThenBy(x => x.fila).ToList();
        }

        public List<facturas_enlaces> GetFacturasEnlaces(ClaveFactura pClaveFactura)
        {
            return mAmbienteDeEjecucion.ContextEmpresa.facturas_enlaces.Where(x => x.fecha == pClaveFactura.fecha && x.tipodoc == pClaveFactura.tipodoc && x.numero == pClaveFactura.numero)
                .OrderBy(x => x.fila).ToList();
        }

        public object GetConceptoFactura(AmbienteDeEjecucion pAmbienteDeEjecucion, bool pSoloLectura)
        {
            // Each call returns a new, empty NegocioPSIG.
            return new NegocioPSIG();
        }
    }
}
