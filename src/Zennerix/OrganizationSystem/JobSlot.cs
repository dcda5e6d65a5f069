/*
 * Abstract base for a job position inside an organization, declaring the capacity and member
 * operations that subclasses implement and sharing the bookkeeping around them. Registering a slot
 * runs the necessity and ability checks. These keep the organization module's empty-necessary and
 * incapable slot sets, and their events, in step with the slot's own flags; unregistering relieves
 * members first. LinkJob and UnlinkJob keep the character's profession pointing at this slot for
 * its JobNumber, and the fail-chance methods turn an ability shortfall into a random failure roll.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CertificateNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.OrganizationalNs;
using Sirenix.OdinInspector;
using ProjectSchoolNs.RedPointNs;
using UnityEngine;
using Random = UnityEngine.Random;
using ProjectSchoolNs.UINs;

namespace Zennerix.OrganizationSystem
{
	[I18nText(true)]
	[OdinSerializeFlag]
	public abstract class JobSlot : ISerializationCallbackReceiver
	{
		public abstract int Capacity { get; }

		public abstract int MemberCount { get; }

		public abstract bool Contains(CharacterEntity characterEntity);

		public abstract CharacterEntity GetMember();

		public abstract IReadOnlyList<CharacterEntity> GetMembers();

		public abstract void RelieveAllCharacter();

		public abstract bool SetupCharacter(CharacterEntity characterEntity, bool isLoading = false);

		public abstract bool RelieveCharacter(CharacterEntity characterEntity);

		/// <summary>
		/// The V2 condition is used when UseOfferConditionV2 is set; otherwise the legacy selector
		/// is used.
		/// </summary>
		public ConditionnGroup GetOfferCondition()
		{
			if (this.UseOfferConditionV2)
			{
				return this.OfferConditionV2.Condition;
			}
			return this.offerCondition.Condition;
		}

		public bool isRegulatorOrSingle
		{
			get
			{
				// Any SingleJobSlot counts, whatever isRegulator holds.
				return this.isRegulator || this is SingleJobSlot;
			}
		}

		/// <summary>
		/// Reciprocal view of abilityGrowSpeed: a stored 4 reads as 0.25, and zero, negative or NaN
		/// read as 0; setting 0.5 stores 2, and non-positive values store 0.
		/// </summary>
		private float inverseAbilityGrowSpeed
		{
			get
			{
				if (!(this.abilityGrowSpeed > 0f))
				{
					return 0f;
				}
				return 1f / this.abilityGrowSpeed;
			}
			set
			{
				if (value > 0f)
				{
					this.abilityGrowSpeed = 1f / value;
					return;
				}
				this.abilityGrowSpeed = 0f;
			}
		}

		/// <summary>
		/// Listeners on OnJobNameChanged are notified after the name is stored; a null or empty
		/// name makes GetJobSlotName fall back to the localized text.
		/// </summary>
		public void SetOverwrideName(string name)
		{
			this.overridenName = name;
			Action onJobNameChanged = this.OnJobNameChanged;
			if (onJobNameChanged == null)
			{
				return;
			}
			onJobNameChanged.Invoke();
		}

		public Organization Organization
		{
			get
			{
				return this.organization;
			}
		}

		[PostI18nText]
		public string GetJobSlotName()
		{
			if (string.IsNullOrEmpty(this.overridenName))
			{
				return this.JobSlotNameI18n.GetText();
			}
			return this.overridenName;
		}

		public virtual bool CanAddMember
		{
			get
			{
				// A capacity of 0 or less never accepts members; with capacity 3, a count of 2 can
				// add and a count of 3 cannot.
				return this.MemberCount < this.Capacity && this.Capacity > 0;
			}
		}

		public void SetOrganization(Organization organization)
		{
			this.organization = organization;
		}

		/// <summary>
		/// Recomputed from scratch as the sum of the members' ManagementDifficulty values;
		/// CalculateManagementAbility sums their managing ability the same way.
		/// </summary>
		public void CalculatemanagementDifficulty()
		{
			this.ManagementDifficulty = 0f;
			IReadOnlyList<CharacterEntity> members = this.GetMembers();
			int count = members.Count;
			for (int i = 0; i < count; i++)
			{
				CharacterEntity characterEntity = members[i];
				this.ManagementDifficulty += characterEntity.CharacterInfo.ManagementDifficulty.Value;
			}
		}

		public void CalculateManagementAbility()
		{
			this.ManagementAbility = 0f;
			IReadOnlyList<CharacterEntity> members = this.GetMembers();
			int count = members.Count;
			for (int i = 0; i < count; i++)
			{
				CharacterEntity characterEntity = members[i];
				float value = characterEntity.CharacterInfo.Job.ManagingAbility.Value;
				this.ManagementAbility += value;
			}
		}

		/// <summary>
		/// Raises the member's ability of this slot's type to at least the module minimum and never
		/// lowers it; nothing happens when needAbility is off or the job is not Staff.
		/// </summary>
		protected void GiveMinStaffAbility(CharacterEntity characterEntity)
		{
			if (!this.needAbility)
			{
				return;
			}
			Staff staff = characterEntity.Job as Staff;
			if (staff == null)
			{
				return;
			}
			Property<float> orCreateAbility = staff.GetOrCreateAbility(this.abilityType);
			orCreateAbility.RawValue = Mathf.Max(orCreateAbility.RawValue, Module<CharacterModule>.Instance.OtherStaffSubModule.GetMinAbility(this.abilityType));
		}

		public void RegisterSlot()
		{
			this.OnRegisterSlot();
		}

		public void UnregisterSlot()
		{
			// Members are relieved before OnUnregisterSlot runs, so overrides run after the
			// relief.
			this.RelieveAllCharacter();
			this.OnUnregisterSlot();
		}

		protected virtual void OnRegisterSlot()
		{
			this.NessaryCheck();
			this.CheckAbilityCapable();
		}

		public bool isAbilityCapable { get; private set; }

		/// <summary>
		/// Acts only on necessary slots. An empty one is added to NessaryEmptyJobSlot, and
		/// onNessaryJobSlotEmpty fires only on the change into empty. A filled one is removed, and
		/// onNessaryJobSlotFill fires only when it was flagged empty before.
		/// </summary>
		public void NessaryCheck()
		{
			IReadOnlyList<CharacterEntity> members = this.GetMembers();
			if (this.nessary)
			{
				if (members.Count == 0)
				{
					// Add runs on every empty check; the isNessaryAndEmpty flag is what stops the
					// event from repeating.
					Module<OrganizationModule>.Instance.NessaryEmptyJobSlot.Add(this);
					if (!this.isNessaryAndEmpty)
					{
						Action<JobSlot> onNessaryJobSlotEmpty = Module<OrganizationModule>.Instance.onNessaryJobSlotEmpty;
						if (onNessaryJobSlotEmpty != null)
						{
							onNessaryJobSlotEmpty(this);
						}
					}
					this.isNessaryAndEmpty = true;
					return;
				}
				Module<OrganizationModule>.Instance.NessaryEmptyJobSlot.Remove(this);
				if (this.isNessaryAndEmpty)
				{
					Action<JobSlot> onNessaryJobSlotFill = Module<OrganizationModule>.Instance.onNessaryJobSlotFill;
					if (onNessaryJobSlotFill != null)
					{
						onNessaryJobSlotFill(this);
					}
				}
				this.isNessaryAndEmpty = false;
			}
		}

		public void CheckAbilityCapable()
		{
			if (!this.needAbility)
			{
				this.isAbilityCapable = true;
				return;
			}
			// The previous state is read from membership in the module's incapableJobSlots rather
			// than from the property, so the comparison is against the shared set.
			bool isAbilityCapable = !Module<OrganizationModule>.Instance.incapableJobSlots.Contains(this);
			this.isAbilityCapable = true;
			// One Staff member below minAbility makes the slot incapable; non-Staff members are
			// ignored, and a slot with no members stays capable.
			foreach (CharacterEntity characterEntity in this.GetMembers())
			{
				Staff staff = characterEntity.Job as Staff;
				if (staff != null && staff.GetAbilityValueFromType(this.abilityType) < this.minAbility)
				{
					this.isAbilityCapable = false;
				}
			}
			// Events, set updates and the red point refresh happen only when capability changes;
			// the refresh needs organization to have been set through SetOrganization.
			if (this.isAbilityCapable != isAbilityCapable)
			{
				if (this.isAbilityCapable)
				{
					Action<JobSlot> onJobSlotCapable = Module<OrganizationModule>.Instance.onJobSlotCapable;
					if (onJobSlotCapable != null)
					{
						onJobSlotCapable(this);
					}
					Module<OrganizationModule>.Instance.incapableJobSlots.Remove(this);
				}
				else
				{
					Action<JobSlot> onJobSlotIncapable = Module<OrganizationModule>.Instance.onJobSlotIncapable;
					if (onJobSlotIncapable != null)
					{
						onJobSlotIncapable(this);
					}
					Module<OrganizationModule>.Instance.incapableJobSlots.Add(this);
				}
				this.organization.RefreshRedPoints();
			}
		}

		protected virtual void OnUnregisterSlot()
		{
		}

		protected void UnlinkJob(CharacterEntity characterEntity)
		{
			characterEntity.CharacterInfo.Job.SetJobSlot(this.type, null);
		}

		/// <summary>
		/// Before pointing the profession at this slot, the character is relieved from the slot it
		/// held for the same JobNumber (Main, Club or Dorm read MainOrganization, ClubOrganization
		/// and SubOrganization); other numbers are simply overwritten.
		/// </summary>
		protected void LinkJob(CharacterEntity characterEntity)
		{
			CharacterProfession job = characterEntity.CharacterInfo.Job;
			switch (this.type)
			{
			case JobNumber.Main:
			{
				JobSlot mainOrganization = job.MainOrganization;
				if (mainOrganization != null)
				{
					mainOrganization.RelieveCharacter(characterEntity);
				}
				break;
			}
			case JobNumber.Club:
			{
				JobSlot clubOrganization = job.ClubOrganization;
				if (clubOrganization != null)
				{
					clubOrganization.RelieveCharacter(characterEntity);
				}
				break;
			}
			case JobNumber.Dorm:
			{
				JobSlot subOrganization = job.SubOrganization;
				if (subOrganization != null)
				{
					subOrganization.RelieveCharacter(characterEntity);
				}
				break;
			}
			}
			job.SetJobSlot(this.type, this);
		}

		public virtual void OnBeforeSerialize()
		{
		}

		/// <summary>
		/// Gives a fresh unique id to slots deserialized with Id 0.
		/// </summary>
		public virtual void OnAfterDeserialize()
		{
			if (this.Id == 0L)
			{
				this.Id = Utilities.NewUniqueLongId();
			}
		}

		/// <summary>
		/// True only when the requested type is this slot's ability type and the roll fails.
		/// </summary>
		public bool StaffFailDueToLowAbility(StaffAbilityType type)
		{
			return type == this.abilityType && this.StaffFailDueToLowAbility();
		}

		public bool StaffFailDueToLowAbility()
		{
			if (!this.needAbility)
			{
				return false;
			}
			float failChance = this.GetFailChance();
			// Fails when a uniform random value lands below the chance; a chance of 0.25 fails
			// about one roll in four.
			return failChance > 0f && Random.value < failChance;
		}

		/// <summary>
		/// The chance is the relative shortfall of the member from GetMember below minAbility:
		/// minAbility 40 with ability 30 gives 10 / 40 = 0.25. Meeting the minimum, or having no
		/// Staff member, gives 0.
		/// </summary>
		public float GetFailChance()
		{
			Staff staff = this.GetMember()?.Job as Staff;
			if (staff == null)
			{
				return 0f;
			}
			float abilityValueFromType = staff.GetAbilityValueFromType(this.abilityType);
			float abilityShortfall = this.minAbility - abilityValueFromType;
			if (abilityShortfall > 0f)
			{
				return abilityShortfall / this.minAbility;
			}
			return 0f;
		}

		[FrameworkNs.UniqueId]
		public long Id;

		[SerializeField]
		[HideInInspector]
		private int UnlockStar;

		public I18nText JobSlotNameI18n;

		public JobNumber type;

		public ConditionSelecter offerCondition;

		public bool UseOfferConditionV2;

		public ConditionSelecterV2 OfferConditionV2;

		public SuitableGroupType SuitableGroupType;

		public ClassifyType ClassifyType;

		[UIPrefabAsset(typeof(CharacterGroupFilter), null, false)]
		public string[] SelecterFilters;

		public bool isRegulator;

		public int ScoreProvided;

		public bool upManagementStress;

		public bool noManagementStress;

		public float ManagementDifficulty;

		public float ManagementAbility;

		public Action OnMemberChanged;

		public Action OnJobNameChanged;

		public Action<CharacterEntity> OnAddCharacter;

		public Action<CharacterEntity> OnFireCharacter;

		[CertificateSelector]
		public long[] certificateNeeded;

		public StaffAbilityType[] abilityToShow;

		public bool needAbility;

		public StaffAbilityType abilityType;

		public float minAbility;

		[HideInInspector]
		[SerializeField]
		public float abilityGrowSpeed;

		[NonSerialized]
		public RedPointHandler ManageExceptionsRedPointHandler;

		[NonSerialized]
		public RedPointHandler ManageCrashesRedPointHandler;

		[NonSerialized]
		private Organization organization;

		/// <summary>
		/// Not serialized; when it is null or empty, GetJobSlotName uses JobSlotNameI18n.
		/// </summary>
		[NonSerialized]
		public string overridenName;

		/// <summary>
		/// Whether this slot was last seen necessary and empty, so NessaryCheck fires the empty and
		/// fill events only on changes.
		/// </summary>
		private bool isNessaryAndEmpty;

		/// <summary>
		/// Slots are necessary by default; only necessary slots are tracked by NessaryCheck.
		/// </summary>
		public bool nessary = true;
	}
}
