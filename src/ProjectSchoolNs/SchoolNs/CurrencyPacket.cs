/*
 * Holds six currency amounts as a value type, in an int form and a float form. Get and Set map
 * each CurrencyType to its field through a switch. Every other member reads and writes through
 * those two methods, and the bulk operations loop over EnumUtil<CurrencyType>.values. Adding a
 * currency therefore needs a field plus a case in each switch. Operators receive their operands by
 * value, change the copy and return it, so the caller's packets are left as they were. The two
 * forms convert implicitly into each other with Mathf.FloorToInt on each field.
 */
namespace ProjectSchoolNs.SchoolNs
{
    using System.Collections.Generic;
    using FrameworkNs.UtilitiesNs;
    using ProjectSchoolNs.ExcelUtilities;
    using ProjectSchoolNs.UtilitiesNs;
    using UnityEngine;

    /// <summary>
    /// Each field carries a column label for the spreadsheet importer through SimpleExcelProperty.
    /// </summary>
    [System.Serializable]
    public struct CurrencyPacket
    {
        [SimpleExcelProperty("金")]
        public int Gold;
        [SimpleExcelProperty("艺")]
        public int PerceptivityContribution;
        [SimpleExcelProperty("理")]
        public int IntelligenceContribution;
        [SimpleExcelProperty("文")]
        public int MemoryContribution;
        [SimpleExcelProperty("体")]
        public int CorporeityContribution;
        [SimpleExcelProperty("家")]
        public int PTAPoint;
        /// <summary>
        /// Any CurrencyType without a case reads as 0, so loops over all enum values can include
        /// such types without effect.
        /// </summary>
        public int Get(CurrencyType currencyType)
        {
            switch (currencyType)
            {
                case CurrencyType.Gold:
                    return Gold;
                case CurrencyType.ArtsScore:
                    return PerceptivityContribution;
                case CurrencyType.ScienceScore:
                    return IntelligenceContribution;
                case CurrencyType.CultureScore:
                    return MemoryContribution;
                case CurrencyType.SportsScore:
                    return CorporeityContribution;
                case CurrencyType.PTAPoints:
                    return PTAPoint;
                default:
                    return 0;
            }
        }
        /// <summary>
        /// With clamp0 set, negative results are raised to zero: Set(Gold, -5, true) stores 0,
        /// while Set(Gold, -5) stores -5. A type without a case is ignored silently.
        /// </summary>
        public void Set(CurrencyType currencyType, int value, bool clamp0 = false)
        {
            switch (currencyType)
            {
                case CurrencyType.Gold:
                    Gold = clamp0 ? Mathf.Max(value, 0) : value;
                    break;
                case CurrencyType.ArtsScore:
                    PerceptivityContribution = clamp0 ? Mathf.Max(value, 0) : value;
                    break;
                case CurrencyType.ScienceScore:
                    IntelligenceContribution = clamp0 ? Mathf.Max(value, 0) : value;
                    break;
                case CurrencyType.CultureScore:
                    MemoryContribution = clamp0 ? Mathf.Max(value, 0) : value;
                    break;
                case CurrencyType.SportsScore:
                    CorporeityContribution = clamp0 ? Mathf.Max(value, 0) : value;
                    break;
                case CurrencyType.PTAPoints:
                    PTAPoint = clamp0 ? Mathf.Max(value, 0) : value;
                    break;
            }
        }
        /// <summary>
        /// Yields only nonzero amounts, negatives included, in the fixed order Gold, Arts, Science,
        /// Culture, Sports, PTA. Because this is a struct iterator, it reads a copy of the packet
        /// taken when the method is called.
        /// </summary>
        public IEnumerable<(CurrencyType, int)> GetValidItems()
        {
            if (this.Gold != 0)
            {
                yield return (CurrencyType.Gold, this.Gold);
            }
            if (this.PerceptivityContribution != 0)
            {
                yield return (CurrencyType.ArtsScore, this.PerceptivityContribution);
            }
            if (this.IntelligenceContribution != 0)
            {
                yield return (CurrencyType.ScienceScore, this.IntelligenceContribution);
            }
            if (this.MemoryContribution != 0)
            {
                yield return (CurrencyType.CultureScore, this.MemoryContribution);
            }
            if (this.CorporeityContribution != 0)
            {
                yield return (CurrencyType.SportsScore, this.CorporeityContribution);
            }
            if (this.PTAPoint != 0)
            {
                yield return (CurrencyType.PTAPoints, this.PTAPoint);
            }
        }
        /// <summary>
        /// Always yields all six pairs in the same order as GetValidItems, zeros included.
        /// </summary>
        public IEnumerable<(CurrencyType, int)> GetAllItems()
        {
            yield return (CurrencyType.Gold, this.Gold);
            yield return (CurrencyType.ArtsScore, this.PerceptivityContribution);
            yield return (CurrencyType.ScienceScore, this.IntelligenceContribution);
            yield return (CurrencyType.CultureScore, this.MemoryContribution);
            yield return (CurrencyType.SportsScore, this.CorporeityContribution);
            yield return (CurrencyType.PTAPoints, this.PTAPoint);
        }
        /// <summary>
        /// Adds the delta to the current amount and stores the sum through Set, so clamping applies
        /// to the result. For example, Gold 3 with Modify(Gold, -5, true) gives 0, and without
        /// clamping it gives -2.
        /// </summary>
        public void Modify(CurrencyType currencyType, int value, bool clamp0 = false)
        {
            var oldValue = Get(currencyType);
            Set(currencyType, oldValue + value, clamp0);
        }
        /// <summary>
        /// Does the same as the overload above, using the Currency's Type and Amount. Here clamp0
        /// has no default and must be passed.
        /// </summary>
        public void Modify(Currency currency, bool clamp0)
        {
            var oldValue = Get(currency.Type);
            Set(currency.Type, oldValue + currency.Amount, clamp0);
        }
        public void Set(Currency currency, bool clamp0 = false)
        {
            Set(currency.Type, currency.Amount, clamp0);
        }
        /// <summary>
        /// Uses &gt;=, so holding exactly the required amount counts as having it.
        /// </summary>
        public bool Has(CurrencyType type, int value)
        {
            return Get(type) >= value;
        }

