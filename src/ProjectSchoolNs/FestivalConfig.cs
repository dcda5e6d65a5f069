/*
 * Describes one festival as a data asset: its text, art and colour, the seasons it may fall in,
 * what it unlocks, what it hands out at the start and on completion, and the events it runs. It
 * also acts as a game content source by exposing its icon, a translated type label, its translated
 * title and its main colour. The mission and the furniture, item and suit lists hold numeric ids
 * rather than object references.
 */
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs.GameItemNs;
using UnityEngine;

namespace ProjectSchoolNs
{
    /// <summary>
    /// 一个节日：期间解锁的家具、商品和服装，开始时发放的物品和执行的事件，节日任务与完成奖励
    /// </summary>
    [I18nText]
    public class FestivalConfig : ScriptableObject, I_GameContentSources
    {
        [UniqueId]
        public long id;

        /// <summary>
        /// 未解锁的节日不登记
        /// </summary>
        public bool Unlock = true;

        public I18nText titleI18n;
        public I18nText descI18n;
        /// <summary>
        /// 节日结束时的总结文字和海报
        /// </summary>
        public I18nText conclusionI18n;
        public Sprite icon;
        public Sprite initialPost;
        public Sprite finalPost;

        /// <summary>
        /// 可选的季节；为空时每个季节都可选
        /// </summary>
        public WorldNs.SeasonNs.Season[] seasons = new WorldNs.SeasonNs.Season[0];
        /// <summary>
        /// mainColor doubles as the board colour returned by GetBoardColor.
        /// </summary>
        public Color mainColor = Color.white;

        /// <summary>
        /// 节日期间为 true 的全局变量
        /// </summary>
        public string globalBoolKey;

        /// <summary>
        /// 节日任务
        /// </summary>
        public long mission;

        /// <summary>
        /// 期间解锁的家具模板
        /// </summary>
        public long[] furnitures = new long[0];

        /// <summary>
        /// 期间可售的物品
        /// </summary>
        public long[] saleableItems = new long[0];

        /// <summary>
        /// 学生穿的服装部件组
        /// </summary>
        public long[] suits = new long[0];

        /// <summary>
        /// 开始时发放的物品
        /// </summary>
        public ItemStackV2[] itemGiven = new ItemStackV2[0];

        /// <summary>
        /// 完成节日任务后发放的物品
        /// </summary>
        public ItemStackV2[] itemReward = new ItemStackV2[0];

        /// <summary>
        /// 完成节日任务后的货币奖励
        /// </summary>
        [SerializeReference]
        public List<ModifyCurrency> currencyRewards = new List<ModifyCurrency>();

        /// <summary>
        /// 开始时执行的事件，可逆的在结束时撤销
        /// </summary>
        [SerializeReference]
        public List<GameEvent> gameEvents = new List<GameEvent>();

        /// <summary>
        /// Falls back to a new empty list when the serialized list is null, so callers can iterate
        /// without checking for null.
        /// </summary>
        public IEnumerable<ModifyCurrency> GetCurrencyReward()
        {
            return currencyRewards ?? new List<ModifyCurrency>();
        }

        public Sprite GetIcon => icon;
        /// <summary>
        /// The type label is translated from a fixed key on every read rather than stored.
        /// </summary>
        public string GetTypeName => Framework.I18nMgr.GetText("节日");
        /// <summary>
        /// The title is likewise translated on every read, so it follows the current language.
        /// </summary>
        public string GetName => titleI18n.GetText();
        public Color GetBoardColor => mainColor;
    }
}
