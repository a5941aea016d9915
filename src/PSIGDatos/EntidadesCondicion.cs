namespace PSIGDatos
{
    public partial class condicion
    {
        public string codigo { get; set; }
        public string descripcion { get; set; }
        public string entidadbase { get; set; }
        public string stringcondicion { get; set; }
    }

    /// <summary>
    /// Cabezal de una condición vieja (tabla de decisión).
    /// </summary>
    public partial class condiciones_cab
    {
        public string condicion { get; set; }
        public string descripcion { get; set; }
    }

    /// <summary>
    /// Celda de una condición vieja: columna diferenciador, fila fila.
    /// </summary>
    public partial class condiciones_lin
    {
        public string condicion { get; set; }
        public int diferenciador { get; set; }
        public int fila { get; set; }
        public string campo { get; set; }
        public string tipo { get; set; }
        public string comp1 { get; set; }
        public string comp2 { get; set; }
        public string valoralfa { get; set; }
        public decimal valornume { get; set; }
    }

    /// <summary>
    /// Metadatos de una entidad (campos y relaciones) en JSON: GenericClases.PSIGEntidadPSIG.
    /// </summary>
    public partial class entidadpsig
    {
        public string entidad { get; set; }
        public string entidadpsigjson { get; set; }
    }

    /// <summary>
    /// Parámetros de stock: largo de la familia, el grupo y el subgrupo dentro del código familia.
    /// </summary>
    public partial class parstk
    {
        public string codigo { get; set; }
        public int caractfami { get; set; }
        public int caractgrupo { get; set; }
        public int caractsubgrupo { get; set; }
    }
}
