using System;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;

namespace DALUtils
{
    /// <summary>
    /// Unidad de trabajo sobre un contexto: entrega un repositorio por entidad.
    /// </summary>
    public class UnitOfWork
    {
        private DbContext mContexto;

        public UnitOfWork(DbContext pContexto)
        {
            mContexto = pContexto;
        }

        public Repositorio<T> Repository<T>() where T : class
        {
            return new Repositorio<T>(mContexto.Set<T>());
        }
    }

    /// <summary>
    /// Consultas sobre el conjunto de una entidad, sin seguimiento: leen la base como está ahora.
    /// </summary>
    public class Repositorio<T> where T : class
    {
        private DbSet<T> mConjunto;

        public Repositorio(DbSet<T> pConjunto)
        {
            mConjunto = pConjunto;
        }

        public bool Exist(Expression<Func<T, bool>> pPredicado)
        {
            return mConjunto.Any(pPredicado);
        }

        public IQueryable<T> Where(Expression<Func<T, bool>> pPredicado)
        {
            return mConjunto.AsNoTracking().Where(pPredicado);
        }
    }
}
