/*
 * A designer asset that groups ClubStrategy assets under one id, name and icon. It can point at
 * another category that it beats, and runtime wrappers read that link's Id.
 */
using UnityEngine;

namespace ProjectSchoolNs.ClubNs
{
    [CreateAssetMenu(menuName = "DataTable/Club/ClubStrategyCategory")]
    public class ClubStrategyCategory : ScriptableObject
    {
        [FrameworkNs.UniqueId] [SerializeField] private long id;
        [SerializeField] private I18nText nameI18n;
        [SerializeField] private Sprite miniIcon;
        [SerializeField] private ClubStrategyCategory betterThan;
        [SerializeField] private ClubStrategy[] strategies;

        public long Id
        {
            get => id;
            set => id = value;
        }

        public string Name => nameI18n.GetText();
        public Sprite Icon => miniIcon;
        public ClubStrategyCategory BetterThan => betterThan;
        public ClubStrategy[] Strategies => strategies;
    }
}
