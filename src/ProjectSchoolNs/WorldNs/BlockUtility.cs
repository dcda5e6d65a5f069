/*
 * Provides fixed direction tables and bit-level rotation of per-block state integers. V2IToFDI is
 * filled from FDIToV2I in the static constructor. The RotateState overloads turn a facing into
 * zero to three single clockwise steps. Each step moves bits within groups while copying a fixed
 * set of bits unchanged. The masks live in public static fields that every call recomputes.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using UnityEngine;
using CydaLin;

namespace ProjectSchoolNs.WorldNs
{
    /// <summary> 掩体工具库 </summary>
    public static class BlockUtility
    {
        public enum DrawPart
        {
            part0,
            part1
        }

        public class BlockStateAttribute : System.Attribute
        {
            public bool previewOnly;
        }

        public static DrawPart drawPart = DrawPart.part0;

        public static int titleMask;
        public static int mask2;
        public static int mask3;
        public static int TemplateData;

        /// <summary>
        /// Indexed by Zennerix.FourDirIndex: 0 is up, 1 is right, 2 is down, 3 is left. V2IToFDI is
        /// built as the inverse of this table.
        /// </summary>
        public static Vector2Int[] FDIToV2I = new[]
        {
            Vector2Int.up, Vector2Int.right, Vector2Int.down, Vector2Int.left
        };

        public static readonly Dictionary<Vector2Int, Zennerix.FourDirIndex> V2IToFDI = new Dictionary<Vector2Int, Zennerix.FourDirIndex>();

        /// <summary>
        /// Dictionary.Add throws on a repeated key, but the four table vectors are distinct.
        /// </summary>
        static BlockUtility()
        {
            for (int i = 0; i < 4; i++)
            {
                V2IToFDI.Add(FDIToV2I[i], (Zennerix.FourDirIndex)i);
            }
        }

        //根据朝向 计算后掩体状态的变化
        public static Vector2Int RotateState(Zennerix.FourDirAxis dir, Vector2Int input)
        {
            // x and y are rotated independently by the same facing.
            input.x = RotateState(dir, input.x);
            input.y = RotateState(dir, input.y);
            return input;
        }

        //根据朝向 计算后掩体状态的变化
        public static int RotateState(Zennerix.FourDirAxis dir, int input)
        {
            // PositiveZ returns input unchanged, and PositiveX and NegativeZ apply one and two
            // clockwise steps. NegativeX applies three clockwise steps in place of one
            // counterclockwise step. Any other facing also returns input unchanged.
            switch (dir)
            {
                case Zennerix.FourDirAxis.PositiveZ: //什么也不做
                    input = input;
                    break;
                case Zennerix.FourDirAxis.PositiveX: //顺1次
                    input = RotateState(true, input);
                    break;
                case Zennerix.FourDirAxis.NegativeZ: //顺2次
                    input = RotateState(true, input);
                    input = RotateState(true, input);
                    break;
                case Zennerix.FourDirAxis.NegativeX: //逆1次
                    input = RotateState(true, input);
                    input = RotateState(true, input);
                    input = RotateState(true, input);
                    break;
            }

            return input;
        }

        public static Vector2Int RotateState(bool clockwise, Vector2Int input)
        {
            input.x = RotateState(clockwise, input.x);
            input.y = RotateState(clockwise, input.y);
            return input;
        }

        /// <summary>
        /// Bits 0, 1, 15 and 16 are copied from input unchanged. Clockwise, bits 5, 9 and 13 move
        /// down three places and every other bit moves up one, so bits 2–5, 6–9 and 10–13 each
        /// rotate within their group. For example, 4 (bit 2) becomes 8 and 32 (bit 5) becomes 4.
        /// Counterclockwise reverses this, with bits 2, 6 and 10 moving up three places.
        /// </summary>
        public static int RotateState(bool clockwise, int input)
        {
            titleMask = 0.SetBit(0, true);
            titleMask = titleMask.SetBit(1, true);
            titleMask = titleMask.SetBit(15, true);
            titleMask = titleMask.SetBit(16, true);
            if (clockwise)
            {
                mask2 = 0.SetBit(5, true);
                mask2 = mask2.SetBit(9, true);
                mask2 = mask2.SetBit(13, true);
                mask3 = ~mask2;
                // ~mask2 has the copied bits set, so this XOR removes them from mask3 and those
                // bits reach the result only through input & titleMask.
                mask3 ^= titleMask;

                TemplateData = input ^ titleMask;
                return ((TemplateData & mask2) >> 3) | ((TemplateData & mask3) << 1) | (input & titleMask);
            }
            else
            {
                mask2 = 0.SetBit(2, true);
                mask2 = mask2.SetBit(6, true);
                mask2 = mask2.SetBit(10, true);
                mask3 = ~mask2;
                mask3 ^= titleMask;

                TemplateData = input ^ titleMask;
                return ((TemplateData & mask2) << 3) | ((TemplateData & mask3) >> 1) | (input & titleMask);
            }
        }
    }
}
