/*
 * Fills a character panel and three per-grade exam blocks. One SetData overload stores the list
 * source and hands it to CharacterPanel, then refreshes that panel. The other clears all three
 * grade blocks and refills them from an exam result.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Zennerix;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.UINs.ListViewNs;
using ProjectSchoolNs.UINs.TableBoxNs;
using ProjectSchoolNs.ExamNs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class CharacterListPanel : MonoBehaviour
    {
        public string title;
        [UIPrefabAsset(typeof(CharacterGroupFilter))]
        public string[] filters;
        
        public ClassifyType type;
        
        public CharacterPanelV3 CharacterPanel;

        public GradeExamPerformanceBlock grade1, grade2, grade3;
        
        Func<List<CharacterEntity>> characterList;
        /// <summary>
        /// The list is passed as a function so CharacterPanel can query it again; null arguments
        /// keep the serialized filters, title and type, for example SetData(f) reuses the inspector
        /// filters.
        /// </summary>
        public void SetData(Func<List<CharacterEntity>> characterList, string[] filters = null, string title = null, ClassifyType? type = null)
        {
            this.characterList = characterList;
            if (filters != null)
            {
                this.filters = filters;
            }



            if (title != null)
            {
                this.title = title;
            }

            if (type != null)
            {
                this.type = type.Value;
            }

            CharacterPanel.SetData(this.characterList, this.filters, this.title, this.type);
            CharacterPanel.RefreshTable(true);
        }
        
        /// <summary>
        /// All blocks are cleared first so a grade absent from the result shows nothing; grades
        /// other than 1 to 3 are ignored, and a later entry for the same grade replaces an earlier
        /// one.
        /// </summary>
        public void SetData(SchoolExamResult schoolExamResult)
        {

            grade1.SetData(null);
            grade2.SetData(null);
            grade3.SetData(null);
            
            foreach(var tmp in schoolExamResult.GradeResult)
            {
                if (tmp.Grade == 1)
                {
                    grade1.SetData(tmp);
                }
                if (tmp.Grade == 2)
                {
                    grade2.SetData(tmp);
                }
                if (tmp.Grade == 3)
                {
                    grade3.SetData(tmp);
                }
            }
        }
    }
}
