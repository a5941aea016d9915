namespace CondicionesLib
{
    /// <summary>
    /// Holds a family, group and subgroup code as three plain integers.
    /// </summary>
    public class FamiliaGrupoSubGrupo
    {
        public int familia;
        public int grupo;
        public int subgrupo;
    }
}
