/*
 * Maps objects to and from spreadsheet rows, where each row is a dictionary of column names to
 * cell values, using attributes placed on public fields. ExcelUtility builds the list of
 * attributed fields once per type. Each attribute reads or writes its own column, and compound
 * attributes recurse into a nested object whose columns are named "parent-child". Write builds one
 * dictionary per item and saves all of them with MiniExcel, while Read queries rows lazily and
 * fills a new object per row. A type implementing I_CustomExcelObject gets its own hook first, so
 * attributed columns then overwrite any keys or fields the hook set with the same names.
 */
using System.Collections.Generic;
using System.Reflection;
using MiniExcelLibs;

namespace ProjectSchoolNs.ExcelUtilities
{
    /// <summary>
    /// Lets a row type read and write extra columns itself; CopyFrom has an empty default body, so
    /// implementers only supply it when needed.
    /// </summary>
    internal interface I_CustomExcelObject
    {
        void Write(IDictionary<string, object> dict);
        void Read(IDictionary<string, object> dict);
        void CopyFrom(object source) {}
    }

    internal abstract class ExcelPropertyAttribute : System.Attribute
    {
        /// <summary>
        /// Column name; a null value is replaced by the field name in Init, and SetParent prepends
        /// the parent's name.
        /// </summary>
        protected string name { get; private set; }

        protected FieldInfo field { get; private set; }

        protected ExcelPropertyAttribute(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Must run before Read, Write or Copy, which all use field; for example a field Score with
        /// no explicit name becomes column "Score".
        /// </summary>
        public virtual void Init(FieldInfo field)
        {
            this.field = field;
            if (name == null)
            {
                name = field.Name;
            }
        }

        /// <summary>
        /// Uses the parent's name as it stands at call time, so the parent's Init must already have
        /// run; for parent "Stats" and child "Hp" the child column becomes "Stats-Hp", and each
        /// extra call prepends the prefix again.
        /// </summary>
        public void SetParent(CompoundExcelPropertyAttribute parent)
        {
            this.name = parent.name + "-" + this.name;
        }

        public abstract void Write(object item, IDictionary<string, object> dict);

        public abstract void Read(object item, IDictionary<string, object> dict);

        /// <summary>
        /// Copies the raw field value, so reference-typed values end up shared by source and
        /// target; for a compound field the nested object itself is shared and its child attributes
        /// are not consulted.
        /// </summary>
        public void Copy(object source, object target)
        {
            this.field.SetValue(target, this.field.GetValue(source));
        }
    }

    internal class SimpleExcelPropertyAttribute : ExcelPropertyAttribute
    {
        public SimpleExcelPropertyAttribute(string name = null) : base(name)
        {
        }

        /// <summary>
        /// A missing column leaves the field untouched. A null or blank cell keeps a string field
        /// as it is, and gives other types a fresh instance from the non-public-allowed
        /// constructor, which is zero or false for value types. A value of another type goes
        /// through Convert.ChangeType; for example a double 3.0 read from the sheet becomes 3 for
        /// an int field.
        /// </summary>
        public override void Read(object item, IDictionary<string, object> dict)
        {
            object res;
            if (!dict.TryGetValue(this.name, out res))
            {
                return;
            }
            if (res == null || (res is string str && string.IsNullOrWhiteSpace(str)))
            {
                if (field.FieldType == typeof(string))
                {
                    return;
                }
                res = System.Activator.CreateInstance(field.FieldType, true);
            }
            else if (res.GetType() != field.FieldType)
            {
                res = System.Convert.ChangeType(res, field.FieldType);
            }
            field.SetValue(item, res);
        }

        public override void Write(object item, IDictionary<string, object> dict)
        {
            dict[this.name] = this.field.GetValue(item);
        }
    }

    internal class CompoundExcelPropertyAttribute : ExcelPropertyAttribute
    {
        /// <summary>
        /// Child attributes for the attributed public fields of the nested field's type, filled by
        /// Init and used by Read and Write.
        /// </summary>
        public ExcelPropertyAttribute[] epas;

        public CompoundExcelPropertyAttribute(string name = null) : base(name)
        {
        }

