/*
 * Adapts a comparison delegate into a sort comparer. The non-generic class passes both objects
 * straight to its delegate. The generic class serves both the typed and the object-based comparer
 * interfaces from one typed delegate.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ProjectSchoolNs.UINs.TableBoxNs
{
    public class CommonDataComparer : IComparer
    {
        public bool Reverse { get; set; }
        public Func<object, object, int> CompareFunc { get; set; }
        public CommonDataComparer(Func<object, object, int> compareFunc)
        {
            CompareFunc = compareFunc;
        }

        public int Compare(object x, object y)
        {
            return CompareFunc.Invoke(x, y);
        }
    }
    public class CommonDataComparer<TData> : IComparer, IComparer<TData>
    {
        public Func<TData, TData, int> CompareFunc { get; set; }

        public CommonDataComparer(Func<TData, TData, int> compareFunc)
        {
            CompareFunc = compareFunc;
        }

        public int Compare(object x, object y)
        {
            // A null argument, or one of another type, makes the pair compare as equal (0), so the
            // delegate only ever sees real TData values.
            if (x is TData dataX && y is TData dataY)
            {
                return CompareFunc.Invoke(dataX, dataY);
            }
            return 0;
        }

        public int Compare(TData x, TData y)
        {
            return CompareFunc.Invoke(x, y);
        }
    }
}