        public bool Has(Currency currency)
        {
            return Get(currency.Type) >= currency.Amount;
        }

        /// <summary>
        /// Each entry is checked on its own, and the loop stops at the first shortfall. Duplicate
        /// types are not summed: two entries of Gold 5 both pass when the packet holds Gold 5. A
        /// list with no entries requires nothing, so it returns true.
        /// </summary>
        public bool Has(IReadOnlyList<Currency> currencies)
        {
            if (currencies.IsNullOrEmpty())
            {
                return true;
            }
            for(var i = 0; i < currencies.Count; ++i)
            {
                if (Get(currencies[i].Type) < currencies[i].Amount)
                {
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Checks every enum value through Get, so types without a field always count as zero.
        /// </summary>
        public bool IsEmpty()
        {
            foreach (var values in EnumUtil<CurrencyType>.values)
            {
                if (Get(values) != 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Entries that are zero in other are skipped, so a packet with Gold 10 contains one asking
        /// only Gold 10. It does not contain one asking Gold 12.
        /// </summary>
        public bool Contains(CurrencyPacket other)
        {
            foreach (var values in EnumUtil<CurrencyType>.values)
            {
                var value = other.Get(values);
                if (value == 0) continue;
                if (Get(values) < value)
                {
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Negates a copy, leaving this packet unchanged. It gives the same result as the unary
        /// minus operator.
        /// </summary>
        public CurrencyPacket Negative()
        {
            var copy = this;
            foreach (var values in EnumUtil<CurrencyType>.values)
            {
                copy.Set(values, -copy.Get(values), false);
            }
            return copy;
        }

        /// <summary>
        /// The int cast truncates toward zero: Gold 7 times 0.5 gives 3.5, which becomes 3, and -7
        /// times 0.5 becomes -3.
        /// </summary>
        public static CurrencyPacket operator *(CurrencyPacket currency, float k)
        {
            foreach (var values in EnumUtil<CurrencyType>.values)
            {
                currency.Set(values, (int)(currency.Get(values) * k), false);
            }
            return currency;
        }

        /// <summary>
        /// Adds field by field with no clamping, so the sum can be negative.
        /// </summary>
        public static CurrencyPacket operator +(CurrencyPacket a, CurrencyPacket b)
        {
            foreach (var values in EnumUtil<CurrencyType>.values)
            {
                a.Set(values, a.Get(values) + b.Get(values), false);
            }

            return a;
        }

        /// <summary>
        /// Subtracts a float packet per field and truncates: Gold 10 minus 2.5 gives 7.5, which
        /// becomes 7.
        /// </summary>
        public static CurrencyPacket operator -(CurrencyPacket currency, CurrencyPacketFloat k)
        {
            foreach (var values in EnumUtil<CurrencyType>.values)
            {
                currency.Set(values, (int)(currency.Get(values) - (float)k.Get(values)), false);
            }

            return currency;
        }

        /// <summary>
        /// Negates every field. The float round trip leaves small whole values unchanged, so 4
        /// becomes -4.
        /// </summary>
        public static CurrencyPacket operator -(CurrencyPacket currency)
        {
            foreach (var values in EnumUtil<CurrencyType>.values)
            {
                currency.Set(values, -(int)(float)currency.Get(values), false);
            }

            return currency;
        }

        /// <summary>
        /// Multiplies field by field. A field that is zero in either packet becomes zero.
        /// </summary>
        public static CurrencyPacket operator *(CurrencyPacket currency, CurrencyPacket k)
        {
            foreach (var values in EnumUtil<CurrencyType>.values)
            {
                currency.Set(values, currency.Get(values) * k.Get(values), false);
            }

            return currency;
        }

        /// <summary>
        /// Scales each field by its own float factor, then truncates: Gold 10 times 0.25 gives 2,
        /// and Arts 5 times 1.5 gives 7.
        /// </summary>
        public static CurrencyPacket operator *(CurrencyPacket currency, CurrencyPacketFloat k)
        {
            foreach (var values in EnumUtil<CurrencyType>.values)
            {
                currency.Set(values, (int)(currency.Get(values) * (float)k.Get(values)), false);
            }
            return currency;
        }

        /// <summary>
        /// Every field is a whole number, so the float packet receives the same values as this one.
        /// </summary>
        public static implicit operator CurrencyPacketFloat(CurrencyPacket f)
        {
            return new CurrencyPacketFloat
            {
                MemoryContribution = Mathf.FloorToInt(f.MemoryContribution),
                PerceptivityContribution = Mathf.FloorToInt(f.PerceptivityContribution),
                IntelligenceContribution = Mathf.FloorToInt(f.IntelligenceContribution),
                CorporeityContribution = Mathf.FloorToInt(f.CorporeityContribution),
                PTAPoint = Mathf.FloorToInt(f.PTAPoint),
                Gold = Mathf.FloorToInt(f.Gold),
            };
        }
    }

    /// <summary>
    /// Mirrors CurrencyPacket with float fields and the same column labels, for amounts that can
    /// hold fractions, such as per-currency multipliers. Set here has no clamping.
    /// </summary>
    [System.Serializable]
    public struct CurrencyPacketFloat
    {
        [SimpleExcelProperty("金")]
        public float Gold;
        [SimpleExcelProperty("艺")]
        public float PerceptivityContribution;
        [SimpleExcelProperty("理")]
        public float IntelligenceContribution;
        [SimpleExcelProperty("文")]
        public float MemoryContribution;
        [SimpleExcelProperty("体")]
        public float CorporeityContribution;
        [SimpleExcelProperty("家")]
        public float PTAPoint;
        public float Get(CurrencyType currencyType)
        {
            switch (currencyType)
            {
                case CurrencyType.Gold:
                    return Gold;
                case CurrencyType.ArtsScore:
                    return PerceptivityContribution;
                case CurrencyType.ScienceScore:
                    return IntelligenceContribution;
                case CurrencyType.CultureScore:
                    return MemoryContribution;
                case CurrencyType.SportsScore:
                    return CorporeityContribution;
                case CurrencyType.PTAPoints:
                    return PTAPoint;
                default:
                    return 0;
            }
        }
        public void Set(CurrencyType currencyType, float value)
        {
            switch (currencyType)
            {
                case CurrencyType.Gold:
                    Gold = value;
                    break;
                case CurrencyType.ArtsScore:
                    PerceptivityContribution = value;
                    break;
                case CurrencyType.ScienceScore:
                    IntelligenceContribution = value;
                    break;
                case CurrencyType.CultureScore:
                    MemoryContribution = value;
                    break;
                case CurrencyType.SportsScore:
                    CorporeityContribution = value;
                    break;
                case CurrencyType.PTAPoints:
                    PTAPoint = value;
                    break;
            }
        }
        /// <summary>
        /// Multiplies field by field, so a factor packet scales each currency separately.
        /// </summary>
        public static CurrencyPacketFloat operator *(CurrencyPacketFloat a, CurrencyPacketFloat b)
        {
            foreach (var values in EnumUtil<CurrencyType>.values)
            {
                a.Set(values, a.Get(values) * b.Get(values));
            }

            return a;
        }
        /// <summary>
        /// Scales all six fields by the same factor with no rounding.
        /// </summary>
        public static CurrencyPacketFloat operator *(CurrencyPacketFloat a, float b)
        {
            foreach (var values in EnumUtil<CurrencyType>.values)
            {
                a.Set(values, a.Get(values) * b);
            }

            return a;
        }

        /// <summary>
        /// FloorToInt rounds toward negative infinity, unlike the truncating casts in
        /// CurrencyPacket's operators: 2.7 becomes 2, but -2.3 becomes -3.
        /// </summary>
        public static implicit operator CurrencyPacket(CurrencyPacketFloat f)
        {
            return new CurrencyPacket
            {
                MemoryContribution = Mathf.FloorToInt(f.MemoryContribution),
                PerceptivityContribution = Mathf.FloorToInt(f.PerceptivityContribution),
                IntelligenceContribution = Mathf.FloorToInt(f.IntelligenceContribution),
                CorporeityContribution = Mathf.FloorToInt(f.CorporeityContribution),
                PTAPoint = Mathf.FloorToInt(f.PTAPoint),
                Gold = Mathf.FloorToInt(f.Gold),
            };
        }

        public IEnumerable<(CurrencyType, float)> GetAllItems()
        {
            yield return (CurrencyType.Gold, this.Gold);
            yield return (CurrencyType.ArtsScore, this.PerceptivityContribution);
            yield return (CurrencyType.ScienceScore, this.IntelligenceContribution);
            yield return (CurrencyType.CultureScore, this.MemoryContribution);
            yield return (CurrencyType.SportsScore, this.CorporeityContribution);
            yield return (CurrencyType.PTAPoints, this.PTAPoint);
        }
    }
}
