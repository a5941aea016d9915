// Stand-in for the System.Linq.Dynamic package, which no registry serves: the members that
// Condiciones calls (Where and Count over a non-generic IQueryable), handing the work on to System.Linq.Dynamic.Core.
namespace System.Linq.Dynamic
{
    public static class DynamicQueryable
    {
        public static IQueryable Where(this IQueryable pOrigen, string pPredicado, params object[] pValores)
        {
            return global::System.Linq.Dynamic.Core.DynamicQueryableExtensions.Where(pOrigen, pPredicado, pValores);
        }

        public static int Count(this IQueryable pOrigen)
        {
            return global::System.Linq.Dynamic.Core.DynamicQueryableExtensions.Count(pOrigen);
        }
    }
}
