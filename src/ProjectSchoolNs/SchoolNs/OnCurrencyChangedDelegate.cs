/*
 * Currency change callbacks: one with a count, one with old and current values, and a money-only
 * form, each carrying a use type.
 */
namespace ProjectSchoolNs.SchoolNs
{
    public delegate void OnCurrencyChanged(CurrencyType currencyType, int Count, MoneyUseType useType);
    public delegate void OnCurrencyChangedV2(CurrencyType currencyType, int old, int cur, MoneyUseType useType);
    public delegate void OnMoneyChanged(int Count, MoneyUseType useType);
}
