/*
 * Tracks the invested level of each investment product by Id, raising it when gold is paid and
 * storing it in archives. Both Investment and SetLevel raise OnLevelChanged with the stored level.
 */
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using ProjectSchoolNs.SchoolNs;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.WorldNs;
namespace ProjectSchoolNs.OtherForcesNs
{
    class InvestmentModule : Module<InvestmentModule>, IArchiveableModule
    {
        /// <summary>
        /// Maps a product Id to its invested level; products never invested in are absent.
        /// </summary>
        public Dictionary<long, int> InvestmentList = new Dictionary<long, int>();
        [Serializable]
        [ArchiveDataIdentity("OtherForces.InvestmentData")]
        public class InvestmentModuleArchiveData : ArchiveData
        {
            public List<InvestmentElement_PO> InvestmentElementPOs = new List<InvestmentElement_PO>();
        }
        [Serializable]
        public struct InvestmentElement_PO
        {
            public long Id;
            public int Level;
        }
        public event Action<InvestmentProduct, int> OnLevelChanged;
        /// <summary>
        /// Sets the level directly, with no cost or checks.
        /// </summary>
        public void SetLevel(InvestmentProduct force, int level)
        {
            InvestmentList[force.Id] = level;
            OnLevelChanged?.Invoke(force, InvestmentList[force.Id]);
        }
        public void Investment(InvestmentProduct force)
        {
            // Seeds a missing entry at 0, which matches the default level that TryGetValue gives
            // out.
            if (InvestmentList.TryGetValue(force.Id, out var level) == false)
            {
                InvestmentList.Add(force.Id, 0);
            }
            // The stored level stays unchanged when the product refuses the investment.
            if (force.CheckCanInvestment() == false)
            {
                return;
            }
            // Charges the next level's cost, then raises the level by one, e.g. 2 becomes 3.
            Module<SchoolModule>.Instance.ModifyCurrency(ProjectSchoolNs.SchoolNs.CurrencyType.Gold, -force.NextLevelConfig.InvestmentCost, MoneyUseType.other);
            level++;
            InvestmentList[force.Id] = level;
            OnLevelChanged?.Invoke(force, InvestmentList[force.Id]);

            // Navigation meshes are rebuilt after each successful investment.
            Module<MapModule>.Instance.NavMeshSubModule.UpdateAllNavMesh(false, true);

        }

        void IArchiveableModule.OnLoadArchive(ArchiveContext archiveContext)
        {
            // A new archive keeps the current dictionary.
            if (archiveContext.IsNewArchive)
            {
                return;
            }
            InvestmentList.Clear();
            var  invArchive = archiveContext.GetData<InvestmentModuleArchiveData>();
            foreach (var element in invArchive.InvestmentElementPOs)
            {
                InvestmentList[element.Id] = element.Level;
            }
        }

        void IArchiveableModule.OnSaveArchive(ArchiveContext archiveContext)
        {
            var invList = archiveContext.GetData<InvestmentModuleArchiveData>();
            // Cleared first so the saved list mirrors the dictionary exactly.
            invList.InvestmentElementPOs.Clear();
            invList.InvestmentElementPOs.AddRange(InvestmentList.Select(t=>new InvestmentElement_PO
            {
                Id = t.Key,
                Level = t.Value
            }));
        }
    }
}
