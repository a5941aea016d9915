using System;
using System.Collections.Generic;
using PSIGDatos;

namespace PsigInterfaces
{
    /// <summary>
    /// Componentes de la factura que se cargan junto con el cabezal.
    /// </summary>
    public enum ComponentesFacturas
    {
        NINGUNO
    }

    /// <summary>
    /// Clave de una factura: fecha, tipo de documento y número.
    /// </summary>
    public class ClaveFactura
    {
        public DateTime fecha;
        public string tipodoc;
        public decimal numero;

        public ClaveFactura(DateTime pFecha, string pTipoDoc, decimal pNumero)
        {
            fecha = pFecha;
            tipodoc = pTipoDoc;
            numero = pNumero;
        }
    }

    /// <summary>
    /// Lectura de una factura: cabezal, líneas, líneas de crédito y enlaces.
    /// </summary>
    public interface IManejadorFactura
    {
        facturas_cabezal GetFacturasCabezal(ClaveFactura pClaveFactura, ComponentesFacturas pComponentes, bool pSoloLectura);
        facturas_cabezal GetFacturasCabezal(ClaveFactura pClaveFactura, bool pSoloLectura);
        string GetRutinaVirtualSegunFactura(facturas_cabezal pFacturaCabezal);
        List<lineas_facturas> GetLineasFacturas(string pRutinaVirtual, ClaveFactura pClaveFactura, bool pSoloLectura);
        List<creditos_lin> GetCreditosLin(ClaveFactura pClaveFactura);
        List<facturas_enlaces> GetFacturasEnlaces(ClaveFactura pClaveFactura);
        object GetConceptoFactura(AmbienteDeEjecucion pAmbienteDeEjecucion, bool pSoloLectura);
    }
}
