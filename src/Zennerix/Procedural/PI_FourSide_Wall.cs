/*
 * Turns a set of occupied grid cells into GPU-instanced wall pieces for an XNode procedural graph.
 * When the output port is read, OnGetValue runs ProcessData, which pulls a Vector3Int-keyed cell
 * dictionary from the input port and walks every cell. Each missing cardinal neighbour produces an
 * Edge piece facing that direction. The missing neighbours among the eight surrounding offsets are
 * ORed into a bit state, and that state is looked up in ConerStateTable to place inner or outer
 * corner pieces. Every piece is appended to the inherited data.InstanceObjects list, and
 * ConerStateTable, filled by GenDic, must exist before a cell with a nonzero state is processed.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using XNode;
using ProjectSchoolNs.GPUInstanceNs;

namespace Zennerix.Procedural
{
    /// <summary>
    /// The XNode editor draws this node 500 units wide.
    /// </summary>
    [Node.NodeWidth(500)]
    public class PI_FourSide_Wall : ProceduralInstanceNodeBase
    {

        /// <summary>
        /// Grid input. With Unconnected, the inspector shows the field only while no link is
        /// attached, and with Override a new connection replaces the old one. ProcessData reads
        /// this port as a Dictionary&lt;Vector3Int, ProceduralUtility.GridData&gt; and uses only
        /// its keys.
        /// </summary>
        [Input(ShowBackingValue.Unconnected, ConnectionType.Override)]
        public ProceduralLink GridPointLink;

        /// <summary>
        /// Piece used for every straight wall segment. CreateEdgePart copies its part.GeoRange x
        /// and y and its part.ControlID into each instance, so part must be set before ProcessData
        /// runs on a non-empty grid.
        /// </summary>
        public GEOPartSelecter Edge;

        /// <summary>
        /// Piece used for table entries whose bool is true. CreateCornerPart copies its GeoRange
        /// and ControlID in the same way as Edge.
        /// </summary>
        public GEOPartSelecter inCornor;

        /// <summary>
        /// Piece used for table entries whose bool is false.
        /// </summary>
        public GEOPartSelecter outCornor;


        /// <summary>
        /// Result port. Never hides the backing field, Multiple lets several nodes link to it, and
        /// Strict only allows links to ports of the same type. Reading it triggers a full
        /// regeneration in OnGetValue.
        /// </summary>
        [Output(ShowBackingValue.Never, ConnectionType.Multiple, TypeConstraint.Strict)]
        public ProceduralLink outputData;

        private GPUInstancingObject templete = null;

        /// <summary>
        /// Records the neighbour bit state of each cell from the last ProcessData run, including
        /// cells whose state is 0. It is replaced with a new dictionary on each run.
        /// </summary>
        public Dictionary<Vector3Int, int> debugdata;

        /// <summary>
        /// Fills ConerStateTable with a fixed set of neighbour states and the corner pieces each
        /// one needs. Each key is a combination of DirToolKit.EightDirIndex flags as built in
        /// ProcessData. Each value lists one (axis, inCorner) pair per piece: axis sets the
        /// rotation, and inCorner picks inCornor over outCornor. States with no key place no corner
        /// at all.
        /// </summary>
        private void GenDic()
        {

            // Assigns a new dictionary, so calling GenDic again discards any earlier entries
            // rather than merging with them.
            ConerStateTable = new Dictionary<int, (FourDirAxis, bool)[]>();
            // Each entry first allocates an array sized to its piece count and then fills every
            // slot. A slot left unset would still be iterated by CreateCornerPart as a default
            // tuple and placed.
            ConerStateTable[0b00000010] = new (FourDirAxis, bool)[1];
            ConerStateTable[0b00000010][0] = (FourDirAxis.PositiveZ, true);
            ConerStateTable[0b00000111] = new (FourDirAxis, bool)[1];
            ConerStateTable[0b00000111][0] = (FourDirAxis.PositiveX, false);
            ConerStateTable[0b00001111] = new (FourDirAxis, bool)[1];
            ConerStateTable[0b00001111][0] = (FourDirAxis.PositiveX, false);
            ConerStateTable[0b00111110] = new (FourDirAxis, bool)[1];
            ConerStateTable[0b00111110][0] = (FourDirAxis.PositiveZ, false);
            ConerStateTable[0b11100011] = new (FourDirAxis, bool)[1];
            ConerStateTable[0b11100011][0] = (FourDirAxis.NegativeZ, false);
            ConerStateTable[0b10001111] = new (FourDirAxis, bool)[1];
            ConerStateTable[0b10001111][0] = (FourDirAxis.PositiveX, false);
            ConerStateTable[0b00001000] = new (FourDirAxis, bool)[1];
            ConerStateTable[0b00001000][0] = (FourDirAxis.NegativeX, true);
            ConerStateTable[0b00100000] = new (FourDirAxis, bool)[1];
            ConerStateTable[0b00100000][0] = (FourDirAxis.NegativeZ, true);
            ConerStateTable[0b11111000] = new (FourDirAxis, bool)[1];
            ConerStateTable[0b11111000][0] = (FourDirAxis.NegativeX, false);
            // Two-piece states place two corner instances in the same cell. Here both are inner
            // corners on opposite X axes.
            ConerStateTable[0b10001000] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b10001000][0] = (FourDirAxis.PositiveX, true);
            ConerStateTable[0b10001000][1] = (FourDirAxis.NegativeX, true);
            ConerStateTable[0b00100010] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b00100010][0] = (FourDirAxis.NegativeZ, true);
            ConerStateTable[0b00100010][1] = (FourDirAxis.PositiveZ, true);
            ConerStateTable[0b00011110] = new (FourDirAxis, bool)[1];
            ConerStateTable[0b00011110][0] = (FourDirAxis.PositiveZ, false);
            ConerStateTable[0b00111111] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b00111111][0] = (FourDirAxis.PositiveZ, false);
            ConerStateTable[0b00111111][1] = (FourDirAxis.PositiveX, false);
            ConerStateTable[0b01111010] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b01111010][0] = (FourDirAxis.PositiveZ, true);
            ConerStateTable[0b01111010][1] = (FourDirAxis.NegativeX, false);
            ConerStateTable[0b10100110] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b10100110][0] = (FourDirAxis.PositiveX, true);
            ConerStateTable[0b10100110][1] = (FourDirAxis.NegativeZ, true);
            ConerStateTable[0b11001111] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b11001111][0] = (FourDirAxis.PositiveX, false);
            ConerStateTable[0b11001111][1] = (FourDirAxis.NegativeZ, false);
            ConerStateTable[0b11111110] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b11111110][0] = (FourDirAxis.PositiveZ, false);
            ConerStateTable[0b11111110][1] = (FourDirAxis.NegativeX, false);
            ConerStateTable[0b11101111] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b11101111][0] = (FourDirAxis.PositiveX, false);
            ConerStateTable[0b11101111][1] = (FourDirAxis.NegativeZ, false);
            ConerStateTable[0b11100111] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b11100111][0] = (FourDirAxis.PositiveX, false);
            ConerStateTable[0b11100111][1] = (FourDirAxis.NegativeZ, false);
            ConerStateTable[0b11101010] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b11101010][0] = (FourDirAxis.NegativeX, true);
            ConerStateTable[0b11101010][1] = (FourDirAxis.PositiveZ, true);
            ConerStateTable[0b10111110] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b10111110][0] = (FourDirAxis.PositiveZ, false);
            ConerStateTable[0b10111110][1] = (FourDirAxis.PositiveX, true);
            ConerStateTable[0b10101111] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b10101111][0] = (FourDirAxis.NegativeZ, true);
            ConerStateTable[0b10101111][1] = (FourDirAxis.PositiveX, false);
            ConerStateTable[0b11111010] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b11111010][0] = (FourDirAxis.NegativeX, false);
            ConerStateTable[0b11111010][1] = (FourDirAxis.PositiveZ, true);
            ConerStateTable[0b11101011] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b11101011][0] = (FourDirAxis.NegativeZ, false);
            ConerStateTable[0b11101011][1] = (FourDirAxis.NegativeX, true);
            ConerStateTable[0b11111001] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b11111001][0] = (FourDirAxis.NegativeZ, false);
            ConerStateTable[0b11111001][1] = (FourDirAxis.NegativeX, false);
            ConerStateTable[0b11111100] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b11111100][0] = (FourDirAxis.PositiveZ, false);
            ConerStateTable[0b11111100][1] = (FourDirAxis.NegativeX, false);
            ConerStateTable[0b11110011] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b11110011][0] = (FourDirAxis.NegativeX, false);
            ConerStateTable[0b11110011][1] = (FourDirAxis.NegativeZ, false);
            ConerStateTable[0b01111110] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b01111110][0] = (FourDirAxis.NegativeX, false);
            ConerStateTable[0b01111110][1] = (FourDirAxis.PositiveZ, false);
            ConerStateTable[0b10011111] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b10011111][0] = (FourDirAxis.PositiveX, false);
            ConerStateTable[0b10011111][1] = (FourDirAxis.PositiveZ, false);
            // Four-piece states such as this one place a corner for each of the four axes in the
            // same cell. All four are inner corners here.
            ConerStateTable[0b10101010] = new (FourDirAxis, bool)[4];
            ConerStateTable[0b10101010][0] = (FourDirAxis.PositiveZ, true);
            ConerStateTable[0b10101010][1] = (FourDirAxis.PositiveX, true);
            ConerStateTable[0b10101010][2] = (FourDirAxis.NegativeZ, true);
            ConerStateTable[0b10101010][3] = (FourDirAxis.NegativeX, true);
            ConerStateTable[0b01111100] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b01111100][0] = (FourDirAxis.NegativeX, false);
            ConerStateTable[0b01111100][1] = (FourDirAxis.PositiveZ, false);
            ConerStateTable[0b11000111] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b11000111][0] = (FourDirAxis.PositiveX, false);
            ConerStateTable[0b11000111][1] = (FourDirAxis.NegativeZ, false);
            ConerStateTable[0b00011111] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b00011111][0] = (FourDirAxis.PositiveZ, false);
            ConerStateTable[0b00011111][1] = (FourDirAxis.PositiveX, false);
            ConerStateTable[0b11110001] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b11110001][0] = (FourDirAxis.NegativeX, false);
            ConerStateTable[0b11110001][1] = (FourDirAxis.NegativeZ, false);
            ConerStateTable[0b00111100] = new (FourDirAxis, bool)[1];
            ConerStateTable[0b00111100][0] = (FourDirAxis.PositiveZ, false);
            ConerStateTable[0b01111000] = new (FourDirAxis, bool)[1];
            ConerStateTable[0b01111000][0] = (FourDirAxis.NegativeX, false);
            ConerStateTable[0b10000000] = new (FourDirAxis, bool)[1];
            ConerStateTable[0b10000000][0] = (FourDirAxis.PositiveX, true);
            ConerStateTable[0b11000011] = new (FourDirAxis, bool)[1];
            ConerStateTable[0b11000011][0] = (FourDirAxis.NegativeZ, false);
            ConerStateTable[0b10000111] = new (FourDirAxis, bool)[1];
            ConerStateTable[0b10000111][0] = (FourDirAxis.PositiveX, false);
            ConerStateTable[0b10001101] = new (FourDirAxis, bool)[1];
            ConerStateTable[0b10001101][0] = (FourDirAxis.PositiveX, false);
            ConerStateTable[0b11011000] = new (FourDirAxis, bool)[1];
            ConerStateTable[0b11011000][0] = (FourDirAxis.NegativeX, false);
            ConerStateTable[0b10111100] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b10111100][0] = (FourDirAxis.PositiveZ, false);
            ConerStateTable[0b10111100][1] = (FourDirAxis.PositiveX, true);
            ConerStateTable[0b01001011] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b01001011][0] = (FourDirAxis.NegativeZ, false);
            ConerStateTable[0b01001011][1] = (FourDirAxis.NegativeX, true);
            ConerStateTable[0b10011110] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b10011110][0] = (FourDirAxis.PositiveZ, false);
            ConerStateTable[0b10011110][1] = (FourDirAxis.PositiveX, true);
            ConerStateTable[0b11001101] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b11001101][0] = (FourDirAxis.NegativeZ, false);
            ConerStateTable[0b11001101][1] = (FourDirAxis.PositiveX, false);
            ConerStateTable[0b11011110] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b11011110][0] = (FourDirAxis.NegativeX, false);
            ConerStateTable[0b11011110][1] = (FourDirAxis.PositiveZ, false);
            ConerStateTable[0b00010110] = new (FourDirAxis, bool)[1];
            ConerStateTable[0b00010110][0] = (FourDirAxis.PositiveZ, false);
            ConerStateTable[0b11100001] = new (FourDirAxis, bool)[1];
            ConerStateTable[0b11100001][0] = (FourDirAxis.NegativeZ, false);
            ConerStateTable[0b00011100] = new (FourDirAxis, bool)[1];
            ConerStateTable[0b00011100][0] = (FourDirAxis.PositiveZ, false);
            ConerStateTable[0b10111111] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b10111111][0] = (FourDirAxis.PositiveZ, false);
            ConerStateTable[0b10111111][1] = (FourDirAxis.PositiveX, false);
            ConerStateTable[0b01100010] = new (FourDirAxis, bool)[1];
            ConerStateTable[0b01100010][0] = (FourDirAxis.PositiveZ, true);
            ConerStateTable[0b00101111] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b00101111][0] = (FourDirAxis.PositiveX, false);
            ConerStateTable[0b00101111][1] = (FourDirAxis.NegativeZ, true);
            // The all-bits state maps to four outer corners, one per axis, each using outCornor.
            ConerStateTable[0b11111111] = new (FourDirAxis, bool)[4];
            ConerStateTable[0b11111111][0] = (FourDirAxis.PositiveZ, false);
            ConerStateTable[0b11111111][1] = (FourDirAxis.PositiveX, false);
            ConerStateTable[0b11111111][2] = (FourDirAxis.NegativeZ, false);
            ConerStateTable[0b11111111][3] = (FourDirAxis.NegativeX, false);
            ConerStateTable[0b11111011] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b11111011][0] = (FourDirAxis.NegativeX, false);
            ConerStateTable[0b11111011][1] = (FourDirAxis.NegativeZ, false);
            ConerStateTable[0b11010111] = new (FourDirAxis, bool)[4];
            ConerStateTable[0b11010111][0] = (FourDirAxis.PositiveZ, false);
            ConerStateTable[0b11010111][1] = (FourDirAxis.PositiveX, false);
            ConerStateTable[0b11010111][2] = (FourDirAxis.NegativeZ, false);
            ConerStateTable[0b11010111][3] = (FourDirAxis.NegativeX, false);
            ConerStateTable[0b11111101] = new (FourDirAxis, bool)[4];
            ConerStateTable[0b11111101][0] = (FourDirAxis.NegativeX, false);
            ConerStateTable[0b11111101][1] = (FourDirAxis.NegativeZ, false);
            ConerStateTable[0b11111101][2] = (FourDirAxis.PositiveZ, false);
            ConerStateTable[0b11111101][3] = (FourDirAxis.PositiveX, false);
            ConerStateTable[0b00101011] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b00101011][0] = (FourDirAxis.NegativeZ, true);
            ConerStateTable[0b00101011][1] = (FourDirAxis.NegativeX, true);
            ConerStateTable[0b10111010] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b10111010][0] = (FourDirAxis.PositiveZ, true);
            ConerStateTable[0b10111010][1] = (FourDirAxis.PositiveX, true);
            ConerStateTable[0b00100111] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b00100111][0] = (FourDirAxis.PositiveX, false);
            ConerStateTable[0b00100111][1] = (FourDirAxis.NegativeZ, true);
            ConerStateTable[0b11110010] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b11110010][0] = (FourDirAxis.NegativeX, false);
            ConerStateTable[0b11110010][1] = (FourDirAxis.PositiveZ, true);
            ConerStateTable[0b01111111] = new (FourDirAxis, bool)[4];
            ConerStateTable[0b01111111][0] = (FourDirAxis.PositiveZ, false);
            ConerStateTable[0b01111111][1] = (FourDirAxis.PositiveX, false);
            ConerStateTable[0b01111111][2] = (FourDirAxis.NegativeZ, false);
            ConerStateTable[0b01111111][3] = (FourDirAxis.NegativeX, false);
            ConerStateTable[0b11101001] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b11101001][0] = (FourDirAxis.NegativeZ, false);
            ConerStateTable[0b11101001][1] = (FourDirAxis.NegativeX, true);
            ConerStateTable[0b01111011] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b01111011][0] = (FourDirAxis.NegativeZ, false);
            ConerStateTable[0b01111011][1] = (FourDirAxis.NegativeX, false);
            ConerStateTable[0b01110010] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b01110010][0] = (FourDirAxis.NegativeX, false);
            ConerStateTable[0b01110010][1] = (FourDirAxis.PositiveZ, true);
            ConerStateTable[0b10101110] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b10101110][0] = (FourDirAxis.PositiveX, true);
            ConerStateTable[0b10101110][1] = (FourDirAxis.NegativeZ, true);
            ConerStateTable[0b11110110] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b11110110][0] = (FourDirAxis.NegativeX, false);
            ConerStateTable[0b11110110][1] = (FourDirAxis.PositiveZ, false);
            ConerStateTable[0b01100111] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b01100111][0] = (FourDirAxis.PositiveX, false);
            ConerStateTable[0b01100111][1] = (FourDirAxis.NegativeZ, false);
            ConerStateTable[0b11110100] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b11110100][0] = (FourDirAxis.NegativeX, false);
            ConerStateTable[0b11110100][1] = (FourDirAxis.PositiveZ, false);
            ConerStateTable[0b00110010] = new (FourDirAxis, bool)[1];
            ConerStateTable[0b00110010][0] = (FourDirAxis.PositiveZ, true);
            ConerStateTable[0b00100011] = new (FourDirAxis, bool)[1];
            ConerStateTable[0b00100011][0] = (FourDirAxis.NegativeZ, true);
            ConerStateTable[0b11010001] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b11010001][0] = (FourDirAxis.NegativeZ, false);
            ConerStateTable[0b11010001][1] = (FourDirAxis.NegativeX, false);
            ConerStateTable[0b11110111] = new (FourDirAxis, bool)[4];
            ConerStateTable[0b11110111][0] = (FourDirAxis.PositiveZ, false);
            ConerStateTable[0b11110111][1] = (FourDirAxis.PositiveX, false);
            ConerStateTable[0b11110111][2] = (FourDirAxis.NegativeZ, false);
            ConerStateTable[0b11110111][3] = (FourDirAxis.NegativeX, false);
            ConerStateTable[0b11001001] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b11001001][0] = (FourDirAxis.NegativeZ, false);
            ConerStateTable[0b11001001][1] = (FourDirAxis.NegativeX, true);
            ConerStateTable[0b10100111] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b10100111][0] = (FourDirAxis.PositiveX, false);
            ConerStateTable[0b10100111][1] = (FourDirAxis.NegativeZ, true);
            ConerStateTable[0b01110111] = new (FourDirAxis, bool)[4];
            ConerStateTable[0b01110111][0] = (FourDirAxis.PositiveZ, false);
            ConerStateTable[0b01110111][1] = (FourDirAxis.PositiveX, false);
            ConerStateTable[0b01110111][2] = (FourDirAxis.NegativeZ, false);
            ConerStateTable[0b01110111][3] = (FourDirAxis.NegativeX, false);
            ConerStateTable[0b10011100] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b10011100][0] = (FourDirAxis.PositiveZ, false);
            ConerStateTable[0b10011100][1] = (FourDirAxis.PositiveX, true);
            ConerStateTable[0b10010110] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b10010110][0] = (FourDirAxis.PositiveZ, false);
            ConerStateTable[0b10010110][1] = (FourDirAxis.PositiveX, true);
            ConerStateTable[0b00001001] = new (FourDirAxis, bool)[1];
            ConerStateTable[0b00001001][0] = (FourDirAxis.NegativeX, true);
            ConerStateTable[0b01101001] = new (FourDirAxis, bool)[1];
            ConerStateTable[0b01101001][0] = (FourDirAxis.NegativeX, true);
            ConerStateTable[0b01111101] = new (FourDirAxis, bool)[4];
            ConerStateTable[0b01111101][0] = (FourDirAxis.PositiveX, false);
            ConerStateTable[0b01111101][1] = (FourDirAxis.PositiveZ, false);
            ConerStateTable[0b01111101][2] = (FourDirAxis.NegativeZ, false);
            ConerStateTable[0b01111101][3] = (FourDirAxis.NegativeX, false);
            ConerStateTable[0b11110101] = new (FourDirAxis, bool)[4];
            ConerStateTable[0b11110101][0] = (FourDirAxis.PositiveX, false);
            ConerStateTable[0b11110101][1] = (FourDirAxis.PositiveZ, false);
            ConerStateTable[0b11110101][2] = (FourDirAxis.NegativeZ, false);
            ConerStateTable[0b11110101][3] = (FourDirAxis.NegativeX, false);
            ConerStateTable[0b01011111] = new (FourDirAxis, bool)[4];
            ConerStateTable[0b01011111][0] = (FourDirAxis.PositiveX, false);
            ConerStateTable[0b01011111][1] = (FourDirAxis.PositiveZ, false);
            ConerStateTable[0b01011111][2] = (FourDirAxis.NegativeZ, false);
            ConerStateTable[0b01011111][3] = (FourDirAxis.NegativeX, false);
            ConerStateTable[0b11010110] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b11010110][0] = (FourDirAxis.PositiveZ, false);
            ConerStateTable[0b11010110][1] = (FourDirAxis.NegativeX, false);
            ConerStateTable[0b10110111] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b10110111][0] = (FourDirAxis.PositiveX, false);
            ConerStateTable[0b10110111][1] = (FourDirAxis.PositiveZ, false);
            ConerStateTable[0b11100101] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b11100101][0] = (FourDirAxis.PositiveX, false);
            ConerStateTable[0b11100101][1] = (FourDirAxis.NegativeZ, false);
            ConerStateTable[0b11011011] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b11011011][0] = (FourDirAxis.NegativeZ, false);
            ConerStateTable[0b11011011][1] = (FourDirAxis.NegativeX, false);
            ConerStateTable[0b10100100] = new (FourDirAxis, bool)[2];
            ConerStateTable[0b10100100][0] = (FourDirAxis.PositiveX, true);
            ConerStateTable[0b10100100][1] = (FourDirAxis.NegativeZ, true);
            ConerStateTable[0b10000100] = new (FourDirAxis, bool)[1];
            ConerStateTable[0b10000100][0] = (FourDirAxis.PositiveX, true);
            ConerStateTable[0b00100100] = new (FourDirAxis, bool)[1];
            ConerStateTable[0b00100100][0] = (FourDirAxis.NegativeZ, true);
            ConerStateTable[0b11110000] = new (FourDirAxis, bool)[1];
            ConerStateTable[0b11110000][0] = (FourDirAxis.NegativeX, false);


        }

        /// <summary>
        /// Maps a neighbour bit state to its corner pieces and is read by CreateCornerPart. It is
        /// public and has no initializer, so it must be assigned, by GenDic or otherwise, before
        /// ProcessData meets a cell with a nonzero state.
        /// </summary>
        public Dictionary<int, (FourDirAxis, bool)[]> ConerStateTable;
        public Dictionary<int, (FourDirAxis, bool)[]> ConerStateTable1;
        /// <summary>
        /// 准备一个State--FourDirAxis映射表格；State为8-array的int,到拟合方向为FourDirAxis的映射表格
        /// </summary>

        #region ShrinkConerTableCompute

        public string RecordData()
        {
            // Serialises ConerStateTable back into C# statements shaped like those in GenDic: one
            // allocation line per key, followed by one assignment line per slot. An empty table
            // gives an empty string. Keys are written as decimal ints, not binary literals, so the
            // output is equivalent to GenDic but not textually identical.
            string s = "";
            foreach (var table in ConerStateTable)
            {
                // Example: key 0b10001000 with two pieces gives 128 + 8 = 136, producing
                // "ConerStateTable[136]= new (FourDirAxis, bool)[2];".
                s += $"ConerStateTable[{table.Key}]= new (FourDirAxis, bool)[{table.Value.Length}];\n";
                for (int i = 0; i < table.Value.Length; i++)
                {
                    // Item1 prints as the enum member name. The bool is lowercased so the line is
                    // valid C#, with "true" rather than "True".
                    s += $"ConerStateTable[{ table.Key}][{i}]=(FourDirAxis.{ table.Value[i].Item1},{table.Value[i].Item2.ToString().ToLower()});\n";
                }
            }
            return s;
        }

        #endregion

        /// <summary>
        /// Rebuilds the wall instances for the current input grid. Pieces go into
        /// data.InstanceObjects in cell order, with each cell's edges before its corners. A null or
        /// empty grid adds nothing after base.ProcessData.
        /// </summary>
        public override void ProcessData()
        {

            // Reset before anything else so debugdata holds only cells from this run. Without the
            // reset, Add would throw on keys left over from an earlier run over the same grid.
            debugdata = new Dictionary<Vector3Int, int>();
            // Whatever preparation the base class does to data happens before new instances are
            // appended below.
            base.ProcessData();
            // The string must match the field name GridPointLink. An unconnected port returns the
            // null fallback, which skips all generation.
            var GridPoint = GetInputValue<Dictionary<Vector3Int, ProceduralUtility.GridData>>("GridPointLink", null);

            HashSet<Vector3Int> returned = new HashSet<Vector3Int>();
            // Null input and empty input both fall through with no pieces added.
            if (GridPoint != null)
                if (GridPoint.Count > 0)
                {
                    foreach (var V3 in GridPoint.Keys)
                    {
                        // Bit state of this cell. It starts at 0 and gains one EightDirIndex flag
                        // for each missing surrounding offset.
                        int 放置墙体的状态返回 = 0;

                        // Edges come from the four cardinal offsets only. A lone cell with no
                        // neighbours gets four edge pieces, one per axis, while a cell with all
                        // four cardinal neighbours gets none.
                        for (int i = 0; i < 4; i++)
                        {
                            // FourDir[i] and fourDirIndex[i] are paired by index: the offset
                            // checked and the facing given to the edge come from the same slot, so
                            // the two arrays must stay in the same order.
                            var nextV3 = V3 + DirToolKit.FourDir[i];

                            // Only membership in GridPoint counts, since the GridData values are
                            // not read here. Any present key blocks a wall on that side.
                            if (!GridPoint.ContainsKey(nextV3))
                            {
                                //Edge~~
                                CreateEdgePart(V3, DirToolKit.fourDirIndex[i]);
                            }
                        }

                        // This eight-offset pass is separate from the edge pass, so the corner
                        // state also sees diagonal gaps that the four-direction check ignores.
                        for (int i = 0; i < 8; i++)
                        {
                            // PlaneEightDir[i] pairs with EightDirIndex[i] by index. Both arrays
                            // must list directions in the same order, because the table keys
                            // depend on which flag goes with which offset.
                            var nextV3 = V3 + DirToolKit.PlaneEightDir[i];


                            if (!GridPoint.ContainsKey(nextV3))
                            {
                                // OR makes the result independent of loop order: it is the set of
                                // missing directions. The same int then serves as the key into
                                // ConerStateTable.
                                放置墙体的状态返回 |= (int)DirToolKit.EightDirIndex[i];
                            }
                        }

                        // A state of 0 means all eight surrounding cells exist, so no corner
                        // lookup is made. That 0 is still recorded in debugdata below.
                        if (放置墙体的状态返回 != 0)
                        {

                            CreateCornerPart(V3, 放置墙体的状态返回);
                        }
                        // Each key of GridPoint is visited once, so Add cannot see a duplicate
                        // within one run.
                        this.debugdata.Add(V3, 放置墙体的状态返回);



                    }
                }
        }

        /// <summary>
        /// Places the corner pieces listed for state at gridPos. Unlisted states and null entries
        /// are skipped silently; otherwise one instance is added per array slot, in array order.
        /// </summary>
        private void CreateCornerPart(Vector3Int gridPos, int state)
        {
            // States not in the table, such as combinations GenDic does not list, produce no
            // corner rather than an error.
            if (!ConerStateTable.ContainsKey(state))
            {
                return;
            }
            if (ConerStateTable[state] == null)
            {
                return;

            }
            // Each tuple is deconstructed: corner is the rotation axis, and inCorner selects
            // between the two corner selectors.
            foreach ((var corner, var inCorner) in ConerStateTable[state])
            {

                GPUInstancingObject gpuObj = new GPUInstancingObject();
                // Position comes from the cell coordinate merged with 1f, as in CreateEdgePart.
                // Edge and corner pieces of one cell therefore share a position and differ only in
                // rotation and geometry.
                gpuObj.PosCfg = Helpers.MergeV3AndFloat(gridPos, 1f);
                // Rotation comes from the table axis via DirToolKit, so each axis entry in GenDic
                // directly decides which way the piece faces.
                gpuObj.rotCfg = DirToolKit.FourDirAxis2Euler(corner);
                // True takes the geometry range and control ID from inCornor; false takes them
                // from outCornor.
                if (inCorner)
                {
                    gpuObj.GeoCfg = new Vector4(inCornor.part.GeoRange.x, inCornor.part.GeoRange.y, 0, 0);

                    gpuObj.ControlID = inCornor.part.ControlID;
                }
                else
                {
                    gpuObj.GeoCfg = new Vector4(outCornor.part.GeoRange.x, outCornor.part.GeoRange.y, 0, 0);

                    gpuObj.ControlID = outCornor.part.ControlID;
                }

                // The fields below are set to the same constants as in CreateEdgePart, so a change
                // to this shared convention has to be made in both methods.
                gpuObj.materialID = 0;
                gpuObj.offsetTransform = Matrix4x4.Scale(Vector3.one);

                gpuObj.CustomData = new Vector4(0f, 0, 1, 0);
                gpuObj.CustomData2 = new Vector4(0, 0, 0, 0);

                // Only x and y of GeoCfg come from the selected part. z and w are overwritten here
                // after construction, replacing the zeros passed to the constructor.
                gpuObj.GeoCfg.z = 0b10001;
                gpuObj.GeoCfg.w = 0;
                // data is inherited, and instances accumulate in it across all cells of one
                // ProcessData run.
                data.InstanceObjects.Add(gpuObj);

            }
        }

        /// <summary>
        /// Adds one straight wall piece at gridPos facing fourDirAxis, using the Edge selector.
        /// ProcessData calls it once per missing cardinal neighbour, so one cell can receive zero
        /// to four edges.
        /// </summary>
        private void CreateEdgePart(Vector3Int gridPos, FourDirAxis fourDirAxis)
        {
            {
                GPUInstancingObject gpuObj = new GPUInstancingObject();
                gpuObj.PosCfg = Helpers.MergeV3AndFloat(gridPos, 1f);
                gpuObj.rotCfg = DirToolKit.FourDirAxis2Euler(fourDirAxis);
                // GeoCfg is built the same way as for corners: x and y come from the part, and z
                // and w are set below.
                gpuObj.GeoCfg = new Vector4(Edge.part.GeoRange.x, Edge.part.GeoRange.y, 0, 0);

                gpuObj.ControlID = Edge.part.ControlID;
                gpuObj.materialID = 0;
                gpuObj.offsetTransform = Matrix4x4.Scale(Vector3.one);

                gpuObj.CustomData = new Vector4(0f, 0, 1, 0);
                gpuObj.CustomData2 = new Vector4(0, 0, 0, 0);

                gpuObj.GeoCfg.z = 0b10001;
                gpuObj.GeoCfg.w = 0;
                data.InstanceObjects.Add(gpuObj);

            }
        }

        /// <summary>
        /// Serves XNode port reads. A read of outputData reruns ProcessData, so each downstream
        /// read regenerates the whole instance list and replaces debugdata; any other port yields
        /// null.
        /// </summary>
        protected override object OnGetValue(NodePort port)
        {
            if (port.fieldName == "outputData")
            {
                {

                    // Regenerating here keeps the output in step with the current input, at the
                    // cost of a full pass over the grid for every read.
                    ProcessData();

                }

                // Returns the inherited data object itself, after ProcessData has appended to its
                // InstanceObjects.
                return data;
            }



            return null;

        }
        #region preview


        public override void DrawPreview(Transform transform)
        {




        }
        #endregion
    }
}
