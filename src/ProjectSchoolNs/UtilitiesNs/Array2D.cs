/*
 * Fixed-size 2D and 3D grids stored in one flat array, with indexers that return refs so callers
 * can read or write cells in place. TryGet adds a bounds check against the sizes and reports the
 * outcome through succeed.
 */
using System;
using System.Runtime.CompilerServices;
using Helpers2;

namespace ProjectSchoolNs.UtilitiesNs
{
    public class Array2D<T>
    {
        private int sizeX;
        private int sizeY;
        
        /// <summary>
        /// The constructor that takes an array stores it without comparing its length to x*y.
        /// </summary>
        private T[] array;

        public int SizeX => this.sizeX;
        public int SizeY => this.sizeY;
        
        public T[] Array => this.array;
        
        
        public Array2D(int x, int y) : this(x, y, new T[x * y])
        {
        }
        
        public Array2D(int x, int y, T[] array)
        {
            this.sizeX = x;
            this.sizeY = y;
            this.array = array;
        }
        
        public ref T this[int x, int y]
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                // x is the major axis: in a 3x4 grid, [2,1] maps to 2*4+1 = 9. Only the flat
                // array's own bounds are checked, so [0,4] reads index 4, which is cell [1,0].
                int index = x * this.sizeY + y;
                return ref this.array[index];
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ref T TryGet(int x, int y, out bool succeed)
        {
            if (x.IsWithinEndExcluded(0, this.sizeX) && y.IsWithinEndExcluded(0, this.sizeY))
            {
                succeed = true;
                return ref this[x, y];
            }

            succeed = false;
            // On failure a ref to element 0 is still returned, so callers must check succeed
            // before writing through it. With an empty array this line throws.
            return ref this.array[0];
        }
    }
    
    public class Array3D<T>
    {
        private int sizeX;
        private int sizeY;
        private int sizeZ;
        
        private T[] array;

        public int SizeX => this.sizeX;
        public int SizeY => this.sizeY;
        public int SizeZ => this.sizeZ;
        public T[] Array => this.array;
        
        public Array3D(int x, int y, int z) : this(x, y, z, new T[x * y * z])
        {
        }
        
        public Array3D(int x, int y, int z, T[] array)
        {
            this.sizeX = x;
            this.sizeY = y;
            this.sizeZ = z;
            this.array = array;
        }
        
        public ref T this[int x, int y, int z]
        {
            get 
            {
                // In a 2x3x4 grid, [1,2,3] maps to 1*12 + 2*4 + 3 = 23, the last element.
                int index = x * this.sizeY * this.sizeZ + y * this.sizeZ + z;
                return ref this.array[index];
            }
        }
        
        public ref T Get(UnityEngine.Vector3Int point)
        {
            return ref this[point.x, point.y, point.z];
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ref T TryGet(int x, int y, int z, out bool succeed)
        {
            if (x.IsWithinEndExcluded(0, this.sizeX) && 
                y.IsWithinEndExcluded(0, this.sizeY) &&
                z.IsWithinEndExcluded(0, this.sizeZ))
            {
                succeed = true;
                return ref this[x, y, z];
            }

            succeed = false;
            return ref this.array[0];
        }
    }
}
