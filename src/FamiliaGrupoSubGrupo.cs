namespace CondicionesLib
{
    /// <summary>
    /// Holds the lengths of the family, group and subgroup parts of a familia code, as parstk gives them.
    /// </summary>
    public class FamiliaGrupoSubGrupo
    {
        public int familia;
        public int grupo;
        public int subgrupo;
    }
}
