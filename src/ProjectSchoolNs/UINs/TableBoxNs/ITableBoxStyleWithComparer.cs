/*
 * Table box style that also supplies an IComparer for its data.
 */
using System.Collections.Generic;

namespace ProjectSchoolNs.UINs.TableBoxNs
{
    public interface ITableBoxStyleWithComparer<in TData> : ITableBoxStyle
    {
        public IComparer<TData> Comparer { get; }
    }
}
