/*
 * Declares the table box contracts. IComparableTableBox only takes a filter update. ITableBox adds
 * style buttons and their content root, a list view, a title driven by TableBoxTitleContext, style
 * selection, refresh and a show-all flag.
 */
using System.Collections.Generic;
using ProjectSchoolNs.UINs.ListViewNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs.TableBoxNs
{
    public interface IComparableTableBox
    {
        void UpdateFilter(IDataComparerTBSCW dataComparerTbscw);
    }

    public interface ITableBox : IComparableTableBox
    {
        bool UseBigStyleButton { get; }
        bool AllowDrag { get; set; }

        RectTransform StyleButtonRoot { get; }
        RectTransform StyleContentRoot { get; }

        IReadOnlyList<ITableBoxStyle> TableBoxStyles { get; }
        IListView ListView { get; }

        void Init(IReadOnlyList<string> styleNames);
        
        TableBoxTitleContext TitleContext { get; set; }

        void UpdateTitle();
        void UpdateTitle(string title);

        void SelectStyle(ITableBoxStyle tableBoxStyle);

        void RefreshTable();

        bool ShowAllBtn { get; set; }
    }
}