        /// <summary>
        /// base.Init runs first so this attribute's name is resolved before the children take it as
        /// a prefix.
        /// </summary>
        public override void Init(FieldInfo field)
        {
            base.Init(field);

            var list = new List<ExcelPropertyAttribute>();
            foreach (var item in field.FieldType.GetFields())
            {
                var gotAtt = item.GetCustomAttribute<ExcelPropertyAttribute>();
                if (gotAtt != null)
                {
                    gotAtt.Init(item);
                    gotAtt.SetParent(this);
                    list.Add(gotAtt);
                }
            }
            epas = list.ToArray();
        }

        /// <summary>
        /// The nested value is assigned back at the end, so a struct-typed nested field keeps the
        /// changes: GetValue returned a boxed copy, and the children modified that box.
        /// </summary>
        public override void Read(object item, IDictionary<string, object> dict)
        {
            var val = field.GetValue(item);
            if (val == null)
            {
                val = System.Activator.CreateInstance(field.FieldType, true);
            }
            foreach (var epa in epas)
            {
                epa.Read(val, dict);
            }
            field.SetValue(item, val);
        }

        public override void Write(object item, IDictionary<string, object> dict)
        {
            // A null nested object is written as a freshly created one, so every child column stays present.
            var val = field.GetValue(item);
            if (val == null)
            {
                val = System.Activator.CreateInstance(field.FieldType, true);
            }
            foreach (var epa in epas)
            {
                epa.Write(val, dict);
            }
        }
    }

    internal static class ExcelUtility
    {
        /// <summary>
        /// Cache keyed by row type, filled on first use and never cleared, so the same attribute
        /// instances, with their field and name, serve every later call.
        /// </summary>
        private static readonly Dictionary<System.Type, ExcelPropertyAttribute[]> typeDict = new Dictionary<System.Type, ExcelPropertyAttribute[]>();

        /// <summary>
        /// Holds only the top-level attributed fields of the type; nested columns are reached
        /// through each compound attribute's epas.
        /// </summary>
        private static ExcelPropertyAttribute[] GetTableDefinition(System.Type type)
        {
            if (!typeDict.ContainsKey(type))
            {
                var list = new List<ExcelPropertyAttribute>();
                var fields = type.GetFields();
                foreach (var field in fields)
                {
                    var eda = field.GetCustomAttribute<ExcelPropertyAttribute>();
                    if (eda != null)
                    {
                        eda.Init(field);
                        list.Add(eda);
                    }
                }
                typeDict.Add(type, list.ToArray());
            }
            return typeDict[type];
        }

        /// <summary>
        /// Columns come from typeof(T), not each item's runtime type, so attributed fields declared
        /// only on a subclass are not written.
        /// </summary>
        public static void Write<T>(IEnumerable<T> items, string path) where T : class
        {
            var rowList = new List<Dictionary<string, object>>();
            foreach (var item in items)
            {
                var row = new Dictionary<string, object>();
                rowList.Add(row);

                var cust = item as I_CustomExcelObject;
                cust?.Write(row);

                var defs = GetTableDefinition(typeof(T));
                foreach (var cell in defs)
                {
                    cell.Write(item, row);
                }
            }
            MiniExcel.SaveAs(path, rowList, true, "Sheet1", ExcelType.UNKNOWN, null, true);
        }

        /// <summary>
        /// The iterator is lazy: the file is queried only when enumeration starts, and each row is
        /// turned into its own new instance.
        /// </summary>
        public static IEnumerable<T> Read<T>(string path, string sheetName = null) where T : class, new()
        {
            var rowList = MiniExcel.Query(path, true, sheetName);
            foreach (IDictionary<string, object> row in rowList)
            {
                // ScriptableObject types must be created through ScriptableObject.CreateInstance
                // rather than a constructor, so those are built that way.
                var item = typeof(T).IsSubclassOf(typeof(UnityEngine.ScriptableObject)) ? UnityEngine.ScriptableObject.CreateInstance(typeof(T)) as T : new T();
                var cust = item as I_CustomExcelObject;
                cust?.Read(row);

                var defs = GetTableDefinition(typeof(T));
                foreach (var cell in defs)
                {
                    cell.Read(item, row);
                }

                yield return item;
            }
        }

        /// <summary>
        /// Attributed fields are copied before CopyFrom runs, so the hook can override any of them.
        /// </summary>
        public static void Copy<T>(T source, T target) where T : class
        {
            var defs = GetTableDefinition(typeof(T));
            foreach (var cell in defs)
            {
                cell.Copy(source, target);
            }

            var cust = target as I_CustomExcelObject;
            cust?.CopyFrom(source);
        }
    }
}
