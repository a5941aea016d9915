using System.Collections.Generic;

namespace GenericClases
{
    /// <summary>
    /// Metadatos de una entidad, tal como se guardan en JSON en entidadpsig.entidadpsigjson.
    /// </summary>
    public class PSIGEntidadPSIG
    {
        public List<CMCampoPSIG> Campos { get; set; }
        public List<EntidadRelacionPSIG> ListaRelaciones { get; set; }
    }

    public class CMCampoPSIG
    {
        public string NombreCampo { get; set; }
    }

    /// <summary>
    /// Relación navegable de la entidad hacia TablaDestino, con los campos que las unen.
    /// </summary>
    public class EntidadRelacionPSIG
    {
        public string EntidadNavegable { get; set; }
        public string TablaDestino { get; set; }
        public List<CampoRelacion> CamposJoin { get; set; }
    }

    public class CampoRelacion
    {
        public string Origen { get; set; }
        public string Destino { get; set; }
    }
}
