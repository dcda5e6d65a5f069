/*
 * Structure-style cell for bridge styles that gives each non-null style a guide alias and a
 * red-point node keyed by its id. Null data falls back to the base class.
 */
using Zennerix.Map.Object;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public class BridgeStyleUIWidget : StructureStyleUIWidget<ProcedureStructureStyle>
    {
        protected override bool TryGetAlias(ProcedureStructureStyle data, out string alias, out GameObject go)
        {
            if (data == null)
            {
                return base.TryGetAlias(data, out alias, out go);
            }

            alias = $"结构组造按钮{data.id}";
            go = gameObject;
            return true;
        }

        protected override bool TryGetRedPoint(ProcedureStructureStyle data, out string nodeFullName)
        {
            if (data == null)
            {
                return base.TryGetRedPoint(data, out nodeFullName);
            }

            // For example, a style with id 5 maps to "Build.Structure.5".
            nodeFullName = $"Build.Structure.{data.id}";
            return true;
        }
    }
}
